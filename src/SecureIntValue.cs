/// <summary>
/// An int kept in prefs under its key, guarded by the two secrets the same way as SecureLongValue.
/// </summary>
public class SecureIntValue
{
	private SecureLongValue _value;

	public SecureIntValue(string key, int secret1, int secret2, int defaultValue)
	{
		_value = new SecureLongValue(key, secret1, secret2, defaultValue);
	}

	public int Value
	{
		get
		{
			return (int)_value.Value;
		}
		set
		{
			_value.Value = value;
		}
	}
}
