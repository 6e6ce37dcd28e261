// Replaces JsonFx.Json's JsonReader and JsonWriter on Newtonsoft.Json: typed reading fills public
// fields and properties by name; members typed object or Dictionary<string, object> get
// dictionaries, lists, long and double; enums are written by name.
namespace JsonFx.Json
{
	public static class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return PlainJson.Read<T>(value);
		}
	}

	public static class JsonWriter
	{
		public static string Serialize(object data)
		{
			return PlainJson.Write(data);
		}
	}
}
