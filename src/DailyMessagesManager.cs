/*
 * Records the calendar date the game was last opened and, on start or on resume, counts the whole
 * days since then. It hands that count to each daily dialog in turn, then saves today's date. A
 * coroutine shows the dialogs one at a time, waiting until no dialog is open before moving on.
 * Debug buttons replay the dialogs with a fake 1 or 2 day gap and leave the stored date unchanged.
 */
using UnityEngine;
using System.Collections;
using LeanplumSDK;

public class DailyMessagesManager : MonoBehaviour {
	public const string LAST_TIME_GAME_OPENED_KEY = "LastTimeOpenedDate";

	public DailyDialogBase[] dailyDialogs;

	void Awake()
	{
		DebugViewManager.OnDebugView += OnDebugView;
	}

	void OnDestroy()
	{
		if (App.isQuitting)
			return;
		DebugViewManager.OnDebugView -= OnDebugView;
	}

	void OnDebugView()
	{
		if(GUILayout.Button("Fake 1 Day Passed for Rewards")) {
			ShowDailyDialogs(1);
			DebugViewManager.isShowingDebug = false;
		}

		if(GUILayout.Button("Fake 2 Days Passed for Rewards")) {
			ShowDailyDialogs(2);
			DebugViewManager.isShowingDebug = false;
		}

	}

	// Use this for initialization
	void Start() {
		CheckForDailyMessages( true );
	}

	void OnApplicationPause(bool isPaused) {
		if (!isPaused)
			CheckForDailyMessages();
	}

	void CheckForDailyMessages(bool onStart = false) {
        var lastTimeOpenedDate = GetLastTimeOpenedDate();
        var today = GetTodaysDate();
        var daysDiff = GetDaysDiff(lastTimeOpenedDate, today);
        ShowDailyDialogs(daysDiff, onStart);
		// The date is saved right after the coroutine starts, so a later check on the same day
		// gives 0 days.
		AVPrefs.SetString(LAST_TIME_GAME_OPENED_KEY, today);
		AVPrefs.Save();
    }

	void ShowDailyDialogs(int daysDiff, bool onStart = false) {
        StartCoroutine(ShowDailyDialogsCoroutine(daysDiff, onStart));
    }

    IEnumerator ShowDailyDialogsCoroutine(int daysDiff, bool onStart) {
		yield return new WaitForSeconds(0.5f);
		for (var index = 0; index < dailyDialogs.Length; index++) {
            dailyDialogs[index].ShowDailyDialog(daysDiff);
            // The wait repeats because closing one dialog may open another, and the 0.55 second
            // pause gives that dialog time to appear.
            do {
                while (Dialog.NumOfDialogs > 0) { yield return null; }  // wait for dialog to dismiss
                yield return new WaitForSeconds(0.55f);
            } while (Dialog.NumOfDialogs > 0);  // wait for new dialog to maybe show up
        }
		// A resume on the same day gives daysDiff 0, so it is not tracked.
		if (onStart || daysDiff > 0) {
			Leanplum.Track("DailyDialogsSeen");
		}
	}

    static string GetLastTimeOpenedDate() {
        // When no date is stored, the default is today, so the first launch gives 0 days.
        return AVPrefs.GetString(LAST_TIME_GAME_OPENED_KEY, GetTodaysDate());
    }

    static string GetTodaysDate() {
		var todayDate = System.DateTime.Now;
		// Month and day are not zero-padded, and ParseDate reads them back by splitting on '-'.
		return todayDate.Year + "-" + todayDate.Month + "-" + todayDate.Day;
    }

    public static int GetDaysDiff(string lastOpened, string today) {

        var lastOpenedDate = ParseDate(lastOpened);
        var todayDate = ParseDate(today);
        // Both dates are at midnight, so this counts calendar days: 23:59 to 00:01 the next day
        // gives 1. If the clock went backwards, the result is negative.
        var daysDiff = (todayDate - lastOpenedDate).Days;
        return daysDiff;
    }

    static System.DateTime ParseDate(string dateString) {
        var split = dateString.Split('-');
        var year = int.Parse(split[0]);
        var month = int.Parse(split[1]);
        var day = int.Parse(split[2]);
        return new System.DateTime(year, month, day);
    }

}
