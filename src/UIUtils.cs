using UnityEngine;

public static class UIUtils
{
	/// <summary>
	/// "m:ss", or "h:mm:ss" from an hour up.
	/// </summary>
	public static string FormatSeconds(int seconds)
	{
		int hours = seconds / 3600;
		int minutes = seconds / 60 % 60;
		int secs = seconds % 60;
		if (hours > 0)
		{
			return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
		}
		return string.Format("{0}:{1:00}", minutes, secs);
	}

	/// <summary>
	/// From a day up, the whole days through the localized format under daysKey; below a day, as
	/// FormatSeconds.
	/// </summary>
	public static string FormatSecondsWithDays(int seconds, string daysKey)
	{
		int days = seconds / 86400;
		if (days > 0)
		{
			return string.Format(Localization.Get(daysKey), days);
		}
		return FormatSeconds(seconds);
	}

	/// <summary>
	/// A server answer the game cannot use is logged, not shown to the player.
	/// </summary>
	public static void ShowServerError(string error)
	{
		Debug.LogError("Server error: " + error);
	}
}
