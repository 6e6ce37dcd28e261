// Stands in for Prime31's JSON string extension dictionaryFromJson(), on Newtonsoft.Json.
using System.Collections.Generic;

namespace Prime31
{
	public static class JsonExtensions
	{
		/// <summary>The JSON object the text holds; null when it holds no object.</summary>
		public static Dictionary<string, object> dictionaryFromJson(this string json)
		{
			return PlainJson.Parse(json) as Dictionary<string, object>;
		}
	}
}
