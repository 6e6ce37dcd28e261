// Stands in for the Facebook SDK's result types (Facebook.Unity): the raw JSON answer, its
// dictionary, and the error text when the answer holds an error.
using System.Collections.Generic;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }

	public interface IGraphResult : IResult { }

	public interface IAppRequestResult : IResult { }

	public interface IPayResult : IResult { }

	public interface IShareResult : IResult { }

	internal class Result : ILoginResult, IGraphResult, IAppRequestResult, IPayResult, IShareResult
	{
		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }

		public Result(string rawResult)
		{
			RawResult = rawResult;
			ResultDictionary = Json.Deserialize(rawResult) as Dictionary<string, object> ?? new Dictionary<string, object>();
			object error;
			if (ResultDictionary.TryGetValue("error", out error))
			{
				Dictionary<string, object> details = error as Dictionary<string, object>;
				Error = details != null && details.ContainsKey("message") ? (string)details["message"] : rawResult;
			}
		}
	}
}
