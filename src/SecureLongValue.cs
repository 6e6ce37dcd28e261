using System;

/// <summary>
/// A long kept in prefs under its key together with a check number made from the value and the
/// two secrets, so a value edited by hand in the prefs file no longer matches and reads as the
/// default. A key with no value yet is written with the default at construction.
/// </summary>
public class SecureLongValue
{
	private string _key;
	private long _secret1;
	private long _secret2;
	private long _defaultValue;

	public SecureLongValue(string key, int secret1, int secret2, long defaultValue)
	{
		_key = key;
		_secret1 = secret1;
		_secret2 = secret2;
		_defaultValue = defaultValue;

		if (!AVPrefs.HasKey(_key))
		{
			Value = defaultValue;
		}
	}

	public long Value
	{
		get
		{
			string[] parts = AVPrefs.GetString(_key, string.Empty).Split('|');
			long value, check;
			if (parts.Length == 2 && long.TryParse(parts[0], out value) && long.TryParse(parts[1], out check) && check == Check(value))
			{
				return value;
			}
			return _defaultValue;
		}
		set
		{
			AVPrefs.SetString(_key, value + "|" + Check(value));
			AVPrefs.Save();
		}
	}

	private long Check(long value)
	{
		unchecked
		{
			return (value * (2 * _secret1 + 1) + _secret2 * 7919L) ^ 0x5bd1e9955bd1e99L;
		}
	}
}
