/*
 * Collects game analytics and sends them to the Mixpanel HTTP API as tracked events and profile
 * updates, and forwards a whitelisted subset of each event to Leanplum. A single persistent
 * component does the work. In Start it loads saved counters and pending entries, fills a shared
 * SuperProperties dictionary, pushes that dictionary as a profile "$set", and subscribes to game
 * notifications that keep it current. Each payload is serialized to JSON when it is sent. If no IP
 * address has been fetched yet, or the request fails, the payload is stored in preferences under a
 * numbered key instead. Fetching the IP or regaining connectivity replays the stored entries one
 * at a time, newest first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using Prime31;
using System.Security.Cryptography;
using System.Linq;
using System.Globalization;
using LeanplumSDK;

/// <summary>
/// This class covers the basic stuff to track installs, purchases, pageviews, etc.
/// </summary>
public class Mixpanel : MonoBehaviour
{
	/// <summary>
	/// The first placeholder takes the endpoint ("track" or "engage"); the second takes the
	/// URL-escaped Base64 of the JSON payload.
	/// </summary>
	private const string API_URL_FORMAT = "https://api.mixpanel.com/{0}/?data={1}";

	/// <summary>
	/// The mixpanel token - You can find this on your Mixpanel account under "Account->Projects"
	/// </summary>
	public static string Token;	
	/// <summary>
	/// When false, the Log calls in the send paths are skipped; sending itself is not affected.
	/// </summary>
	public static bool EnableLogging = true;

	/// <summary>
	/// Merged into every event's properties, and sent whole with each profile "$set", so a value
	/// added here reaches both.
	/// </summary>
	static Dictionary<string, object> SuperProperties = new Dictionary<string, object>();
	
	/// <summary>
	/// UpdateProfile builds the JSON key by putting "$" before the member name, so set_once becomes
	/// "$set_once"; renaming a member changes the key that is sent.
	/// </summary>
	enum ProfileOperation
	{
		set,
		set_once,
		add,
		append,
		union,
		unset,
		delete
	};

	//Just in case the device is in offline mode when the game starts, the Mixpanel component will save all events to later once there's a successful connection.
	//This allows us to know how many users are installing the game but not playing it at all.
	static string _ipAddress = UNASSIGNED_IP_ADDRESS;
	/// <summary>
	/// Sentinel for "no IP fetched yet". While _ipAddress holds it, SendEvent and UpdateProfile
	/// store payloads instead of sending them, and ResendCachedEvents does nothing.
	/// </summary>
	private const string UNASSIGNED_IP_ADDRESS = "UNASSIGNED";

	/// <summary>
	/// Used by OnApplicationPause: a stay in the background of at least this many minutes starts a
	/// new session.
	/// </summary>
	const int SESSION_EXPIRY_IN_MINUTES = 10;

	/// <summary>
	/// Purchase total kept in whole cents so that repeated additions don't gather floating-point
	/// error; GetFormattedTotalSpend turns it into a dollars-and-cents string.
	/// </summary>
	static int _totalCents;
	static string _userCurrency;
	static int _totalCoinSpend;
	static int _totalLivesSpend;
	/// <summary>
	/// Holds one more than the highest zero-based level index that has been started; OnGameStart
	/// only ever raises it.
	/// </summary>
	static int _totalUniqueLevelsPlayed;

	/// <summary>
	/// Ids of the payloads still stored in preferences, in the order they were stored. This list is
	/// mirrored as a comma-separated string by UpdateCachedEventIdsPlayerPrefs.
	/// </summary>
	static List<int> _cachedEventIds = new List<int>();
	/// <summary>
	/// The id for the next stored payload. It is persisted and only grows, so ids are not reused
	/// across launches.
	/// </summary>
	static int _nextIdForCachingEvents;
	/// <summary>
	/// A Time.realtimeSinceStartup reading; SendSessionDurationEvent subtracts it from the current
	/// reading.
	/// </summary>
	static float _sessionStartTime;
	
	private static Mixpanel _instance;
	/// <summary>
	/// Static handlers start their coroutines through this. When no component exists in the scene,
	/// the getter logs an error and returns null.
	/// </summary>
	public static Mixpanel Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(Mixpanel)) as Mixpanel;
				if(_instance == null)
				{
					Debug.LogError("No gameObject with Mixpanel component exists. Make sure to create a gameObject with Mixpanel component");
				}
			}
			return _instance;
		}
	}

    private void Awake()
    {
		// A second component is destroyed so that listeners and coroutines live on a single
		// object; the survivor is kept across scene loads.
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning("Mixpanel instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			Destroy (this.gameObject); 
			return; 
		}
		else
		{
			_instance = this;
		}
		DontDestroyOnLoad(this.gameObject);
    }

	public static string DistinctID
	{
		// Until something assigns a value, for example Alias, the advertising identifier is used
		// as the distinct id.
		get	{ return AVPrefs.GetString("mixpanel_distinct_id", AnalyticsHelper.GetAdvertisingIdentifier()); }
		set
		{
			AVPrefs.SetString("mixpanel_distinct_id", value);
			AVPrefs.Save();
		}
	}

	void Start()
	{
		// The saved string ends with a trailing comma, for example "3,4,7,". Splitting it gives an
		// empty last piece, which the empty check skips.
		string eventIds = AVPrefs.GetString("MixpanelCachedEventIds", string.Empty);
		string[] eventIdsArray = eventIds.Split(new char[]{','});
		for (int i = 0; i < eventIdsArray.Length; i++) 
		{
			if (!string.IsNullOrEmpty (eventIdsArray[i])) 
			{
				int eventId = int.Parse (eventIdsArray[i]);
				_cachedEventIds.Add(eventId);
			}
		}
		// Read before the updates below are cached, so they join the saved cache.
		_nextIdForCachingEvents = AVPrefs.GetInt("MixpanelNextCachedEventId", 0);

		string adID = AnalyticsHelper.GetAdvertisingIdentifier();
		UpdatePropertiesForNewSession ();

		string family;
		// The device family is derived by substring matching on the lower-cased model name. An iOS
		// model that matches none of the three names becomes "iOS device".
		switch(Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
				string deviceModelLower = SystemInfo.deviceModel.ToLower();
				if (deviceModelLower.Contains("ipad")) family = "iPad";
				else if (deviceModelLower.Contains("ipod")) family = "iPod";
				else if (deviceModelLower.Contains("iphone")) family = "iPhone";
				else family = "iOS device";
			break;
			
			case RuntimePlatform.Android:
				family = "Android";
			break;
			
			default: family = Application.platform.ToString(); break;
		}
		
		_totalCents = AVPrefs.GetInt("total_spend", 0);
		_userCurrency = AVPrefs.GetString("user_currency", "USD");
		_totalCoinSpend = AVPrefs.GetInt("total_coin_spend", 0);
		_totalLivesSpend = AVPrefs.GetInt("total_lives_spend", 0);
		_totalUniqueLevelsPlayed = AVPrefs.GetInt("total_unique_levels_played", 0);
		
		SuperProperties["user_id"] = adID;
		SuperProperties["user_idfv"] = AnalyticsHelper.GetIDForVendor();
		SuperProperties["device_family"] = family;
		
		string deviceModel = SystemInfo.deviceModel.ToLower();
		SuperProperties["device_model"] = deviceModel;
		
		SuperProperties["device_os"] = SystemInfo.operatingSystem;
		SuperProperties["language_code"] = Application.systemLanguage;
		SuperProperties["game_language"] = Localization.language;
		
		SuperProperties["client_version"] = "526";
		
		SuperProperties["user_currency"] = _userCurrency;
		SuperProperties["total_spend"] = GetFormattedTotalSpend();
		SuperProperties["total_coin_spend"] = _totalCoinSpend;
		SuperProperties["total_lives_spend"] = _totalLivesSpend;
		SuperProperties["total_suns_earned"] = StatsManager.NumOfStarsInAllIslands;
		
		SuperProperties["total_powerups_available"] = ((InventoryManager)InventoryManager.Instance).GetTotalPowerUpsAvailable();

		SuperProperties["levels_played"] = StatsManager.TotalPlays;
		int currentLevel = AVPrefs.GetInt("current_level", 1);
		SuperProperties["current_level"] = currentLevel;
		
		//these ones will only apply to rookies
		int levelIndex = currentLevel - 1;
		// The level stored in preferences is one-based and these lookups take a zero-based index,
		// so level 1 reads index 0.
		SuperProperties["current_level_tries_lost"] = StatsManager.GetNumLostForLevel(levelIndex);
		SuperProperties["current_level_tries_won"] = StatsManager.GetNumWonForLevel(levelIndex);
		
		SuperProperties["total_unique_levels_played"] = _totalUniqueLevelsPlayed;

		SuperProperties["spend_count"] = StatsManager.SpendCount;
		
		// Passes the same dictionary object that events also use; it is serialized at once, so
		// later changes don't alter this update.
		UpdateProfile(ProfileOperation.set, SuperProperties);
		
		NotificationCenter.AddListener(OnConnectivityChange, NotificationType.ConnectivityChange);
		NotificationCenter.AddListener(OnVirtualCurrencySpend, NotificationType.VirtualCurrencySpend);
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.AddListener(OnGameWon, NotificationType.GameWon);
		NotificationCenter.AddListener(OnInventoryUpdated, NotificationType.InventoryUpdated);
		NotificationCenter.AddListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
		NotificationCenter.AddListener(OnFacebookRetrievedUserDetails, NotificationType.FB_RetrievedUserDetails);
		NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);
		NotificationCenter.AddListener(OnChangedLanguage, NotificationType.ChangedLanguage);

		// No payload can be sent until this lookup succeeds; everything produced earlier is stored
		// and later replayed by ResendCachedEvents.
		Instance.StartCoroutine (GetIPCoroutine());
		
		// A player who was asked on an earlier launch is registered again on every launch.
		if (AVPrefs.GetInt("HasBeenAskedForPushNotifications", 0) == 1)
		{
			RegisterForPushAndLocalNotifications();
		}

		DebugViewManager.OnDebugView += OnDebugView;
	}
	
	private void OnDebugView()
	{
		if (GUILayout.Button ("Register for Push and Local Notifications")) 
		{
			RegisterForPushAndLocalNotifications();
		}
	}

	private void OnDestroy() 
	{
		// Skips cleanup when the app is quitting or when this object is a duplicate removed in
		// Awake.
		if (App.isQuitting || _instance != this)
			return;

		NotificationCenter.RemoveListener(OnConnectivityChange, NotificationType.ConnectivityChange);
		NotificationCenter.RemoveListener(OnVirtualCurrencySpend, NotificationType.VirtualCurrencySpend);
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnGameWon, NotificationType.GameWon);
		NotificationCenter.RemoveListener(OnInventoryUpdated, NotificationType.InventoryUpdated);
		NotificationCenter.RemoveListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
		NotificationCenter.RemoveListener(OnFacebookRetrievedUserDetails, NotificationType.FB_RetrievedUserDetails);
		NotificationCenter.RemoveListener(OnViewingMap, NotificationType.ViewingMap);
		NotificationCenter.RemoveListener(OnChangedLanguage, NotificationType.ChangedLanguage);

		DebugViewManager.OnDebugView -= OnDebugView;
	}

	void OnApplicationQuit()
	{
		// Closes the session that is open at quit; OnApplicationPause closes sessions that expire
		// in the background.
		SendSessionDurationEvent ();
	}
	
	static int SessionId
	{
		// Stored in preferences and raised by one in UpdatePropertiesForNewSession.
		get	{ return AVPrefs.GetInt("session_id", 0); }
		set
		{
			AVPrefs.SetInt("session_id", value);
			AVPrefs.Save();
		}
	}
	
	public static bool IsFirstSession
	{
		// True during the first session after install: Start raises the id from 0 to 1. It is also
		// true before Start has run, while the id is still 0.
		get	{ return SessionId <= 1; }
	}
	
	/// <summary>
	/// Opens a session: raises SessionId, restarts the duration clock, and recomputes install age
	/// and the daily play streak into SuperProperties.
	/// </summary>
	static void UpdatePropertiesForNewSession()
	{
		SessionId++;
		_sessionStartTime = Time.realtimeSinceStartup;
		
		string installDate = AVPrefs.GetString("install_date", string.Empty);
		int installDays;
		// On the first launch the install timestamp is stored and sent with "$set_once", so a
		// later reinstall that clears preferences can't overwrite "$created" on the profile.
		if (string.IsNullOrEmpty(installDate)) 
		{
			installDate = GetCurrentTimeStampInUtc();
			AVPrefs.SetString("install_date", installDate);
			Dictionary<string, object> dict = new Dictionary<string, object> ();
			dict ["$created"] = installDate;
			UpdateProfile (ProfileOperation.set_once, dict);
			installDays = 0;
		} 
		else 
		{
			DateTime installDateTime = ParseTimeStampInUtc (installDate);
			// Falls back to 0 days when the stored timestamp can't be parsed, because
			// ParseTimeStampInUtc then returns the current time.
			installDays = DateTime.UtcNow.Subtract (installDateTime).Days;
		}
		
		int consecutiveDaysPlayed = AVPrefs.GetInt("consecutive_days_played", 0);
		int maxDaysPlayedConsecutively = AVPrefs.GetInt("max_days_played_consecutively", 0);
		
		string lastSessionDate = AVPrefs.GetString("last_session_date", string.Empty);
		DateTime now = DateTime.UtcNow;
		// Written in the MM-dd-yyyy form that the TryParseExact below expects, so the value saved
		// this session can be read back in the next one.
		string nowStr = string.Format("{0}-{1}-{2}", now.Month.ToString("00"), now.Day.ToString("00"), now.Year);
		
		if (!string.IsNullOrEmpty(lastSessionDate))
		{
			DateTime lastSessionDateTime;
			if (DateTime.TryParseExact (lastSessionDate, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastSessionDateTime))
			{
				// The stored date parses to midnight, so its whole-day difference counts calendar
				// days. A last session yesterday gives a gap of 24 to 48 hours, so 1, and the
				// streak grows. Another session today gives 0, which leaves the streak unchanged.
				// A gap of two or more days sets the streak back to 0.
				int engagementDays = (now - lastSessionDateTime).Days;
				SuperProperties["engagement"] = engagementDays;
				if (engagementDays == 1) 
				{
					consecutiveDaysPlayed++;
					if (consecutiveDaysPlayed > maxDaysPlayedConsecutively)
					{
						maxDaysPlayedConsecutively = consecutiveDaysPlayed;
						AVPrefs.SetInt("max_days_played_consecutively", maxDaysPlayedConsecutively);
					}
				}
				else if (engagementDays > 1)
				{
					consecutiveDaysPlayed = 0;
				}
				AVPrefs.SetInt ("consecutive_days_played", consecutiveDaysPlayed);
			}
			// Still holds the previous session's date, because the new date is saved only
			// afterwards.
			SuperProperties["last_session_date"] = lastSessionDate;
		}
		AVPrefs.SetString("last_session_date", nowStr);
		AVPrefs.Save();
		
		SuperProperties["install_date"] = installDate;
		SuperProperties["install_days"] = installDays;
		
		SuperProperties["session_count"] = SessionId;

		SuperProperties["consecutive_days_played"] = consecutiveDaysPlayed;
		SuperProperties["max_days_played_consecutively"] = maxDaysPlayedConsecutively;
		
		// Reads a cached value held elsewhere, so it may be older than this session.
		SuperProperties["free_disk_space"] = FreeDiskSpaceFetcher.cachedFreeDiskSpace;
		
		UpdateProfile(ProfileOperation.set, SuperProperties);
	}
	
	/// <summary>
	/// Logs an event to Mixpanel.
	/// </summary>
	public static void SendEvent(string eventName)
	{
		// A null property set means only the base properties and SuperProperties are sent.
		SendEvent(eventName, null);
	}
	
	/// <summary>
	/// One scratch dictionary shared by all helper overloads. This works because SendEvent copies
	/// its entries before returning. If two names are equal, the later value wins.
	/// </summary>
	static Dictionary<string,object> _helperMethodsPropDict = new Dictionary<string,object> ();
	
	public static void SendEvent(string eventName, string propertyName, object propertyValue)
	{
		_helperMethodsPropDict.Clear ();
		_helperMethodsPropDict [propertyName] = propertyValue;
		SendEvent (eventName, _helperMethodsPropDict);
	}
	
	public static void SendEvent(string eventName, string propertyName1, object propertyValue1, string propertyName2, object propertyValue2)
	{
		_helperMethodsPropDict.Clear ();
		_helperMethodsPropDict [propertyName1] = propertyValue1;
		_helperMethodsPropDict [propertyName2] = propertyValue2;
		SendEvent (eventName, _helperMethodsPropDict);
	}
	
	public static void SendEvent(string eventName, string propertyName1, object propertyValue1, string propertyName2, object propertyValue2, string propertyName3, object propertyValue3)
	{
		_helperMethodsPropDict.Clear ();
		_helperMethodsPropDict [propertyName1] = propertyValue1;
		_helperMethodsPropDict [propertyName2] = propertyValue2;
		_helperMethodsPropDict [propertyName3] = propertyValue3;
		SendEvent (eventName, _helperMethodsPropDict);
	}
	
	/// <summary>
	/// Reused by SendEvent and UpdateProfile. Each clears it and serializes it before returning, so
	/// successive calls don't overlap.
	/// </summary>
	static Dictionary<string,object> _propsDict = new Dictionary<string, object> ();
	static Dictionary<string,object> _jsonDict = new Dictionary<string, object> ();
	
	/// <summary>
	/// Logs an event with optional (but highly recommended) properties
	/// </summary>
	/// <param name='eventName'>
	/// Event name.
	/// </param>
	/// <param name='properties'>
	/// Properties.
	/// </param>
	public static void SendEvent (string eventName, IDictionary<string, object> properties)
	{
		// Without a token nothing is sent and nothing is stored for later.
		if (string.IsNullOrEmpty(Token)) return;
		
		_propsDict.Clear ();
		
		_propsDict.Add ("distinct_id", DistinctID);
		_propsDict.Add ("token", Token);
		_propsDict.Add ("ip", _ipAddress);
		_propsDict.Add ("facebook_connect", FacebookHelper.HasConnectedToFacebookInLastSession);

		if (Facebook.Unity.FB.IsLoggedIn)
		{
			_propsDict.Add ("fb_id", FacebookHelper.UserId);
		}
		_propsDict.Add ("coins", VirtualCurrency.Amount);
		_propsDict.Add ("lives", InventoryManager.Instance.GetItemCount(TypocalyptoInventoryItem.lives));
		_propsDict.Add ("client_timestamp", GetCurrentTimeStampInUtc ());

		_propsDict.Add ("is_multiplayer", MultiplayerManager.Instance.IsPlayingAMultiplayerGame);
		_propsDict.Add ("is_endless", EndlessModeManager.Instance.IsPlayingEndlessMode);
		_propsDict.Add ("played_endless", StatsManager.TimesPlayedEndless);
		_propsDict.Add ("played_multiplayer", StatsManager.TimesPlayedMultiplayer);
		
		// Property precedence runs in order: the base fields above, then SuperProperties, then the
		// caller's properties. For example, a caller passing "current_level" overrides the super
		// property.
		foreach (KeyValuePair<string, object> entry in SuperProperties)
		{
			_propsDict[entry.Key] = entry.Value;
		}
		
		if (properties != null)
		{
			foreach (KeyValuePair<string, object> entry in properties)
			{
				_propsDict[entry.Key] = entry.Value;
			}
		}
		
		_jsonDict.Clear ();
		_jsonDict.Add ("event", eventName);
		_jsonDict.Add ("properties", _propsDict);
		// Serialized before the Leanplum filtering below, which deletes keys from _propsDict, so
		// the Mixpanel payload keeps every property.
		string jsonStr = JsonFx.Json.JsonWriter.Serialize(_jsonDict);
		if (_ipAddress != UNASSIGNED_IP_ADDRESS) 
		{
			if (EnableLogging) 
			{
				Log ("Event: " + jsonStr);
			}
			// Events are forwarded to Leanplum only on this live path. A stored event is forwarded
			// when it is replayed, and the "ip" check in ResendCoroutine prevents a second
			// forward.
			FilterPropertiesAndForwardToLeanplum(eventName, _propsDict);
			Instance.StartCoroutine(SendEventCoroutine("track", jsonStr));//send event but don't wait for any response
		}
		else
		{
			// Stored with the sentinel IP in its properties; ResendCoroutine replaces it and uses
			// it to tell that the event hasn't been forwarded yet.
			CacheForLater("track", jsonStr);
		}
	}

	/// <summary>
	/// Only keys in this list survive FilterForLeanPlum. A new event property reaches Leanplum only
	/// after it is added here.
	/// </summary>
	static List<string> _whiteListForLeanplum = new List<string>()
	{
		"coins",
		"current_level",
		"current_level_tries_lost",
		"facebook_connect",
		"install_days",
		"install_load_time",
		"language_code",
		"levels_played",
		"lives",
		"price_usd",
		"sku",
		"stars",
		"total_coin_spend",
		"total_plays",
		"total_powerups_available",
		"total_spend",
		"total_unique_levels_played",
		"consecutive_days_played",
		"constraints_left",
		"distinct_id",
		"duration",
		"item",
		"level_time",
		"max_days_played_consecutively",
		"mp_country_code",
		"multiplier",
		"obj_1_outcome",
		"obj_2_outcome",
		"obj_3_outcome",
		"obj_4_outcome",
		"objective_1",
		"objective_2",
		"objective_3",
		"objective_4",
		"origin",
		"origin_point",
		"power_up",
		"action",
		"session_count",
		"current_level_tries_won",
		"user_currency",
		"volume",
		"words_score",
		"total_suns_earned",
		"step",
		"tpdid",
		"spend_count",
	};

	static List<string> _keysToRemove = new List<string> ();
	/// <summary>
	/// Removes every key not in the whitelist, in place. Keys are collected first and removed
	/// afterwards, because removing entries while enumerating a Dictionary throws.
	/// </summary>
	static void FilterForLeanPlum(Dictionary<string, object> dict)
	{
		_keysToRemove.Clear ();
		foreach( string key in dict.Keys )
		{
			if (!_whiteListForLeanplum.Contains(key))
			{
				_keysToRemove.Add(key);
			}
		}
		for (int i = 0; i < _keysToRemove.Count; i++) 
		{
			dict.Remove(_keysToRemove[i]);
		}
	}
	
	static void UpdateProfile(ProfileOperation operationName, object operationValue)
	{
		if (string.IsNullOrEmpty(Token)) return;
		
		_propsDict.Clear ();
		
		_propsDict.Add ("$distinct_id", DistinctID);
		_propsDict.Add ("$token", Token);
		_propsDict.Add ("$ip", _ipAddress);
		// For example, ProfileOperation.append becomes the key "$append" with the given object as
		// its value.
		_propsDict.Add (string.Format ("${0}", operationName), operationValue);
				
		string jsonStr = JsonFx.Json.JsonWriter.Serialize (_propsDict);
		if (_ipAddress != UNASSIGNED_IP_ADDRESS) 
		{
			if (EnableLogging) 
			{
				Log ("Profile Update: " + jsonStr);
			}
			Instance.StartCoroutine (SendEventCoroutine ("engage", jsonStr));
		}
		else
		{
			CacheForLater ("engage", jsonStr);
		}
	}
	/// <summary>
	/// Create an alias, which Mixpanel will use to link two distinct_ids going forward (not retroactively). 
	/// </summary>
	/// <param name='alias'>
	/// Alias.
	/// </param>
	public static void Alias(string alias)
	{
		Dictionary<string,object> props = new Dictionary<string, object> ();
		props ["alias"] = alias;
		
		// Sent before DistinctID is reassigned, so the alias event still carries the old distinct
		// id and links it to the new one.
		SendEvent ("$create_alias", props);
		
		DistinctID = alias;
	}
	

	public static string EncodeTo64(string toEncode)
	{
		// Encodes the JSON payload as ASCII bytes and returns their Base64 string; both send paths
		// put this string into the data parameter of the URL.
		byte[] toEncodeAsBytes = Encoding.ASCII.GetBytes(toEncode);
		string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
		return returnValue;
	}
	
	static IEnumerator SendEventCoroutine(string endPoint, string jsonStr)
	{
		// With Mixpanel disabled the payload is dropped here, and it isn't stored either.
		if (!LeanplumWrapper.Instance.IsMixpanelEnabled)
			yield break;

		string jsonStr64 = EncodeTo64(jsonStr);
		string url = string.Format(API_URL_FORMAT, endPoint, WWW.EscapeURL(jsonStr64));
		WWW www = new WWW(url);
		yield return www;
		if (www.error != null)
		{
			CacheForLater(endPoint, jsonStr);
		}
		else if (www.text.Trim() == "0") 
		{
			CacheForLater(endPoint, jsonStr);
		}
		else if (EnableLogging)
		{
			Log("Success, url:" + url);
		}
		
		www.Dispose();
	}

	static void CacheForLater(string endPoint, string jsonStr)
	{
		// Stored as "endpoint,json" under a numbered key. For example, with next id 3 the key ends
		// in 3, id 3 joins the list, and the counter moves to 4.
		AVPrefs.SetString("MixpanelCachedEvent" + _nextIdForCachingEvents, string.Format("{0},{1}", endPoint, jsonStr));
		_cachedEventIds.Add(_nextIdForCachingEvents);
		_nextIdForCachingEvents++;
		AVPrefs.SetInt("MixpanelNextCachedEventId", _nextIdForCachingEvents);

		UpdateCachedEventIdsPlayerPrefs();
		// Saved at once so the stored entry survives a crash or forced quit before the next save.
		AVPrefs.Save();
	}

	static StringBuilder tmpStringBuilder = new StringBuilder();
	static void UpdateCachedEventIdsPlayerPrefs()
	{
		// Writes the whole id list again, each id followed by a comma, for Start to read on the
		// next launch.
		tmpStringBuilder.Length = 0;
		for (int i = 0; i < _cachedEventIds.Count; i++) 
		{
			tmpStringBuilder.Append (_cachedEventIds[i]).Append (",");
		}
		AVPrefs.SetString("MixpanelCachedEventIds", tmpStringBuilder.ToString ());
	}


	static void OnConnectivityChange(Notification note)
	{
		if (ConnectivityPollManager.HasInternet)
		{
			// A fresh IP is fetched whenever internet is available, and GetIPCoroutine calls
			// ResendCachedEvents again once it succeeds.
			Instance.StartCoroutine (GetIPCoroutine ());
		}
		ResendCachedEvents ();
	}

	static void ResendCachedEvents()
	{
		// Replay requires internet, at least one stored entry, no replay already running, and a
		// known IP, because the stored payloads get the current IP before sending.
		if (!ConnectivityPollManager.HasInternet || _cachedEventIds.Count == 0 || IsAlreadySendingCachedEvents || _ipAddress == UNASSIGNED_IP_ADDRESS) 
			return;
		
		Instance.StartCoroutine (ResendCachedEventsCoroutine ());
	}

	static IEnumerator ResendCachedEventsCoroutine()
	{
		// Set before the first yield, so IsAlreadySendingCachedEvents blocks a second replay right
		// away.
		_remainingCachedEventsBeingSent = _cachedEventIds.Count;
		// Runs backward because a success or a "0" reply removes the current id from the list.
		// That shifts only the entries after it, which have already been handled, and the entries
		// still to come keep their indexes.
		for (int i = _cachedEventIds.Count - 1; i >= 0; i--)
		{
			// Waits for each resend to finish before starting the next, so requests go out one at
			// a time, newest first.
			yield return Instance.StartCoroutine(ResendCoroutine(_cachedEventIds[i]));
		}
	}

	static bool IsAlreadySendingCachedEvents
	{
		get { return _remainingCachedEventsBeingSent > 0; }
	}

	static int _remainingCachedEventsBeingSent;
	static IEnumerator ResendCoroutine(int cachedEventId)
	{
		string cachedEvent = AVPrefs.GetString("MixpanelCachedEvent" + cachedEventId, string.Empty);
		if (!string.IsNullOrEmpty(cachedEvent))
		{
			// In a well-formed entry the first comma, which ends the endpoint, comes before the
			// JSON's opening brace. An entry whose brace comes first, or that has no brace at all,
			// is deleted.
			int indexOfCurlyBracket = cachedEvent.IndexOf ('{');
			int indexOfComma = cachedEvent.IndexOf (',');
			if (indexOfCurlyBracket < indexOfComma)
			{
				//corrupted cached event. delete
				DeleteCachedEvent(cachedEventId);
				_remainingCachedEventsBeingSent--;
				yield break;
			}
			
			string endPoint = cachedEvent.Substring(0, indexOfComma);
			string jsonStr = cachedEvent.Substring(indexOfComma + 1);
			Dictionary<string, object> jsonDict = jsonStr.dictionaryFromJson();
			bool wasForwarded = false;
			if (endPoint == "track")
			{
				Dictionary<string, object> properties = (Dictionary<string, object>)jsonDict["properties"];
				// Entries stored with a real address were already forwarded to Leanplum on the live send.
				wasForwarded = !UNASSIGNED_IP_ADDRESS.Equals(properties["ip"]);
				// The IP fetched now replaces the one stored with the payload.
				properties["ip"] = _ipAddress;
			}
			else if (endPoint == "engage")
			{
				jsonDict["$ip"] = _ipAddress;
			}
			
			bool isSuccessful = false;
			if (LeanplumWrapper.Instance.IsMixpanelEnabled)
			{
				jsonStr = JsonFx.Json.JsonWriter.Serialize (jsonDict);
				string jsonStr64 = EncodeTo64(jsonStr);
				string url = string.Format(API_URL_FORMAT, endPoint, WWW.EscapeURL(jsonStr64));
				WWW www = new WWW(url);
				yield return www;
				if (www.error != null)
				{
					//server operation failed. keep the cached event
				}
				else if (www.text.Trim() == "0") 
				{
					//invalid token. invalid parameter. delete the event
					DeleteCachedEvent (cachedEventId);
				}
				else 
				{
					if (EnableLogging)
					{
						Log("Success, url:" + url);
					}
					isSuccessful = true;
				}
				www.Dispose();
			}
			else
			{
				// With Mixpanel disabled the entry counts as handled, so it is still forwarded to
				// Leanplum and then deleted.
				isSuccessful = true;
			}
			
			// A track event is forwarded to Leanplum only if it wasn't forwarded live, and only
			// once its fate is settled: either it was sent, or a "0" reply deleted it. After a
			// network error it stays stored and unforwarded for the next replay.
			if (endPoint == "track" && !wasForwarded && (isSuccessful || !_cachedEventIds.Contains(cachedEventId)))
			{
				Dictionary<string, object> properties = (Dictionary<string, object>)jsonDict["properties"];
				string eventName = (string)jsonDict["event"];
				FilterPropertiesAndForwardToLeanplum(eventName, properties);
			}
			
			if (isSuccessful)
			{
				DeleteCachedEvent (cachedEventId);
			}
			
			_remainingCachedEventsBeingSent--;
		}
	}

	static void FilterPropertiesAndForwardToLeanplum(string eventName, Dictionary<string, object> properties)
	{	
		// Names starting with "$", such as "$create_alias", are Mixpanel-only and are not
		// forwarded.
		if (!eventName.StartsWith("$"))
		{
			FilterForLeanPlum(properties);
			Leanplum.Track(eventName, properties);
		}
	}

	/// <summary>
	/// Removes the stored payload, its id, and the saved id list together, so the three stay in
	/// agreement.
	/// </summary>
	static void DeleteCachedEvent(int cachedEventId)
	{
		AVPrefs.DeleteKey ("MixpanelCachedEvent" + cachedEventId);
		_cachedEventIds.Remove(cachedEventId);
		UpdateCachedEventIdsPlayerPrefs();
		AVPrefs.Save();
	}

	static bool _isFirstRetrievalOfIP = true;
	static IEnumerator GetIPCoroutine()
	{
		WWW www = new WWW("https://ip-lookup.example/ip.php");
		yield return www;
		if (www.error == null)
		{
			if (!string.IsNullOrEmpty(www.text))
			{
				_ipAddress = www.text;
				// The launch event goes to a second third-party endpoint once per run, after the
				// first successful IP lookup, because its URL includes the IP.
				if (!_hasSentMeedLaunchEvent)
				{
					_hasSentMeedLaunchEvent = true;
					Instance.StartCoroutine(SendMeedLaunchEventCoroutine());
				}
			}
			// Runs after any successful response, even an empty one, but ResendCachedEvents still
			// needs an IP to be set before it sends.
			ResendCachedEvents ();
		}
		else if (_isFirstRetrievalOfIP)
		{
			// Sent only when the very first lookup of the run fails. Its IP is still the sentinel,
			// so the event is stored until a later lookup succeeds.
			SendEvent ("User: Play Offline");
		}
		_isFirstRetrievalOfIP = false;
		www.Dispose();
	}

	static string GetCurrentTimeStampInUtc()
	{
		return GetTimeStampInUtc (DateTime.UtcNow);
	}
	
	public static string GetTimeStampInUtc(DateTime utcDate)
	{
		// Gives a form such as "yyyy-MM-ddTHH:mm:ss" with zero-padded fields, which matches the
		// exact format ParseTimeStampInUtc accepts.
		return string.Format ("{0}-{1}-{2}T{3}:{4}:{5}", utcDate.Year, utcDate.Month.ToString ("00"), utcDate.Day.ToString ("00"), 
			utcDate.Hour.ToString ("00"), utcDate.Minute.ToString ("00"), utcDate.Second.ToString ("00"));
	}
	
	public static DateTime ParseTimeStampInUtc (string dateString)
	{
		DateTime dateTime;
		if (DateTime.TryParseExact (dateString, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
		{
			return dateTime;
		}
		// Text that doesn't match falls back to the current UTC time instead of throwing.
		return DateTime.UtcNow;
	}


	DateTime _timeWhenAppWentInBackground;
	void OnApplicationPause (bool isPaused)
	{
		if (isPaused)
		{
			_timeWhenAppWentInBackground = DateTime.UtcNow;
		}
		else
		{
			// Ten minutes or more in the background closes the old session with its duration event
			// and opens a new one. The time in the background is not counted in the closed session.
			TimeSpan timeInBackground = DateTime.UtcNow - _timeWhenAppWentInBackground;
			// MinValue means the app hasn't been paused yet in this run. For example, 15 minutes
			// in the background adds 900 seconds to the start time before the duration is
			// measured.
			if (_timeWhenAppWentInBackground != DateTime.MinValue && timeInBackground.TotalMinutes >= SESSION_EXPIRY_IN_MINUTES)
			{
				_sessionStartTime += (float)timeInBackground.TotalSeconds;
				SendSessionDurationEvent();
				// Resets _sessionStartTime and SessionId for the session that begins on resume.
				UpdatePropertiesForNewSession();
			}
		}
	}

	#region public events
	public static void UpdateProfileOnPurchaseSuccessful(IAPProduct product)
	{
		_userCurrency = product.currencyCode;
		SuperProperties["user_currency"] = _userCurrency;
		AVPrefs.SetString("user_currency", _userCurrency);

		// The spend count grows even when the currency conversion below gives a negative result.
		SuperProperties["spend_count"] = ++StatsManager.SpendCount;

		double usd = CurrencyConverter.Instance.ConvertToCurrencyUSD (product, _userCurrency);
		// On a negative USD value the total spend stays unchanged and no transaction is appended;
		// only the currency and the spend count are saved and pushed.
		if (usd < 0) 
		{
			AVPrefs.Save();
			UpdateProfile(ProfileOperation.set, SuperProperties);
			return;
		}

		// Converted to whole cents, truncated: 2.5 USD adds 250.
		_totalCents += (int)(usd * 100);
		AVPrefs.SetInt("total_spend", _totalCents);
		AVPrefs.Save();
		SuperProperties["total_spend"] = GetFormattedTotalSpend();
		UpdateProfile(ProfileOperation.set, SuperProperties);
		
		Dictionary<string, object> charge = new Dictionary<string, object> ();
		Dictionary<string, object> innerCharge = new Dictionary<string, object> ();
		innerCharge ["$time"] = GetCurrentTimeStampInUtc ();
		innerCharge ["$amount"] = usd;
		charge ["$transactions"] = innerCharge;
		// Appends one transaction object, holding a timestamp and a USD amount, to the profile's
		// "$transactions" list.
		UpdateProfile (ProfileOperation.append, charge);
	}

	static void OnVirtualCurrencySpend(Notification note)
	{
		// The notification data must be a boxed int; any other type makes this cast throw.
		int amount = (int)note.data;
		_totalCoinSpend += amount;
		AVPrefs.SetInt("total_coin_spend", _totalCoinSpend);
		AVPrefs.Save();
		SuperProperties["total_coin_spend"] = _totalCoinSpend;
		UpdateProfile(ProfileOperation.set, SuperProperties);
	}

	static void OnGameStart(Notification note)
	{
		// Only a level index at or beyond the current count raises it. For example, with a count
		// of 3, starting index 4 sets the count to 5, while replaying index 1 changes nothing.
		if (LevelLauncher.Instance.CurrentLevelIndex >= _totalUniqueLevelsPlayed)
		{
			_totalUniqueLevelsPlayed = LevelLauncher.Instance.CurrentLevelIndex + 1;
			AVPrefs.SetInt("total_unique_levels_played", _totalUniqueLevelsPlayed);
			AVPrefs.Save();
			SuperProperties["total_unique_levels_played"] = _totalUniqueLevelsPlayed;
			
			Dictionary<string, object> userAttributes = new Dictionary<string, object>();
			userAttributes["total_unique_levels_played"] = _totalUniqueLevelsPlayed;
			Leanplum.SetUserAttributes(userAttributes);
			
			UpdateProfile(ProfileOperation.set, SuperProperties);
		}  
	}
	
	static void OnGameLost(Notification note)
	{
		// Every lost game is counted as one life spent.
		_totalLivesSpend++;
		AVPrefs.SetInt("total_lives_spend", _totalLivesSpend);
		AVPrefs.Save();
		SuperProperties["total_lives_spend"] = _totalLivesSpend;
		SuperProperties["levels_played"] = StatsManager.TotalPlays;
		SuperProperties["current_level_tries_lost"] = StatsManager.GetNumLostForLevel(LevelLauncher.Instance.CurrentLevelIndex);
		UpdateProfile(ProfileOperation.set, SuperProperties);
	}

	static void OnGameWon(Notification note)
	{
		SuperProperties["total_suns_earned"] = StatsManager.NumOfStarsInAllIslands;
		SuperProperties["levels_played"] = StatsManager.TotalPlays;
		SuperProperties["current_level_tries_won"] = StatsManager.GetNumWonForLevel(LevelLauncher.Instance.CurrentLevelIndex);
		UpdateProfile(ProfileOperation.set, SuperProperties);

		//try push notifications after 3rd island and not yet asked
		int currentLevel = LevelLauncher.Instance.CurrentLevelIndex + 1;
		if (AVPrefs.GetInt("HasBeenAskedForPushNotifications", 0) == 0 && currentLevel >= 7)
		{
			RegisterForPushAndLocalNotifications();
		}
	}

	static void OnInventoryUpdated(Notification note)
	{
		SuperProperties["total_powerups_available"] = ((InventoryManager)InventoryManager.Instance).GetTotalPowerUpsAvailable();
		UpdateProfile(ProfileOperation.set, SuperProperties);
	}

	static void OnSelectedMapNode(Notification note)
	{
		int mapNodeIndex = (int)note.data;
		int levelNumber = MapViewManager.GetLevelNumberForMapNodeIndex (mapNodeIndex);
		// -1 means the map node has no level number, so nothing is stored or sent.
		if (levelNumber != -1)
		{
			AVPrefs.SetInt("current_level", levelNumber);
			AVPrefs.Save ();
			
			SuperProperties["current_level"] = levelNumber;
			int levelIndex = levelNumber - 1;
			SuperProperties["current_level_tries_lost"] = StatsManager.GetNumLostForLevel(levelIndex);
			SuperProperties["current_level_tries_won"] = StatsManager.GetNumWonForLevel(levelIndex);
			UpdateProfile(ProfileOperation.set, SuperProperties);
		}
	}

	static void OnFacebookRetrievedUserDetails(Notification note)
	{
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("$name", SocialManager.Instance.Name);
        dict.Add("$last_name", SocialManager.Instance.Surname);
        string email = SocialManager.Instance.Email;
        // The email is optional; name and surname are always sent.
        if (email != null)
        {
            dict.Add("$email", email);
        }
        UpdateProfile(ProfileOperation.set, dict);
    }

	public static void SetEmailInProfileAndDb(string email)
	{
		// Empty input is ignored. Otherwise the email is sent to the profile and to the game
		// database.
		if (string.IsNullOrEmpty(email)) return;

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("$email", email);
        UpdateProfile(ProfileOperation.set, dict);
		GameDatabaseManager.Instance.UpdateEmail (SocialManager.Instance.ServerUserId, email, null);
    }

	static void OnViewingMap(Notification note)
	{
		// A push message saved earlier is shown once, the next time the map is viewed, and then
		// removed so it is not shown again.
		string cachedPushNotification = AVPrefs.GetString("CachedPushNotification", string.Empty);
		if (!string.IsNullOrEmpty(cachedPushNotification))
		{
			ShowPushNotification(cachedPushNotification);
			AVPrefs.DeleteKey ("CachedPushNotification");
			AVPrefs.Save ();
		}
	}
	#endregion

	static void SendSessionDurationEvent()
	{
		// Truncated to whole seconds since the current session started.
		int sessionDurationSecs = (int) (Time.realtimeSinceStartup - _sessionStartTime);
		SendEvent ("Session Duration", "duration", sessionDurationSecs);
	}

	static string GetFormattedTotalSpend()
	{
		// Splits cents into a whole part and a two-digit remainder: 1234 gives "12.34" and 5 gives
		// "0.05".
		return string.Format ("{0}.{1}", _totalCents / 100, (_totalCents % 100).ToString ("00"));
	}

	static void ShowPushNotification(string alert)
	{
		// The title and button are passed as keys; the alert text is shown in upper case.
		ModalDialogInfo info = new ModalDialogInfo ("pushNotification.title", alert.ToUpper(), "button.ok");
		NotificationCenter.Post (NotificationType.UI_ShowModalDialog, info);
	}

	static void RegisterForPushAndLocalNotifications()
	{
	}

	/// <summary>
	/// The compiler removes calls to this method unless AVDEBUG, UNITY_EDITOR or LOG_ALL is
	/// defined.
	/// </summary>
	[System.Diagnostics.Conditional("AVDEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("LOG_ALL")]
	static void Log(string msg)
	{
	}
	
	static void OnChangedLanguage(Notification note)
	{
		// Only the dictionary changes here; the new language reaches Mixpanel with the next event
		// or profile update.
		SuperProperties["game_language"] = Localization.language;
	}

	public static void AddSuperProperty(string key, object value)
	{
		// Adds or overwrites the property for every later event, and pushes the full set to the
		// profile at once.
		SuperProperties[key] = value;
		UpdateProfile(ProfileOperation.set, SuperProperties);
	}


	static bool _hasSentMeedLaunchEvent;

	static IEnumerator SendMeedLaunchEventCoroutine()
	{
		string url = string.Format("https://e.meedmobile.com/api/event?par=005&type=launch&client_app=Languinis&advertising_id={0}&ip_address={1}&device_platform={2}&app_version={3}&app_name=Languinis&language={4}&device_type={5}",
		                           AnalyticsHelper.GetAdvertisingIdentifier(), _ipAddress, Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android", "526", Localization.language, SystemInfo.deviceModel);
		WWW www = new WWW(url);
		yield return www;
		if (www.error != null)
		{
			Log ("*Mixpanel* SendMeedLaunchEventCoroutine error:" + www.error);
		}
	}

	/// <summary>
	/// Public and returns an IEnumerator, so callers must run it as a coroutine. It uses the
	/// current _ipAddress, which may still be the sentinel.
	/// </summary>
	public static IEnumerator SendMeedEngagementEventCoroutine(int endlessScore)
	{
		string url = string.Format("https://e.meedmobile.com/api/event?par=005&type=engagement&client_app=Languinis&advertising_id={0}&ip_address={1}&device_platform={2}&app_version={3}&app_name=Languinis&language={4}&&device_type={5}&name=endless&value01={6}",
		                           AnalyticsHelper.GetAdvertisingIdentifier(), _ipAddress, Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android", "526", Localization.language, SystemInfo.deviceModel, endlessScore);
		WWW www = new WWW(url);
		yield return www;
		if (www.error != null)
		{
			Log ("*Mixpanel* SendMeedEngagementEvent error:" + www.error);
		}
	}
}
