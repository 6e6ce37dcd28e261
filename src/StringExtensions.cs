/*
 * Returns the string's raw UTF-16 code units as bytes, two per char, so "ab" yields 4 bytes.
 */
using System;
using JsonFx.Json;

public static class StringExtensions
{
	public static byte[] GetBytes(this string str)
    {
        byte[] bytes = new byte[str.Length * sizeof(char)];
		Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

}
