using System;

/// <summary>
/// Per-day counters kept in prefs: how many times something was done today. A counter starts
/// again from zero on a new day.
/// </summary>
public static class PlayerPrefsUtils
{
	public static int GetTimesDoneTodayForItem(string item)
	{
		if (AVPrefs.GetString(DateKey(item), string.Empty) != Today)
		{
			return 0;
		}
		return AVPrefs.GetInt(CountKey(item), 0);
	}

	public static void IncrementTimesDoneTodayForItem(string item)
	{
		int times = GetTimesDoneTodayForItem(item) + 1;
		AVPrefs.SetString(DateKey(item), Today);
		AVPrefs.SetInt(CountKey(item), times);
		AVPrefs.Save();
	}

	private static string Today
	{
		get { return DateTime.Now.ToString("yyyy-MM-dd"); }
	}

	private static string DateKey(string item)
	{
		return "TimesDoneTodayDate_" + item;
	}

	private static string CountKey(string item)
	{
		return "TimesDoneToday_" + item;
	}
}
