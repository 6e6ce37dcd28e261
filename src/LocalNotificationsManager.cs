/*
 * Schedules local reminders when the app pauses and cancels them at start and on resume. On pause
 * it first cancels earlier ones, then schedules a come-back reminder, a daily-reward reminder and,
 * if lives are missing, a lives-refilled notice, and posts ResetLocalNotifications. Each
 * notification ID is appended to a comma-separated list in AVPrefs, and cancelling walks that list
 * and then deletes the key. Instance never creates the component: it logs an error and returns
 * null when none exists.
 */
using UnityEngine;
using System;

public class LocalNotificationsManager : MonoBehaviour
{
	/// <summary>Singleton instance of LocalNotificationsManager.</summary>
	private static LocalNotificationsManager _instance;
	
	/// <summary>Public accessor for LocalNotificationsManager._instance.</summary>
	public static LocalNotificationsManager Instance
	{
		get 
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(LocalNotificationsManager)) as LocalNotificationsManager;
				if (_instance == null)
				{
					Debug.LogError("No gameObject with LocalNotificationsManager component exists. Make sure to create a gameObject with LocalNotificationsManager component");
				}
			}
			return _instance;
		}
	}

	#region Lifecycle

	private void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning("LocalNotificationsManager instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Clears any notifications still scheduled from a previous session.
	/// </summary>
	private void Start()
	{
		CancelAndroidLocalNotifications();
	}

	private void OnDestroy()
	{
		if(App.isQuitting) return;
	}

	#endregion

	#region Public Interface

	public void ReSetUpLocalNotificationsForiOS() {
	}

	#endregion

	#region Call backs

	/// <summary>
	/// Cancelling first empties the stored ID list, so afterwards the list holds only the IDs
	/// scheduled in this call.
	/// </summary>
	private void ReSetUpLocalNotifications() {
		CancelAndroidLocalNotifications();
		PrepareComeBackReminders();
	    PrepareDailyRewardReminder();
	    PrepareNotificationForWhenLivesFilledUp();
		NotificationCenter.Post(NotificationType.ResetLocalNotifications);
    }

    #endregion
    
    #region General
    
	private void PrepareComeBackReminders() 
	{
		// A random time today between 9:00 and 19:59, moved three days ahead.
		DateTime notifyTime = GetRandomTimeBetween9amAnd7pm().AddDays(3);

		CreateNotification("reminder.comeback", notifyTime);
	}

	private void PrepareDailyRewardReminder()
	{
		DateTime notifyTime = GetRandomTimeBetween9amAnd7pm().AddDays(1);

		CreateNotification("reminder.dailyReward", notifyTime);
	}

	private DateTime GetRandomTimeBetween9amAnd7pm()
	{
		DateTime now = DateTime.Now;
		// The integer Random.Range excludes its maximum, so hour runs from 9 to 19 and minute from
		// 0 to 59.
		int hour = UnityEngine.Random.Range(9, 20);
		int minute = UnityEngine.Random.Range(0, 60);
		return new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
	}

	private void PrepareNotificationForWhenLivesFilledUp()
	{
		// Example: with 5 max lives and 2 current, 3 lives are missing; at 1800 s each the notice
		// fires 5400 s, or 1.5 hours, from now.
		int totalMissingLives = LiveManager.Instance.MaxRechargeableLives - LiveManager.Instance.Lives;
		if (totalMissingLives > 0) {
			// Uses the per-life replenish time registered as rechargeable data for lives.
			int secsUntilSingleLifeReplenished = GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetRechargeableItemDataForItem(TypocalyptoInventoryItem.lives).replenishTime;
			DateTime dt = DateTime.Now.AddSeconds(secsUntilSingleLifeReplenished * totalMissingLives);
			CreateNotification("lifeBank.notification.filledUp", dt);
		}
	}

    /// <summary>
    /// The message comes from the given localization key and the title from three tagline keys; the
    /// ID is saved so the next cancel pass can remove this notification.
    /// </summary>
    public void CreateNotification(string textKey, DateTime date)
    {
		ELANNotification notification = new ELANNotification();
		notification.message = Localization.Get(textKey);
		notification.fullClassName = "com.prime31.UnityPlayerNativeActivity";
		notification.title = string.Format("Languinis: {0} {1} {2}", Localization.Get("tagline.match"), Localization.Get("tagline.and"), Localization.Get("tagline.spell"));
		notification.useSound = true;
		notification.soundName = "oohlala";
		notification.useVibration = true;
		notification.setFireDate(date);
		notification.send();
		SaveLocalNotificationId(notification.ID);
    }

    #endregion
    
    #region Android-specific Notifications
    
    private void CancelAndroidLocalNotifications()
    {
		int[] ids = GetAndroidLocalNotificationsIds();
		for (int i = 0; i < ids.Length; i++) {
			ELANManager.CancelLocalNotification(ids[i]);	
		}
		AVPrefs.DeleteKey("androidNotificationIds");
    }
    
    /// <summary>
    /// An absent or empty key gives an empty array; entries go through int.Parse, and the only
    /// writer shown is SaveLocalNotificationId, which stores int.ToString values.
    /// </summary>
    private int[] GetAndroidLocalNotificationsIds()
    {
		string commaSeperatedList = AVPrefs.GetString("androidNotificationIds", string.Empty);
		if (commaSeperatedList.Length == 0) {
			return new int[0];
		}
		string[] intStrings = commaSeperatedList.Split(',');
		int count = intStrings.Length;
		int[] result = new int[count];
		for (int i = 0; i < count; i++) {
			result[i] = int.Parse(intStrings[i]);
		}
		return result;
    }

    private void SaveLocalNotificationId(int id)
    {
		// Example: a stored "12,15" plus id 20 becomes "12,15,20"; an empty store becomes "20".
		string commaSeperatedList = AVPrefs.GetString("androidNotificationIds", string.Empty);
		if (commaSeperatedList.Length != 0) {
			commaSeperatedList += ",";
		}
		commaSeperatedList += id.ToString();

		AVPrefs.SetString("androidNotificationIds", commaSeperatedList);
		AVPrefs.Save();
    }

    #endregion

    /// <summary>
    /// Reminders exist only while the app is paused; resuming cancels them, so none fire during
    /// play.
    /// </summary>
    private void OnApplicationPause(bool isPaused)
    {
		if (isPaused) {
			ReSetUpLocalNotifications();
		} else {
			CancelAndroidLocalNotifications();
		}
    }
}
