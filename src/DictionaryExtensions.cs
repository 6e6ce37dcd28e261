using System.Collections.Generic;

public static class DictionaryExtensions
{
	/// <summary>
	/// The value for key, or the type's default when the key is missing.
	/// </summary>
	public static TValue GetValueForKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
	{
		TValue value;
		dictionary.TryGetValue(key, out value);
		return value;
	}
}
