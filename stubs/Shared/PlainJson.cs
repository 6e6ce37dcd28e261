// Shared by the JSON replacements (Facebook.MiniJSON, JsonFx.Json, Prime31's dictionaryFromJson):
// JSON text to and from the plain shapes the game reads, done by Newtonsoft.Json. Objects become
// Dictionary<string, object>, arrays List<object>, whole numbers long, other numbers double.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

internal static class PlainJson
{
	// Dates stay text, as the game parses its own time stamps; enums are written by name.
	public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
	{
		DateParseHandling = DateParseHandling.None,
		FloatParseHandling = FloatParseHandling.Double,
		Converters = { new PlainConverter(), new StringEnumConverter() },
	};

	/// <summary>Parses JSON text; null for null or text that is not JSON.</summary>
	public static object Parse(string json)
	{
		if (json == null)
		{
			return null;
		}
		try
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
			{
				return ToPlain(JToken.ReadFrom(reader));
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string Write(object value)
	{
		return JsonConvert.SerializeObject(value, Settings);
	}

	public static T Read<T>(string json)
	{
		return JsonConvert.DeserializeObject<T>(json, Settings);
	}

	private static object ToPlain(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JProperty property in ((JObject)token).Properties())
				{
					dict[property.Name] = ToPlain(property.Value);
				}
				return dict;
			case JTokenType.Array:
				List<object> list = new List<object>();
				foreach (JToken item in (JArray)token)
				{
					list.Add(ToPlain(item));
				}
				return list;
			case JTokenType.Integer:
				object number = ((JValue)token).Value;
				return number is long ? number : (double)(BigInteger)number;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return ((JValue)token).Value;
		}
	}

	// Members typed object, Dictionary<string, object> or List<object> get the plain shapes too.
	private class PlainConverter : JsonConverter
	{
		public override bool CanConvert(Type type)
		{
			return type == typeof(object) || type == typeof(Dictionary<string, object>) || type == typeof(List<object>);
		}

		public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
		{
			return ToPlain(JToken.ReadFrom(reader));
		}

		public override bool CanWrite { get { return false; } }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
