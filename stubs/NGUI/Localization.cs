// Stands in for NGUI's Localization: the text for a key in the current language's column of the
// table read on first use from Resources "Localization" (NGUI's CSV: a header "KEY,English,...",
// then a row per key), or the key itself where the table has no text. The table that ships holds
// only the keys the game formats values into. The language is kept in PlayerPrefs "Language"
// (English by default); changing it sends OnLocalize to every active object.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	// The header's columns ("KEY", then the languages) and each key's row.
	private static string[] _columns;
	private static Dictionary<string, string[]> _rows;

	public static string language
	{
		get { return PlayerPrefs.GetString("Language", "English"); }
		set
		{
			if (language == value) return;
			PlayerPrefs.SetString("Language", value);
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			{
				if (go.transform.parent == null) go.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private static void Load()
	{
		_rows = new Dictionary<string, string[]>();
		_columns = new string[0];
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset == null) return;
		foreach (string line in asset.text.Split('\n'))
		{
			if (line.Trim().Length == 0) continue;
			string[] row = ReadCSV(line.TrimEnd('\r'));
			if (_columns.Length == 0) _columns = row;
			else _rows[row[0]] = row;
		}
	}

	// A CSV line's fields: a field in quotes may hold commas, and "" stands for a quote.
	private static string[] ReadCSV(string line)
	{
		var fields = new List<string>();
		var field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') field.Append(line[++i]);
			else if (c == '"') quoted = !quoted;
			else if (c == ',' && !quoted) { fields.Add(field.ToString()); field.Clear(); }
			else field.Append(c);
		}
		fields.Add(field.ToString());
		return fields.ToArray();
	}

	// The key's text in the current language, or null where the table has none.
	private static string Text(string key)
	{
		if (_rows == null) Load();
		int column = Array.IndexOf(_columns, language);
		string[] row;
		return column > 0 && _rows.TryGetValue(key, out row) && column < row.Length && row[column].Length > 0 ? row[column] : null;
	}

	public static bool Exists(string key)
	{
		return Text(key) != null;
	}

	public static string Get(string key)
	{
		return Text(key) ?? key;
	}
}
