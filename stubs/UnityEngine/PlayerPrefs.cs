// Stand-in for UnityEngine.PlayerPrefs: typed key/value settings kept in a file under
// Application.persistentDataPath, read on first use and written by Save and when the game quits, so a
// restart keeps them.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// key -> value, an int, float or string
		static Dictionary<string, object> _prefs;
		static string _file;

		static Dictionary<string, object> Prefs
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (_prefs == null || file != _file)
				{
					// On first use, or when the data folder has changed: read what that folder keeps.
					_file = file;
					_prefs = new Dictionary<string, object>();
					if (File.Exists(file))
					{
						var stored = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(file));
						foreach (var kv in stored)
						{
							string v = kv.Value[1];
							_prefs[kv.Key] = kv.Value[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
								: kv.Value[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
						}
					}
				}
				return _prefs;
			}
		}

		static T Get<T>(string key, T defaultValue) => Prefs.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

		static void Set(string key, object value)
		{
			Prefs[key] = value;
		}

		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static bool HasKey(string key) => Prefs.ContainsKey(key);

		public static void DeleteKey(string key)
		{
			Prefs.Remove(key);
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
		}

		public static void Save()
		{
			var stored = new Dictionary<string, string[]>();
			foreach (var kv in Prefs)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				stored[kv.Key] = new[] { type, System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture) };
			}
			File.WriteAllText(_file, JsonConvert.SerializeObject(stored));
		}
	}
}
