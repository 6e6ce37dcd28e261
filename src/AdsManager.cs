/*
 * Runs the rewarded video, interstitial and offerwall ads for the game through the Supersonic
 * agent, and keeps per-player viewing limits in AVPrefs. Awake claims the single instance and
 * registers game listeners, and Start initialises the agent a second later and subscribes the SDK
 * event handlers. Button and game messages ask the agent to show an ad, and the SDK events then
 * grant lives, boosts, power-ups or coins and send analytics. The opt-in caps are counters per
 * day, hour and 10- or 20-minute slot, each tied to a stored last-view time. Reading a counter can
 * reset expired counters and rewrite that stored time.
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using com.adjust.sdk;

public class AdsManager : MonoBehaviour {
    /// <summary>
    /// AVPrefs key that holds 1 once DisableInterstitialAds has run; while it reads 0 or is
    /// missing, interstitials may play.
    /// </summary>
    private const string INTERSTITIAL_ADS_DISABLED_KEY = "g31TGfdg";

    /// <summary>
    /// The life cap pairs a counter with the day-of-year of the last view, and the two are compared
    /// on each read.
    /// </summary>
    private const string OPTIN_ADS_FOR_LIFE_VIEWED_TODAY_KEY = "GSDFaessw23169";
    private const string OPTIN_ADS_FOR_LIFE_LAST_VIEW_DAY_KEY = "KGURGedbi32Fg";

    /// <summary>
    /// The boost cap keeps three counters that share one stored last-view timestamp, in the format
    /// written by GetCurrentTimeStamp.
    /// </summary>
    private const string OPTIN_ADS_FOR_BOOST_VIEWED_TODAY_KEY = "GHJDFi403GFd2";
    private const string OPTIN_ADS_FOR_BOOST_VIEWED_LAST_HOUR_KEY = "RTbfgbYhDF892";
    private const string OPTIN_ADS_FOR_BOOST_VIEWED_LAST_10MIN_KEY = "PQFVGjfu&^42d3";
    private const string OPTIN_ADS_FOR_BOOST_LAST_VIEW_TIME_KEY = "ozrdgRDEgas23";

    /// <summary>
    /// The in-game power-up cap mirrors the boost keys but uses 20-minute slots in place of
    /// 10-minute ones.
    /// </summary>
    private const string OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_TODAY_KEY = "GHJDFi403GFd21";
    private const string OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_HOUR_KEY = "RTbfgbYhDF8922";
    private const string OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_20MIN_KEY = "PQFVGjfu&^42d33";
    private const string OPTIN_ADS_FOR_INGAME_POWERUP_LAST_VIEW_TIME_KEY = "ozrdgRDEgas234";

    private const string IOS_SUPERSONIC_APP_KEY = "YOUR_IOS_SUPERSONIC_APP_KEY";
    private const string ANDROID_SUPERSONIC_APP_KEY = "YOUR_SUPERSONIC_APP_KEY";
    private const string SUPERSONIC_APP_KEY = "YOUR_SUPERSONIC_APP_KEY";

    /// <summary>
    /// Placement names passed to showRewardedVideo; the rewarded handler matches the returned
    /// placement name against these same strings to pick the reward.
    /// </summary>
    private const string LIFE_REWARD_LOCATION = "Life";
    private const string BOOST_REWARD_LOCATION = "Boost";
    private const string INGAME_POWERUP_REWARD_LOCATION = "InGamePowerUp";

    /// <summary>
    /// Cached instance, set in Awake or found on the first Instance read.
    /// </summary>
    private static AdsManager _instance;
    /// <summary>
    /// Singleton instance of this class.
    /// </summary>
    public static AdsManager Instance
    {
        get {
            // Lazy lookup for callers that arrive before Awake has run; if no AdsManager exists in
            // the scene it logs an error and the getter returns null.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(AdsManager)) as AdsManager;

                if (_instance == null)
                {
                    Debug.LogError("No gameObject with AdsManager component exists. Make sure to create a gameObject with AdsManager component");
                }
            }

            return _instance;
        }
    }
            
    /// <summary>
    /// Read through Instance by CanViewOptInAdForBoost, whose unlock level gates boost ads, so it
    /// must be assigned on the scene object.
    /// </summary>
    public GameStartPowerUp beginWithGemPowerUp;
    /// <summary>
    /// Static so the static Show and CanView members can test it; it stays false for the first
    /// second until Start has called Supersonic.Agent.start, and every ad call checks it first.
    /// </summary>
    private static bool _isSuperSonicInitialised = false;
    /// <summary>
    /// Set by a win and consumed by the next map view, so an interstitial can follow only a won
    /// level.
    /// </summary>
    private bool hasWonLevel = false;

    private void Awake()
    {
        //Check for another lcInstance
        if (_instance != null && _instance != this)
        {
            // A second copy destroys its own gameObject and returns before Init, so the game
            // listeners are never registered twice.
            Debug.LogWarning("AdsManager instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
            Destroy(gameObject);
            return;
        }

        _instance = this;
        // Kept across scene loads, so the SDK subscriptions made in Start and the offerwall
        // polling coroutine live for the whole session.
        DontDestroyOnLoad(gameObject);

        Init();
    }

    private string SuperSonicAppKey
    {
        get
        {
			return SUPERSONIC_APP_KEY;
        }

        set
        {
            AVPrefs.SetString("SAK2", value);
            AVPrefs.Save();
        }
    }

    /// <summary>
    /// Registers only the game and debug listeners; the SDK events are subscribed later in Start,
    /// after the agent is initialised.
    /// </summary>
    private void Init ()
    {
        NotificationCenter.AddListener(OnGameWon, NotificationType.GameWon);
        NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);
        DebugViewManager.OnDebugView += OnDebugView;
    }
    
    /// <summary>
    /// Start runs as a coroutine, so the one-second wait delays only the SDK setup and not the
    /// first frame.
    /// </summary>
    IEnumerator Start()
    {
		yield return new WaitForSeconds(1);

        Supersonic.Agent.start();
        // Set right after start and before the init calls, so from here on the guards elsewhere
        // let calls reach the agent.
        _isSuperSonicInitialised = true;

        // The advertising identifier is the user id for all three ad types below.
        string uniqueUserId = AnalyticsHelper.GetAdvertisingIdentifier();

        Debug.Log ("!!!!!!! Using Supersonic Key: " + SuperSonicAppKey);
        // Turns on client-side callbacks, so rewards are granted in the handlers below when the
        // SDK raises its events.
        SupersonicConfig.Instance.setClientSideCallbacks(true);
		Supersonic.Agent.initRewardedVideo(SuperSonicAppKey, uniqueUserId);
        Supersonic.Agent.initInterstitial(SuperSonicAppKey, uniqueUserId);
        Supersonic.Agent.initOfferwall(SuperSonicAppKey, uniqueUserId);

        SupersonicEvents.onRewardedVideoAdOpenedEvent += OnSupersonicRewardedVideoAdOpenedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent += OnSupersonicRewardedVideoAdClosedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent += OnSupersonicRewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent += OnSupersonicRewardedVideoInitFailEvent;
        
        //Subscribe for interstitial events
        SupersonicEvents.onInterstitialClickEvent += OnSupersonicInterstitialClickEvent;
        SupersonicEvents.onInterstitialCloseEvent += OnSupersonicInterstitialCloseEvent;
        SupersonicEvents.onInterstitialInitFailedEvent += OnSupersonicInterstitialInitFailedEvent;
        SupersonicEvents.onInterstitialInitSuccessEvent += OnSupersonicInterstitialInitSuccessEvent;
        SupersonicEvents.onInterstitialLoadFailedEvent += OnSupersonicInterstitialLoadFailedEvent;
        SupersonicEvents.onInterstitialOpenEvent += OnSupersonicInterstitialOpenEvent;
        SupersonicEvents.onInterstitialReadyEvent += OnSupersonicInterstitialReadyEvent;
        SupersonicEvents.onInterstitialShowFailedEvent += OnSupersonicInterstitialShowFailedEvent;
        SupersonicEvents.onInterstitialShowSuccessEvent += OnSupersonicInterstitialShowSuccessEvent;
        
        //Subscribe for offerwall events
        SupersonicEvents.onGetOfferwallCreditsFailEvent += OnSupersonicGetOfferwallCreditsFailEvent;
        SupersonicEvents.onOfferwallAdCreditedEvent += OnSupersonicOfferwallAdCreditedEvent;
        SupersonicEvents.onOfferwallClosedEvent += OnSupersonicOfferwallClosedEvent;
        SupersonicEvents.onOfferwallInitFailEvent += OnSupersonicOfferwallInitFailEvent;
        SupersonicEvents.onOfferwallInitSuccessEvent += OnSupersonicOfferwallInitSuccessEvent;
        SupersonicEvents.onOfferwallOpenedEvent += OnSupersonicOfferwallOpenedEvent;
        SupersonicEvents.onOfferwallShowFailEvent += OnSupersonicOfferwallFailEvent;
    }

    #region interstitial delegate handlers
    
    private void OnSupersonicInterstitialClickEvent ()
    {
        Log("OnSupersonicInterstitialClickEvent");
    }
    
    /// <summary>
    /// Queues the next interstitial as soon as one closes, so one is ready by the next eligible map
    /// view.
    /// </summary>
    private void OnSupersonicInterstitialCloseEvent ()
    {
        Log("OnSupersonicInterstitialCloseEvent");
        // Interstitials are loaded in this close handler and in the init success handler below; a
        // failed load is only logged and is not retried.
        Supersonic.Agent.loadInterstitial();
    }
    
    private void OnSupersonicInterstitialInitFailedEvent (SupersonicError error)
    {
        Log("OnSupersonicInterstitialInitFailedEvent " + error);
    }
    
    private void OnSupersonicInterstitialInitSuccessEvent ()
    {
        Log("OnSupersonicInterstitialInitSuccessEvent");
        //When InitSuccess event is dispatched the SDK has refreshed the interstitial with a new
        //ad and it is ready to be presented
        Supersonic.Agent.loadInterstitial();
    }
    
    private void OnSupersonicInterstitialLoadFailedEvent (SupersonicError error)
    {
        Log("OnSupersonicInterstitialLoadFailedEvent " + error);
    }
    
    private void OnSupersonicInterstitialOpenEvent ()
    {
        Log("OnSupersonicInterstitialOpenEvent");
    }
    
    private void OnSupersonicInterstitialReadyEvent ()
    {
        Log("OnSupersonicInterstitialReadyEvent");
    }
    
    private void OnSupersonicInterstitialShowFailedEvent (SupersonicError error)
    {
        Log("OnSupersonicInterstitialShowFailedEvent " + error);
    }
    
    private void OnSupersonicInterstitialShowSuccessEvent ()
    {
	    // Reports a conversion only when the interstitial actually showed, not when a show was
	    // merely requested.
	    MatchableWrapper.Instance.ConversionAction("video_interstitial");
        Log("OnSupersonicInterstitialShowSuccessEvent");
    }
    
    #endregion
    
    #region offerwall delegate handlers
    
    private void OnSupersonicGetOfferwallCreditsFailEvent (SupersonicError error)
    {
        Log("OnSupersonicGetOfferwallCreditsFailEvent " + error);
        // A failed credit query is reported to both analytics services with the SDK error code and
        // description.
        Adjust.trackEvent(Adjust.adEvent, "offer_wall_failed_offer", "true");
        Mixpanel.SendEvent("Watch Ad", "ad type", "offerwall", "ad result", "failed_offer", "error", error.getErrorCode() + ":" + error.getDescription());
    }
    
    /// <summary>
    /// Grants coins credited through the offerwall; the dictionary must hold a "credits" entry
    /// whose text parses as an int, or the lookup or int.Parse throws out of this handler.
    /// </summary>
    private void OnSupersonicOfferwallAdCreditedEvent (Dictionary<string,object> dict)
    {
        Log("OnSupersonicOfferwallAdCreditedEvent");
        int coins = int.Parse(dict["credits"].ToString());
        // A zero credit shows no dialog and sends no analytics, which matters because the
        // five-minute polling below can return no new credits.
        if(coins == 0) {
            return;
        }
        // Zeroes the coin source point before the increment; the coin effect in InfoBar presumably
        // starts from this point.
        InfoBar.sourceOfCoins = Vector3.zero;
        VirtualCurrency.IncrementBy(coins);
        // The dialog text reads VirtualCurrency.lastIncrement, so it has to be formatted before
        // that value is reset to 0 a few lines down.
        ModalDialogInfo dialog = new ModalDialogInfo(
            "purchasingCoinsSuccessful.title", 
            string.Format(Localization.Get("purchasingCoinsSuccessful.text"), VirtualCurrency.lastIncrement), 
            "button.ok", null, null, null);
        NotificationCenter.Post(NotificationType.UI_ShowModalDialog, dialog);
        VirtualCurrency.lastIncrement = 0;
        Adjust.trackEvent(Adjust.adEvent, "offer_wall_completed_offer", "true");
        Mixpanel.SendEvent("Watch Ad", "ad type", "offerwall", "ad result", "completed_offer");
	    MatchableWrapper.Instance.ConversionAction("offerwall_ad_credited");
    }
    
    /// <summary>
    /// Each close of the offerwall asks to start the credit polling, and the guard inside keeps a
    /// single loop running.
    /// </summary>
    private void OnSupersonicOfferwallClosedEvent ()
    {
        Log("OnSupersonicOfferwallClosedEvent");
        StartCoroutine(CheckForOfferwallCreditsEvery5Minutes());
    }
    
    /// <summary>
    /// Set by the first polling coroutine and never cleared, so later closes of the offerwall start
    /// no second loop.
    /// </summary>
    private bool _isAlreadyCheckingForOfferwallCreditsEvery5Minutes = false;
    private IEnumerator CheckForOfferwallCreditsEvery5Minutes()
    {
        if(_isAlreadyCheckingForOfferwallCreditsEvery5Minutes) {
            yield break;
        }
        _isAlreadyCheckingForOfferwallCreditsEvery5Minutes = true;
        // Polls for credits every 300 seconds until the object is destroyed, so offers finished
        // outside the app are still credited; results arrive through the credited or credits-fail
        // events.
        while(true) {
            yield return new WaitForSeconds(300);
            Supersonic.Agent.getOfferwallCredits();
        }
    }
    
    private void OnSupersonicOfferwallInitFailEvent (SupersonicError error)
    {
        Log("OnSupersonicOfferwallInitFailEvent " + error);
    }
    
    private void OnSupersonicOfferwallInitSuccessEvent ()
    {
        // Asks for credits at init and when the wall opens, so credits owed from earlier sessions
        // are granted without waiting for the first poll.
        Supersonic.Agent.getOfferwallCredits();
        Log("OnSupersonicOfferwallInitSuccessEvent");
    }
    
    private void OnSupersonicOfferwallOpenedEvent ()
    {
        Supersonic.Agent.getOfferwallCredits();
        Adjust.trackEvent(Adjust.adEvent, "offer_wall_opened", "true");
        Mixpanel.SendEvent("Watch Ad", "ad type", "offerwall", "ad result", "opened");
        Log("OnSupersonicOfferwallOpenedEvent");
    }
    
    private void OnSupersonicOfferwallFailEvent (SupersonicError error)
    {
        Log("OnSupersonicOfferwallFailEvent " + error);
    }

    /// <summary>
    /// Removes every subscription made in Init and Start, unless the app is quitting.
    /// </summary>
    void OnDestroy ()
    {
        // ignore when quitting
        if (App.isQuitting)
            return;

        //Unsubscribe for video events
        SupersonicEvents.onRewardedVideoAdOpenedEvent -= OnSupersonicRewardedVideoAdOpenedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent -= OnSupersonicRewardedVideoAdClosedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent -= OnSupersonicRewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent -= OnSupersonicRewardedVideoInitFailEvent;
        
        //Unsubscribe for interstitial events
        SupersonicEvents.onInterstitialClickEvent -= OnSupersonicInterstitialClickEvent;
        SupersonicEvents.onInterstitialCloseEvent -= OnSupersonicInterstitialCloseEvent;
        SupersonicEvents.onInterstitialInitFailedEvent -= OnSupersonicInterstitialInitFailedEvent;
        SupersonicEvents.onInterstitialInitSuccessEvent -= OnSupersonicInterstitialInitSuccessEvent;
        SupersonicEvents.onInterstitialLoadFailedEvent -= OnSupersonicInterstitialLoadFailedEvent;
        SupersonicEvents.onInterstitialOpenEvent -= OnSupersonicInterstitialOpenEvent;
        SupersonicEvents.onInterstitialReadyEvent -= OnSupersonicInterstitialReadyEvent;
        SupersonicEvents.onInterstitialShowFailedEvent -= OnSupersonicInterstitialShowFailedEvent;
        SupersonicEvents.onInterstitialShowSuccessEvent -= OnSupersonicInterstitialShowSuccessEvent;
        
        //Unsubscribe for offerwall events
        SupersonicEvents.onGetOfferwallCreditsFailEvent -= OnSupersonicGetOfferwallCreditsFailEvent;
        SupersonicEvents.onOfferwallAdCreditedEvent -= OnSupersonicOfferwallAdCreditedEvent;
        SupersonicEvents.onOfferwallClosedEvent -= OnSupersonicOfferwallClosedEvent;
        SupersonicEvents.onOfferwallInitFailEvent -= OnSupersonicOfferwallInitFailEvent;
        SupersonicEvents.onOfferwallInitSuccessEvent -= OnSupersonicOfferwallInitSuccessEvent;
        SupersonicEvents.onOfferwallOpenedEvent -= OnSupersonicOfferwallOpenedEvent;
        SupersonicEvents.onOfferwallShowFailEvent -= OnSupersonicOfferwallFailEvent;

        NotificationCenter.RemoveListener(OnGameWon, NotificationType.GameWon);
        NotificationCenter.RemoveListener(OnViewingMap, NotificationType.ViewingMap);
        DebugViewManager.OnDebugView -= OnDebugView;
    }
    #endregion   
    
    /// <summary>
    /// Forwards pause and resume to the agent only after it has started, because before Start
    /// finishes the agent has not been started.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (_isSuperSonicInitialised)
        {
            if (isPaused)
                Supersonic.Agent.onPause();
            else
                Supersonic.Agent.onResume();
        }
    }
    
    void OnDebugView ()
    {
    }
    
    #region rewarded video delegate handlers
    
    /// <summary>
    /// The open, close and reward events each send their own Mixpanel event, so one full view logs
    /// opened, completed and closed.
    /// </summary>
    private void OnSupersonicRewardedVideoAdOpenedEvent ()
    {
        Mixpanel.SendEvent("Watch Ad", "ad type", "optin", "ad result", "opened");
        Adjust.trackEvent(Adjust.adEvent, "ad_view", "true");
    }
    
    private void OnSupersonicRewardedVideoAdClosedEvent ()
    {
        Mixpanel.SendEvent("Watch Ad", "ad type", "optin", "ad result", "closed");
    }
    
    /// <summary>
    /// Picks the reward by placement name: for example a video shown with "Boost" returns placement
    /// "Boost" and grants one beginWithGem item.
    /// </summary>
    private void OnSupersonicRewardedVideoAdRewardedEvent (SupersonicPlacement placement)
    {
        string reward = placement.getPlacementName();
        Mixpanel.SendEvent("Watch Ad", "ad type", "optin", "ad location", reward, "ad result", "completed");
        
        if(reward == LIFE_REWARD_LOCATION) {
	        MatchableWrapper.Instance.ConversionAction("video_reward_lives");
	        RewardLifeForOptInVideo();
	    } else if (reward == BOOST_REWARD_LOCATION){
	        MatchableWrapper.Instance.ConversionAction("video_reward_start_with_gem");
	        RewardBoostForOptInVideo();
	    } else if (reward == INGAME_POWERUP_REWARD_LOCATION){
	        // The power-up comes from _powerUpToReward, stored by WatchAdForInGamePowerup before
	        // the video was shown.
	        MatchableWrapper.Instance.ConversionAction("video_reward_" + _powerUpToReward.ToString());
	        RewardInGamePowerUpForOptInVideo();
	    } else {
	        Debug.LogError("Unknown Ad Location " + reward);
	        // An unknown placement logs an error and pauses the editor player, and grants nothing.
	        Debug.Break();
	    }
        // Sent on every branch, the unknown placement included.
        Adjust.trackEvent(Adjust.adEvent, "ad_completed", "true");
    }
    
    private void OnSupersonicRewardedVideoInitFailEvent (SupersonicError error)
    {
        Mixpanel.SendEvent("Watch Ad", "ad type", "optin", "ad result", "failed: " + error.ToString() );
        Adjust.trackEvent(Adjust.adEvent, "rewarded_video_init_failure", "true");
    }
    
    #endregion
    
    /// <summary>
    /// Only records the win; the interstitial decision waits until the player reaches the map.
    /// </summary>
    void OnGameWon (Notification note)
    {
        hasWonLevel = true;
    }
        
    void OnViewingMap (Notification note)
    {
        // All five must hold, for example with PlayAdEveryXWins 3 and TotalWins 9, 9 % 3 == 0
        // passes; AreInterstitialAdsEnabled comes before the modulo and requires PlayAdEveryXWins
        // > 0, so && stops before a divide by zero.
        if(hasWonLevel 
                && AreInterstitialAdsEnabled 
                && StatsManager.NumOfLevelsCompleted > 3 
                && !Mixpanel.IsFirstSession
                && StatsManager.TotalWins % LeanplumWrapper.Instance.PlayAdEveryXWins == 0) {           
            ShowInterstitial();
        }
        // Cleared on every map view, shown or not, so one win can trigger at most one check.
        hasWonLevel = false;
    }
    
    private static void ShowInterstitial ()
    {
        // When no ad is ready nothing is queued for later; the miss is only logged as unavailable.
        if(_isSuperSonicInitialised && Supersonic.Agent.isInterstitialReady()) {
            Supersonic.Agent.showInterstitial();
        } else {
            Mixpanel.SendEvent("Watch Ad", "ad type", "interstitial", "ad result", "unavailable");
        }
    }
    
    public void OnShowOfferWallButtonMsg ()
    {
        // Without a connection the helper presumably shows an error, and nothing is logged to
        // analytics.
        if(!ConnectivityPollManager.HasInternetWithErrorDisplay())
            return;

        if(_isSuperSonicInitialised && Supersonic.Agent.isOfferwallAvailable()) {
            Supersonic.Agent.showOfferwall();
        } else {
            Mixpanel.SendEvent("Watch Ad", "ad type", "offerwall", "ad result", "unavailable");
        }
    }
    
    /// <summary>
    /// Persists the opt-out at once; AreInterstitialAdsEnabled reads this key on every call.
    /// </summary>
    public static void DisableInterstitialAds()
    {
        AVPrefs.SetInt(INTERSTITIAL_ADS_DISABLED_KEY, 1);
        AVPrefs.Save();
    }
    
    public static bool AreInterstitialAdsEnabled
    {
        get {
            // True only while the opt-out key is 0 or missing and the remote interval is positive;
            // an interval of 0 or less disables interstitials without touching the key.
            return AVPrefs.GetInt(INTERSTITIAL_ADS_DISABLED_KEY, 0) == 0 && LeanplumWrapper.Instance.PlayAdEveryXWins > 0;            
        }
    }
    
    /// <summary>
    /// The rewarded handler grants the life once the video reports a reward under the "Life"
    /// placement, not when it is shown here.
    /// </summary>
    public void OnWatchAdForLifeMsg ()
    {
        if(!ConnectivityPollManager.HasInternetWithErrorDisplay())
            return;

        if(_isSuperSonicInitialised && Supersonic.Agent.isRewardedVideoAvailable()) {
            Supersonic.Agent.showRewardedVideo(LIFE_REWARD_LOCATION);
        } else {
            Mixpanel.SendEvent("Watch Ad", "ad type", "optin", "ad location", "life", "ad result", "unavailable");
        }
    }
    
    private static void RewardLifeForOptInVideo ()
    {
        // Grants the life first, then updates the daily counter.
        GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(TypocalyptoInventoryItem.lives, 1);
        
        DateTime now = DateTime.Now;
        // The day key defaults to today, so on a first ever view the else branch runs and the
        // counter goes from 0 to 1; on a new day the counter restarts at 1 without reading the old
        // value.
        if(now.DayOfYear != AVPrefs.GetInt(OPTIN_ADS_FOR_LIFE_LAST_VIEW_DAY_KEY, now.DayOfYear)) {
            AVPrefs.SetInt(OPTIN_ADS_FOR_LIFE_VIEWED_TODAY_KEY, 1);
        } else {
            AVPrefs.SetInt(OPTIN_ADS_FOR_LIFE_VIEWED_TODAY_KEY, OptInAdsForLifeViewedToday + 1);
        }
        // Stamps today so the next read and the getter below treat this count as current.
        AVPrefs.SetInt(OPTIN_ADS_FOR_LIFE_LAST_VIEW_DAY_KEY, now.DayOfYear);
        AVPrefs.Save();	    
    }
        
    public static bool CanViewOptInAdForLife {
        get {
            // The cap comes from LeanplumWrapper; for example with a cap of 3 and 3 views today
            // this returns false even with a video ready.
            if(OptInAdsForLifeViewedToday < LeanplumWrapper.Instance.MaxOptInAdViewsForLifePerDay) {
                return _isSuperSonicInitialised && Supersonic.Agent.isRewardedVideoAvailable();
            } else {
                return false;
            }
        }
    }
    
    /// <summary>
    /// Reading resets the count: when the stored day differs from today it deletes the counter and
    /// stamps today, so the first read on a new day returns 0.
    /// </summary>
    public static int OptInAdsForLifeViewedToday {
        get {
            var now = DateTime.Now;
            
            if(AVPrefs.GetInt(OPTIN_ADS_FOR_LIFE_LAST_VIEW_DAY_KEY, now.DayOfYear) != now.DayOfYear) {
                AVPrefs.DeleteKey(OPTIN_ADS_FOR_LIFE_VIEWED_TODAY_KEY);
                AVPrefs.SetInt(OPTIN_ADS_FOR_LIFE_LAST_VIEW_DAY_KEY, now.DayOfYear);
                AVPrefs.Save();
            }
            return AVPrefs.GetInt(OPTIN_ADS_FOR_LIFE_VIEWED_TODAY_KEY, 0);
        }
    }
    
    public void OnWatchAdForBoostMsg ()
    {
        if(!ConnectivityPollManager.HasInternetWithErrorDisplay())
            return;

        // Unlike the life button, a missing video here sends no analytics event and does nothing.
        if(_isSuperSonicInitialised && Supersonic.Agent.isRewardedVideoAvailable()) {
            Supersonic.Agent.showRewardedVideo(BOOST_REWARD_LOCATION);
        }
    }
    
    private static void RewardBoostForOptInVideo ()
    {
        // Set only for the duration of AddToItem, so code reading this flag during that call can
        // tell the item came from a video.
        isGivingBoostRewardForVideo = true;
        GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(TypocalyptoInventoryItem.beginWithGem, 1);
        isGivingBoostRewardForVideo = false;
        
        // Order matters: the 10-minute getter runs first and may clear expired hour and day
        // counters and restamp the shared time, so the hour and day getters that follow see the
        // new stamp and return the surviving counts.
        AVPrefs.SetInt(OPTIN_ADS_FOR_BOOST_VIEWED_LAST_10MIN_KEY, OptInAdsForBoostViewedLast10Min + 1);
        AVPrefs.SetInt(OPTIN_ADS_FOR_BOOST_VIEWED_LAST_HOUR_KEY, OptInAdsForBoostViewedLastHour + 1);
        AVPrefs.SetInt(OPTIN_ADS_FOR_BOOST_VIEWED_TODAY_KEY, OptInAdsForBoostViewedToday + 1);
        // The explicit stamp after the three writes makes this view the new start of every window.
        AVPrefs.SetString(OPTIN_ADS_FOR_BOOST_LAST_VIEW_TIME_KEY, GetCurrentTimeStamp());
        AVPrefs.Save();
    }
    
    public static bool isGivingBoostRewardForVideo = false;
    
    public static bool CanViewOptInAdForBoost {
        get {
            // Boosts need more completed levels than the power-up's unlock level, plus room under
            // all three remote caps; each counter read here may reset expired counters.
            if(StatsManager.NumOfLevelsCompleted > Instance.beginWithGemPowerUp.unlockAtLevelNumber
            && OptInAdsForBoostViewedLast10Min < LeanplumWrapper.Instance.MaxOptInAdViewsForBoostPer10Min
            && OptInAdsForBoostViewedLastHour < LeanplumWrapper.Instance.MaxOptInAdViewsForBoostPerHour
            && OptInAdsForBoostViewedToday < LeanplumWrapper.Instance.MaxOptInAdViewsForBoostPerDay) {
                return _isSuperSonicInitialised && Supersonic.Agent.isRewardedVideoAvailable();
            } else {
                return false;
            }
        }
    }
    
    public static int OptInAdsForBoostViewedLast10Min {
        get {
            string now = GetCurrentTimeStamp();
            // A missing or unparsable stamp becomes the current time, so a first read finds the
            // same slot and resets nothing.
            DateTime prefLastViewTime = ParseTimeStamp(AVPrefs.GetString(OPTIN_ADS_FOR_BOOST_LAST_VIEW_TIME_KEY, now));
            // Maps a time to its 10-minute slot of the day, for example 14:37 gives (37 + 14 * 60)
            // / 10 = 87 and 14:40 gives 88, so the slot turns over on clock boundaries, not 10
            // minutes after a view.
            int prefMinOfDay = (prefLastViewTime.Minute + prefLastViewTime.Hour * 60) / 10;                      
            DateTime nowDate = DateTime.Now;
            int minOfDay = (nowDate.Minute + nowDate.Hour * 60) / 10;
            // Reading the count has side effects. On a new slot it deletes the counter, clears the
            // hour and day counters whose windows have passed, and stamps the current time into
            // the key shared with the hour and day counters.
            if (prefMinOfDay != minOfDay) {
                // Hour and day are compared on the stored stamp here because once it is
                // overwritten below, the hour and day getters can no longer see that their window
                // passed.
                if (prefLastViewTime.Hour != nowDate.Hour)
                    AVPrefs.DeleteKey(OPTIN_ADS_FOR_BOOST_VIEWED_LAST_HOUR_KEY);
                if (prefLastViewTime.DayOfYear != nowDate.DayOfYear)
                    AVPrefs.DeleteKey(OPTIN_ADS_FOR_BOOST_VIEWED_TODAY_KEY);
                AVPrefs.DeleteKey(OPTIN_ADS_FOR_BOOST_VIEWED_LAST_10MIN_KEY);
                AVPrefs.SetString(OPTIN_ADS_FOR_BOOST_LAST_VIEW_TIME_KEY, now);
                AVPrefs.Save();      
            }
            return AVPrefs.GetInt(OPTIN_ADS_FOR_BOOST_VIEWED_LAST_10MIN_KEY, 0);
        }
    }
    
    public static int OptInAdsForBoostViewedLastHour {
        get {
            string now = GetCurrentTimeStamp();
            DateTime prefLastViewTime = ParseTimeStamp(AVPrefs.GetString(OPTIN_ADS_FOR_BOOST_LAST_VIEW_TIME_KEY, now));
            int prefHourOfDay = prefLastViewTime.Hour;                      
            int hourOfDay = DateTime.Now.Hour;
            // Only the hour counter is cleared, but the shared stamp is also rewritten, which
            // moves the reference time for the 10-minute and day checks too.
            if (prefHourOfDay != hourOfDay) {
                AVPrefs.DeleteKey(OPTIN_ADS_FOR_BOOST_VIEWED_LAST_HOUR_KEY);
                AVPrefs.SetString(OPTIN_ADS_FOR_BOOST_LAST_VIEW_TIME_KEY, now);
                AVPrefs.Save();      
            }
            return AVPrefs.GetInt(OPTIN_ADS_FOR_BOOST_VIEWED_LAST_HOUR_KEY, 0);
        }
    }
    
    public static int OptInAdsForBoostViewedToday {
        get {
            string now = GetCurrentTimeStamp();
            DateTime prefLastViewTime = ParseTimeStamp(AVPrefs.GetString(OPTIN_ADS_FOR_BOOST_LAST_VIEW_TIME_KEY, now));
            int prefDayOfYear = prefLastViewTime.DayOfYear;                      
            int dayOfYear = DateTime.Now.DayOfYear;
            // A different day-of-year clears the daily count and restamps the shared time, so the
            // first read on a new day returns 0.
            if (prefDayOfYear != dayOfYear) {
                AVPrefs.DeleteKey(OPTIN_ADS_FOR_BOOST_VIEWED_TODAY_KEY);
                AVPrefs.SetString(OPTIN_ADS_FOR_BOOST_LAST_VIEW_TIME_KEY, now);
                AVPrefs.Save();      
            }
            return AVPrefs.GetInt(OPTIN_ADS_FOR_BOOST_VIEWED_TODAY_KEY, 0);
        }
    }
    
    /// <summary>
    /// Holds the power-up chosen by the last WatchAdForInGamePowerup call until the reward event
    /// arrives; a later call before the reward replaces it.
    /// </summary>
    private static TypocalyptoInventoryItem _powerUpToReward;
    public void WatchAdForInGamePowerup (TypocalyptoInventoryItem powerUp)
    {
        // Stored before the availability check, so the value is replaced even when no video is
        // shown.
        _powerUpToReward = powerUp;
        // Unlike the life and offerwall buttons, this path has no connectivity check before
        // showing.
        if(_isSuperSonicInitialised && Supersonic.Agent.isRewardedVideoAvailable()) {
            Supersonic.Agent.showRewardedVideo(INGAME_POWERUP_REWARD_LOCATION);
        }
    }
    
    private static void RewardInGamePowerUpForOptInVideo ()
    {
        GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(_powerUpToReward, 1);
        
        // Same update order as the boost reward: the 20-minute getter runs first so it can clear
        // expired hour and day counters before they are incremented.
        AVPrefs.SetInt(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_20MIN_KEY, OptInAdsForInGamePowerUpViewedLast20Min + 1);
        AVPrefs.SetInt(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_HOUR_KEY, OptInAdsForInGamePowerUpViewedLastHour + 1);
        AVPrefs.SetInt(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_TODAY_KEY, OptInAdsForInGamePowerUpViewedToday + 1);
        AVPrefs.SetString(OPTIN_ADS_FOR_INGAME_POWERUP_LAST_VIEW_TIME_KEY, GetCurrentTimeStamp());
        AVPrefs.Save();
        
        // Posted after the counters are saved, so listeners reading the CanView or counter members
        // see the new counts.
        NotificationCenter.Post(NotificationType.RewardedPowerUpForOptInVideo);
    }
    
    public static bool CanViewOptInAdForInGamePowerUp {
        get {
            // Unlike the boost check there is no level gate, only the three remote caps and video
            // availability.
            if(OptInAdsForInGamePowerUpViewedLast20Min < LeanplumWrapper.Instance.MaxOptInAdViewsForInGamePowerUpPer20Min
            && OptInAdsForInGamePowerUpViewedLastHour < LeanplumWrapper.Instance.MaxOptInAdViewsForInGamePowerUpPerHour
            && OptInAdsForInGamePowerUpViewedToday < LeanplumWrapper.Instance.MaxOptInAdViewsForInGamePowerUpPerDay) {
                return _isSuperSonicInitialised && Supersonic.Agent.isRewardedVideoAvailable();
            } else {
                return false;
            }
        }
    }
    
    public static int OptInAdsForInGamePowerUpViewedLast20Min {
        get {
            string now = GetCurrentTimeStamp();
            DateTime prefLastViewTime = ParseTimeStamp(AVPrefs.GetString(OPTIN_ADS_FOR_INGAME_POWERUP_LAST_VIEW_TIME_KEY, now));
            // 20-minute slots of the day, for example 14:37 gives (37 + 840) / 20 = 43 and 14:40
            // gives 44.
            int prefMinOfDay = (prefLastViewTime.Minute + prefLastViewTime.Hour * 60) / 20;                      
            DateTime nowDate = DateTime.Now;
            int minOfDay = (nowDate.Minute + nowDate.Hour * 60) / 20;
            if (prefMinOfDay != minOfDay) {
                // Clears the hour and day counters here because the stamp rewrite below would hide
                // their window change from their own getters.
                if (prefLastViewTime.Hour != nowDate.Hour)
                    AVPrefs.DeleteKey(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_HOUR_KEY);
                if (prefLastViewTime.DayOfYear != nowDate.DayOfYear)
                    AVPrefs.DeleteKey(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_TODAY_KEY);
                AVPrefs.DeleteKey(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_20MIN_KEY);
                AVPrefs.SetString(OPTIN_ADS_FOR_INGAME_POWERUP_LAST_VIEW_TIME_KEY, now);
                AVPrefs.Save();      
            }
            return AVPrefs.GetInt(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_20MIN_KEY, 0);
        }
    }
    
    public static int OptInAdsForInGamePowerUpViewedLastHour {
        get {
            string now = GetCurrentTimeStamp();
            DateTime prefLastViewTime = ParseTimeStamp(AVPrefs.GetString(OPTIN_ADS_FOR_INGAME_POWERUP_LAST_VIEW_TIME_KEY, now));
            int prefHourOfDay = prefLastViewTime.Hour;                      
            int hourOfDay = DateTime.Now.Hour;
            // Rewriting the shared stamp here also moves the reference time for the 20-minute and
            // day checks.
            if (prefHourOfDay != hourOfDay) {
                AVPrefs.DeleteKey(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_HOUR_KEY);
                AVPrefs.SetString(OPTIN_ADS_FOR_INGAME_POWERUP_LAST_VIEW_TIME_KEY, now);
                AVPrefs.Save();      
            }
            return AVPrefs.GetInt(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_LAST_HOUR_KEY, 0);
        }
    }
    
    public static int OptInAdsForInGamePowerUpViewedToday {
        get {
            string now = GetCurrentTimeStamp();
            DateTime prefLastViewTime = ParseTimeStamp(AVPrefs.GetString(OPTIN_ADS_FOR_INGAME_POWERUP_LAST_VIEW_TIME_KEY, now));
            int prefDayOfYear = prefLastViewTime.DayOfYear;                      
            int dayOfYear = DateTime.Now.DayOfYear;
            // A day change clears only the daily counter, then restamps the shared time.
            if (prefDayOfYear != dayOfYear) {
                AVPrefs.DeleteKey(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_TODAY_KEY);
                AVPrefs.SetString(OPTIN_ADS_FOR_INGAME_POWERUP_LAST_VIEW_TIME_KEY, now);
                AVPrefs.Save();      
            }
            return AVPrefs.GetInt(OPTIN_ADS_FOR_INGAME_POWERUP_VIEWED_TODAY_KEY, 0);
        }
    }
    
    /// <summary>
    /// Writes local time in the yyyy-MM-ddTHH:mm:ss shape that ParseTimeStamp reads back, with
    /// month, day, hour, minute and second padded to two digits.
    /// </summary>
    private static string GetCurrentTimeStamp() {
        var now = System.DateTime.Now;
        return string.Format("{0}-{1}-{2}T{3}:{4}:{5}", now.Year, now.Month.ToString("00"), now.Day.ToString("00"), now.Hour.ToString("00"), now.Minute.ToString("00"), now.Second.ToString("00"));        
    }
    
    /// <summary>
    /// Parses with the invariant culture so the device locale cannot change how stored stamps are
    /// read.
    /// </summary>
    public static DateTime ParseTimeStamp(string dateString) {
        DateTime result;
        if (DateTime.TryParseExact(dateString, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) {
            return result;
        } else {
            // Any string that does not match falls back to the current time, so a bad stamp reads
            // as a view just now and no window resets.
            return DateTime.Now;
        }
    }
    #region PRIVATE METHODS

    /// <summary>
    /// Every handler above routes its log text through here.
    /// </summary>
    private void Log(string msg)
    {    
    }            
    #endregion
}
