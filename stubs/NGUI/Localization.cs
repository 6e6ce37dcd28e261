// Stands in for NGUI's Localization: the text for a key in the current language's table, or the
// key itself when no table holds it (no table ships with the game). Changing the language sends
// OnLocalize to every active object.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
	private static readonly Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>();
	private static string _language = "English";

	public static string language
	{
		get { return _language; }
		set
		{
			if (_language == value) return;
			_language = value;
			foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
			{
				if (go.transform.parent == null) go.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	// Loads the table of a language and makes it the current language.
	public static void Set(string language, Dictionary<string, string> table)
	{
		_tables[language] = table;
		_language = null;
		Localization.language = language;
	}

	public static bool Exists(string key)
	{
		Dictionary<string, string> table;
		return _tables.TryGetValue(_language, out table) && table.ContainsKey(key);
	}

	public static string Get(string key)
	{
		Dictionary<string, string> table;
		string text;
		return _tables.TryGetValue(_language, out table) && table.TryGetValue(key, out text) ? text : key;
	}
}
