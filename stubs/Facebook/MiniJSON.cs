// Replaces Facebook.MiniJSON.Json, the JSON reader/writer shipped with the Facebook SDK, on
// Newtonsoft.Json: objects come back as Dictionary<string, object>, arrays as List<object>,
// numbers as long or double.
namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>The value the JSON text holds; null when the text is null or not JSON.</summary>
		public static object Deserialize(string json)
		{
			return PlainJson.Parse(json);
		}

		public static string Serialize(object obj)
		{
			return PlainJson.Write(obj);
		}
	}
}
