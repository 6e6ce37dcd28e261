/*
 * Exposes remotely tunable game settings through one persistent scene component backed by the
 * Leanplum SDK. On Awake the surviving instance registers its settings with Var.Define under a
 * name and a local default, starts the SDK, and listens for purchase notifications so it can
 * report them. When Leanplum first reports variables, OnVariablesChanged copies items, multiplier
 * probabilities, chests, continue-offer values and coin packs into GameplaySettings and parses the
 * offer and event holders. It then unsubscribes and drops the raw vars, so that import runs once
 * per run. The public properties read current Var values or return the parsed holders.
 */
using System;
using UnityEngine;
using System.Collections;
using LeanplumSDK;
using System.Collections.Generic;

/// <summary>
/// A wrapper class for the Leanplum SDK.
/// </summary>
public class LeanplumWrapper : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector. Init logs an error when this or either key is empty, but still passes
    /// AppID and ProductionKey to the SDK; DevelopmentKey is only checked, never passed, in this
    /// code.
    /// </summary>
    public string AppID;
    public string ProductionKey;
    public string DevelopmentKey;

    /// <summary>
    /// These constants are the local fallbacks handed to Var.Define in Init; the getters return
    /// them until Leanplum supplies a remote value under the matching variable name.
    /// </summary>
    const string DEFAULT_LEVELS_UPDATE_SUFFIX = "";

    const bool DEFAULT_SHOW_MORE_OBVIOUS_HINTS_IN_LEVEL1 = false;

    const int DEFAULT_SOCIAL_LOGIN_COIN_INCENTIVE = 10;

    const float DEFAULT_COIN_PACKS_PRICE_RATIO = 1.0f;
    const int DEFAULT_INITIAL_COINS = 20;
    const int DEFAULT_POWERUP_STACK_SIZE = 3;
    const bool DEFAULT_FREE_LONGEST_WORD_ON_DOUBLE_FAIL = true;
    const int DEFAULT_LEVEL_WHEN_WE_GIVE_FREE_LONGEST_WORD_ON_DOUBLE_FAIL = 5; 

    const int DEFAULT_PLAY_AD_EVERY_X_WINS = 2;

    const int DEFAULT_MAX_OPTIN_AD_VIEWS_FOR_LIFE_PER_DAY = 3;
    const int DEFAULT_MAX_OPTIN_AD_VIEWS_FOR_BOOST_PER_10_MIN = 1;
    const int DEFAULT_MAX_OPTIN_AD_VIEWS_PER_BOOST_PER_HOUR = 3;
    const int DEFAULT_MAX_OPTIN_AD_VIEWS_PER_BOOST_PER_DAY = 6;

    const int DEFAULT_LIVES_STACK_SIZE = 5;

    const bool DEFAULT_SHOW_COMING_SOON_MAP_NODE = true;

    const int DEFAULT_MAX_INVITE_REQUESTS = 3;
    const int DEFAULT_MAX_LIFE_REQUESTS = 3;
    const int DEFAULT_MAX_TICKET_REQUESTS = 3;
    const bool DEFAULT_SHOW_DAILY_INVITE_FRIENDS_DIALOG = true;
    const bool DEFAULT_GIVE_REWARD_FOR_WINNING_MULTIPLAYER_LEVEL = true; 
    const int DEFAULT_MAX_CHESTS_FOR_MULTIPLAYER_TO_WIN_PER_DAY = 3;
    const float DEFAULT_MULTIPLAYER_OBJECTIVES_FACTOR = 0.5f;
    const bool DEFAULT_CAN_FASTFORWARD_TUTORIAL_TEXT = true;
    const bool DEFAULT_SHOW_HINT_FOR_LEVEL66 = true;
    const bool DEFAULT_SHOW_HINT_FOR_LEVEL82 = true;
    const int DEFAULT_LIKE_FACEBOOK_PAGE_COIN_INCENTIVE = 10;
    const int DEFAULT_FOLLOW_TWITTER_PAGE_COIN_INCENTIVE = 10;

    /// <summary>
    /// A comma-separated list of power-up names. HasOptInVideoEnabledForPowerup splits it on ','
    /// and compares each piece to the enum's ToString, so names must match exactly, with no spaces
    /// around the commas.
    /// </summary>
    const string DEFAULT_INGAME_POWERUPS_WITH_REWARDED_VIDEO = "joker,removeAllBlockersPowerUp";
    const int DEFAULT_MAX_OPTIN_AD_VIEWS_FOR_INGAME_POWERUP_PER_20MIN = 1;
    const int DEFAULT_MAX_OPTIN_AD_VIEWS_PER_INGAME_POWERUP_PER_HOUR = 3;
    const int DEFAULT_MAX_OPTIN_AD_VIEWS_PER_INGAME_POWERUP_PER_DAY = 6;

    const bool DEFAULT_IS_MIXPANEL_ENABLED = true;

    const int DEFAULT_TRIGGER_THRESHOLD_FOR_THIRD_SUN_ATTEMPT_EVENT = 3;
    const int DEFAULT_TRIGGER_THRESHOLD_FOR_TOTAL_FAILURE_EVENT = 2;
    const int DEFAULT_REWARD_PER_JOINED_FRIEND = 5;
    const int DEFAULT_REWARD_BONUS_FOR_X_FRIENDS_JOINED = 20;
    const int DEFAULT_NUM_FRIENDS_TO_TRIGGER_JOINED_REWARD_BONUS = 5;
    const int DEFAULT_TRIGGER_THRESHOLD_FOR_REWARD_FOR_ACCEPTED_WORDS = 10;
    const int DEFAULT_REWARD_FOR_HELPING_IMPROVING_DICTIONARY = 5;

    const bool DEFAULT_IS_PLAYER_REPORTING_INVALID_WORDS_ENABLED = true;
    const int DEFAULT_NUM_TIME_LEVEL_IS_LOST_TO_SHOW_SHARE_BUTTON_ON_FIRST_WIN = 2;

    const bool DEFAULT_IS_MATCHABLE_ADVISOR_ENABLED = true;

    /// <summary>
    /// Lazily resolves the singleton. The first access searches loaded objects with
    /// FindObjectOfType and caches the result. If none exists, it logs an error and returns null,
    /// and each later access repeats the search until one is found.
    /// </summary>
    public static LeanplumWrapper Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(LeanplumWrapper)) as LeanplumWrapper;
                if (_instance == null)
                {
                    Debug.LogError("No gameObject with LeanplumWrapper component exists. Make sure to create a gameObject with LeanplumWrapper component");
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Keeps a single wrapper per run. A second copy, for example one placed in a scene that is
    /// loaded again, destroys its whole GameObject and skips Init. The first copy survives scene
    /// loads and performs the SDK setup exactly once.
    /// </summary>
    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Debug.LogWarning("LeanplumWrapper instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
            Destroy(gameObject);
        }
        else
        {
            // Assigned before Init so that Instance, which OnVariablesChanged reads for
            // LevelsUpdateSuffix, returns this object instead of searching the scene.
            _instance = this;
            DontDestroyOnLoad(gameObject);
            Init();
        }
    }

    /// <summary>
    /// Backing field for Instance; set either by Awake or by the first lazy lookup.
    /// </summary>
    private static LeanplumWrapper _instance;


    // Variables
   
    public int SocialLoginCoinIncentive
    {
        get
        {
            return _socialLoginCoinIncentive.Value;
        }
    }

    /// <summary>
    /// Combines the remote flag with the current level. It is true only while LevelLauncher exists
    /// and its CurrentLevelIndex is 0, so on any other level, or before a LevelLauncher exists, it
    /// is false whatever the remote value.
    /// </summary>
    public bool ShowMoreObviousHintsInLevel1
    {
        get
        {
            return LevelLauncher.Instance != null && LevelLauncher.Instance.CurrentLevelIndex == 0 && _showMoreObviousHintsInLevel1.Value;
        }
    }

    public float CoinPacksPriceRatio
    {
        get
        {
            return _coinPacksPriceRatio.Value;
        }
    }

    public int InitialCoins
    {
        get
        {
            return _initialCoins.Value;
        }
    }

    public int PowerUpStackSize
    {
        get
        {
            return _powerUpStackSize.Value;
        }
    }

    public bool GiveFreeLongestWordPowerupOnDoubleFail
    {
        get
        {
            return _giveFreeLongestWordPowerupOnDoubleFail.Value;
        }
    }

    public int LevelNumberAfterWhichWeGiveFreeLongestWordPowerup
    {
        get
        {
            return _levelNumberAfterWhichWeGiveFreeLongestWordPowerup.Value;
        }
    }

    /// <summary>
    /// Returns the holder created in Init. Its contents stay at the holder's own defaults until
    /// OnVariablesChanged calls ParseFromLeanplum on it.
    /// </summary>
    public SaleOfferData SaleOffer
    {
        get
        {
            return _saleOfferData;
        }
    }

    public WeeklyChallengeData WeeklyChallenge
    {
        get
        {
            return _weeklyChallengeData;
        }
    }

    public MultiplayerSpecialOfferData MultiplayerSpecialOffer
    {
        get
        {
            return _multiplayerSpecialOfferData;
        }

    }

    public int PlayAdEveryXWins
    {
        get
        {
            return _playAdEveryXWins.Value;
        }
    }

    public int MaxOptInAdViewsForLifePerDay
    {
        get
        {
            return _maxOptInAdViewsForLifePerDay.Value;
        }
    }

    public int MaxOptInAdViewsForBoostPer10Min
    {
        get
        {
            return _maxOptInAdViewsForBoostPer10Min.Value;
        }
    }

    public int MaxOptInAdViewsForBoostPerHour
    {
        get
        {
            return _maxOptInAdViewsForBoostPerHour.Value;
        }
    }

    public int MaxOptInAdViewsForBoostPerDay
    {
        get
        {
            return _maxOptInAdViewsForBoostPerDay.Value;
        }
    }

    public int LivesStackSize
    {
        get
        {
            return _livesStackSize.Value;
        }
    }

    public bool ShowComingSoonMapNode
    {
        get
        {
            return _showComingSoonMapNode.Value;
        }
    }

    public string LevelsUpdateSuffix
    {
        get
        {
            return _levelsUpdateSuffix.Value;
        }
    }

    public int MaxInviteRequests
    {
        get
        {
            return _maxInviteRequests.Value;
        }
    }

    public int MaxLifeRequests
    {
        get 
        {
            return _maxLifeRequests.Value;
        }
    }

    public int MaxTicketRequests
    {
        get
        {
            return _maxTicketRequests.Value;
        }
    }

    public bool ShowDailyInviteFriendsDialog
    {
        get
        {
            return _showDailyInviteFriendsDialog.Value;
        }
    }

    public bool GiveRewardForWinningMultiplayerLevel
    {
        get
        {
            return _giveRewardForWinningMultiplayerLevel.Value;
        }
    }

    public int MaxNumOfChestsForMultiplayerToWinPerDay
    {
        get
        {
            return _maxNumOfChestsForMultiplayerToWinPerDay.Value;
        }
    }

    public float MultiplayerObjectivesFactor
    {
        get
        {
            return _multiplayerObjectivesFactor.Value;
        }
    }

    public bool CanFastForwardTutorialText
    {
        get
        {
            return _canFastForwardTutorialText;
        }
    }

    public bool ShowHintForLevel66
    {
        get
        {
            return _showHintForLevel66.Value;
        }
    }

    public bool ShowHintForLevel82
    {
        get
        {
            return _showHintForLevel82.Value;
        }
    }

    public int LikeFacebookPageCoinIncentive
    {
        get
        {
            return _likeFacebookPageCoinIncentive.Value;
        }
    }

    public int FollowTwitterPageCoinIncentive
    {
        get
        {
            return _followTwitterPageCoinIncentive.Value;
        }
    }

    public string InGamePowerUpsWithRewardedVideo
    {
        get
        {
            return _inGamePowerUpsWithRewardedVideo.Value;
        }
    }

    public int MaxOptInAdViewsForInGamePowerUpPer20Min
    {
        get
        {
            return _maxOptInAdViewsForInGamePowerUpPer20Min.Value;
        }
    }

    public int MaxOptInAdViewsForInGamePowerUpPerHour
    {
        get
        {
            return _maxOptInAdViewsForInGamePowerUpPerHour.Value;
        }
    }

    public int MaxOptInAdViewsForInGamePowerUpPerDay
    {
        get
        {
            return _maxOptInAdViewsForInGamePowerUpPerDay.Value;
        }
    }

    public FreeHeartsData FreeHearts
    {
        get
        {
            return _freeHeartsData;
        }
    }

    public HolidayGiftData HolidayGift
    {
        get
        {
            return _holidayGiftData;
        }
    }

    public bool IsMixpanelEnabled
    {
        get
        {
            return _isMixpanelEnabled.Value;
        }
    }

    public IAPOffersData IAPOffers
    {
        get
        {
            return _iapOffersData;
        }

    }

    public int TriggerThresholdForThirdSunAttemptEvent
    {
        get
        {
            return _triggerThresholdForThirdSunAttemptEvent.Value;
        }
    }

    public int TriggerThresholdForTotalFailureEvent
    {
        get
        {
            return _triggerThresholdForTotalFailureEvent.Value;
        }
    }

    public int RewardPerJoinedFriend
    {
        get
        {
            return _rewardPerJoinedFriend.Value;
        }
    }

    public int RewardBonusForXFriendsJoined
    {
        get
        {
            return _rewardBonusForXFriendsJoined.Value;
        }
    }

    public int NumFriendsToTriggerJoinedRewardBonus
    {
        get
        {
            return _numFriendsToTriggerJoinedRewardBonus.Value;
        }
    }

    public int TriggerThresholdForRewardForAcceptedWords
    {
        get
        {
            return _triggerThresholdForRewardForAcceptedWords.Value;
        }
    }

    public int RewardForHelpingImprovingDictionary
    {
        get
        {
            return _rewardForHelpingImprovingDictionary.Value;
        }
    }

    public bool IsPlayerReportingInvalidWordsEnabled
    {
        get
        {
            return _isPlayerReportingInvalidWordsEnabled.Value;
        }
    }

    public int NumTimesLevelIsLostToShowShareButtonOnFirstWin
    {
        get
        {
            return _numTimesLevelIsLostToShowShareButtonOnFirstWin.Value;
        }
    }

    public bool IsMatchableAdvisorEnabled
    {
        get
        {
            return _isMatchableAdvisorEnabled.Value;
        }
    }

    /// <summary>
    /// Set in Init and passed to Leanplum.SetAppVersion before the SDK starts.
    /// </summary>
    private string _appVersion;

    /// <summary>
    /// Registered remote variables. Each getter reads .Value, which holds the default given to
    /// Var.Define until the server supplies another value.
    /// </summary>
    private Var<int> _socialLoginCoinIncentive;

    private Var<bool> _showMoreObviousHintsInLevel1;

    private Var<float> _coinPacksPriceRatio;
    private Var<int> _initialCoins;
    private Var<int> _powerUpStackSize;
    private Var<bool> _giveFreeLongestWordPowerupOnDoubleFail;
    private Var<int> _levelNumberAfterWhichWeGiveFreeLongestWordPowerup;

    /// <summary>
    /// Each dictionary var is paired with a parsed holder. The public getter exposes only the
    /// holder, which OnVariablesChanged fills from the raw dictionary.
    /// </summary>
    private Var<Dictionary<string, object>> _saleOffer;
    private SaleOfferData _saleOfferData;

    private Var<Dictionary<string, object>> _weeklyChallenge;
    private WeeklyChallengeData _weeklyChallengeData;

    private Var<Dictionary<string, object>> _multiplayerSpecialOffer;
    private MultiplayerSpecialOfferData _multiplayerSpecialOfferData;

    private Var<int> _playAdEveryXWins;
    private Var<int> _maxOptInAdViewsForLifePerDay;
    private Var<int> _maxOptInAdViewsForBoostPer10Min;
    private Var<int> _maxOptInAdViewsForBoostPerHour;
    private Var<int> _maxOptInAdViewsForBoostPerDay;

    private Var<int> _livesStackSize;

    private Var<bool> _showComingSoonMapNode;

    private Var<string> _levelsUpdateSuffix;

    private Var<int> _maxInviteRequests;
    private Var<int> _maxLifeRequests;
    private Var<int> _maxTicketRequests;
    private Var<bool> _showDailyInviteFriendsDialog;
    private Var<bool> _giveRewardForWinningMultiplayerLevel;
    private Var<int> _maxNumOfChestsForMultiplayerToWinPerDay;
    private Var<float> _multiplayerObjectivesFactor;
    private Var<bool> _canFastForwardTutorialText;
    private Var<bool> _showHintForLevel66;
    private Var<bool> _showHintForLevel82;
    private Var<int> _likeFacebookPageCoinIncentive;
    private Var<int> _followTwitterPageCoinIncentive;

    private Var<string> _inGamePowerUpsWithRewardedVideo;
    private Var<int> _maxOptInAdViewsForInGamePowerUpPer20Min;
    private Var<int> _maxOptInAdViewsForInGamePowerUpPerHour;
    private Var<int> _maxOptInAdViewsForInGamePowerUpPerDay;

    private Var<Dictionary<string, object>> _freeHearts;
    private FreeHeartsData _freeHeartsData;

    private Var<Dictionary<string, object>> _holidayGift;
    private HolidayGiftData _holidayGiftData;

    private Var<bool> _isMixpanelEnabled;
    private Var<Dictionary<string, object>> _iapOffers;
    private IAPOffersData _iapOffersData;

    private Var<int> _triggerThresholdForThirdSunAttemptEvent;
    private Var<int> _triggerThresholdForTotalFailureEvent;
    private Var<int> _rewardPerJoinedFriend;
    private Var<int> _rewardBonusForXFriendsJoined;
    private Var<int> _numFriendsToTriggerJoinedRewardBonus;
    private Var<int> _triggerThresholdForRewardForAcceptedWords;
    private Var<int> _rewardForHelpingImprovingDictionary;

    private Var<bool> _isPlayerReportingInvalidWordsEnabled;
    private Var<int> _numTimesLevelIsLostToShowShareButtonOnFirstWin;

    private Var<bool> _isMatchableAdvisorEnabled;

    /// <summary>
    /// These vars feed GameplaySettings rather than public getters. OnVariablesChanged copies them
    /// out once and then sets them to null.
    /// </summary>
    private Var<Dictionary<string, object>> _items;
    private Var<Dictionary<string, object>> _multiplierProbabilities;
    private Var<Dictionary<string, object>> _multiplierProbabilitiesForIncreaseMultiplierPowerUp;
    private Var<Dictionary<string, object>> _chests;
    private Var<Dictionary<string, object>> _continueOffer;
    private Var<List<object>> _coinPackSizes;


    // Helper vars
    private string[] _powerUpsEnabledForOptInVideo;

    /// <summary>
    /// Sets up the SDK and registers every variable. The order matters: holders first, then
    /// platform SDK selection, app version and keys, then variable definitions, the
    /// VariablesChanged subscription, Leanplum.Start, identity, and finally the purchase listener.
    /// </summary>
    void Init()
    {
        // Init vars with default values

        _saleOfferData = new SaleOfferData();

        // The data holders are created before any SDK call, so the public data getters never
        // return null, even before the first variables callback.
        _weeklyChallengeData = new WeeklyChallengeData();

        _multiplayerSpecialOfferData = new MultiplayerSpecialOfferData();

        _freeHeartsData = new FreeHeartsData();

        _holidayGiftData = new HolidayGiftData();

        _iapOffersData = new IAPOffersData();


        // Setup Leanplum
        _appVersion = "526";

        // The editor uses the native C# SDK, and every non-editor build uses the Android binding;
        // the iOS tracking call further down runs on whichever binding was chosen here.
        if (Application.isEditor)
        {
            LeanplumFactory.SDK = new LeanplumNative();
        }
        else
        {
            LeanplumFactory.SDK = new LeanplumAndroid();

        }

        // Supplies the socket implementation the SDK factory uses; it is set before any Leanplum
        // call that may need it.
        SocketUtilsFactory.Utils = new SocketUtils();

        if (!string.IsNullOrEmpty(_appVersion))
        {
            Leanplum.SetAppVersion(_appVersion);
        }

        // This check only logs. Execution continues, and the SDK is configured with whatever
        // values are present.
        if (string.IsNullOrEmpty(AppID) || string.IsNullOrEmpty(ProductionKey) || string.IsNullOrEmpty(DevelopmentKey))
        {
            Debug.LogError("Please make sure to enter your AppID, Production Key, and Development Key in the Leanplum GameObject inspector before starting.");
        }

        // Only production mode is configured in this method; there is no development-mode call
        // here.
        Leanplum.SetAppIdForProductionMode(AppID, ProductionKey);
        
        // Var.Define binds a field to a server-side variable by its name string and gives it a
        // local default. Renaming a string makes the game read a different remote variable, and
        // the old server value goes unused.
        _showMoreObviousHintsInLevel1 = Var.Define("showMoreObviousHintsInLevel1", DEFAULT_SHOW_MORE_OBVIOUS_HINTS_IN_LEVEL1);

        _socialLoginCoinIncentive = Var.Define("socialLoginCoinIncentive", DEFAULT_SOCIAL_LOGIN_COIN_INCENTIVE);

        _coinPacksPriceRatio = Var.Define("coinPacksPriceRatio", DEFAULT_COIN_PACKS_PRICE_RATIO);

        _initialCoins = Var.Define("initialCoins", DEFAULT_INITIAL_COINS);
        _powerUpStackSize = Var.Define("powerUpStackSize", DEFAULT_POWERUP_STACK_SIZE);
        // These names contain spaces and mixed case; they are matched verbatim on the server, so
        // they must be kept exactly as written.
        _giveFreeLongestWordPowerupOnDoubleFail = Var.Define("Free Longest Word On Double Fail enabled", DEFAULT_FREE_LONGEST_WORD_ON_DOUBLE_FAIL);
        _levelNumberAfterWhichWeGiveFreeLongestWordPowerup = Var.Define("Free Longest Word On Double Fail levelNumberAfterWhichWeGiveIt", DEFAULT_LEVEL_WHEN_WE_GIVE_FREE_LONGEST_WORD_ON_DOUBLE_FAIL);

        _playAdEveryXWins = Var.Define("play Ad Every X Wins", DEFAULT_PLAY_AD_EVERY_X_WINS);
        _maxOptInAdViewsForLifePerDay = Var.Define("max Opt-in Ad Views For Life Per Day", DEFAULT_MAX_OPTIN_AD_VIEWS_FOR_LIFE_PER_DAY);
        _maxOptInAdViewsForBoostPer10Min = Var.Define("max Opt-in Ad Views For Boost Per 10 Min", DEFAULT_MAX_OPTIN_AD_VIEWS_FOR_BOOST_PER_10_MIN);
        _maxOptInAdViewsForBoostPerHour = Var.Define("max Opt-in Ad Views Per Boost Per Hour", DEFAULT_MAX_OPTIN_AD_VIEWS_PER_BOOST_PER_HOUR);
        _maxOptInAdViewsForBoostPerDay = Var.Define("max Opt-in Ad Views Per Boost Per Day", DEFAULT_MAX_OPTIN_AD_VIEWS_PER_BOOST_PER_DAY);
        _livesStackSize = Var.Define("lives Stack Size", DEFAULT_LIVES_STACK_SIZE);

        _showComingSoonMapNode = Var.Define("Show Coming Soon Map Node", DEFAULT_SHOW_COMING_SOON_MAP_NODE);

        _levelsUpdateSuffix = Var.Define("Levels Update Suffix", DEFAULT_LEVELS_UPDATE_SUFFIX);

        _maxInviteRequests = Var.Define("Max Invite Requests", DEFAULT_MAX_INVITE_REQUESTS);
        _maxLifeRequests = Var.Define("Max Live Requests", DEFAULT_MAX_LIFE_REQUESTS);
        _maxTicketRequests = Var.Define("Max Ticket Requests", DEFAULT_MAX_TICKET_REQUESTS);
        _showDailyInviteFriendsDialog = Var.Define("Show Daily Invite Friends Dialog", DEFAULT_SHOW_DAILY_INVITE_FRIENDS_DIALOG);
        _giveRewardForWinningMultiplayerLevel = Var.Define("Give Reward For Winning Multiplayer Level", DEFAULT_GIVE_REWARD_FOR_WINNING_MULTIPLAYER_LEVEL);
        _maxNumOfChestsForMultiplayerToWinPerDay = Var.Define("Max Chests For Multiplayer To Win Per Day", DEFAULT_MAX_CHESTS_FOR_MULTIPLAYER_TO_WIN_PER_DAY);
        _multiplayerObjectivesFactor = Var.Define("Multiplayer Objectives Factor", DEFAULT_MULTIPLAYER_OBJECTIVES_FACTOR);
        _canFastForwardTutorialText = Var.Define("Can FastForward Tutorial Text", DEFAULT_CAN_FASTFORWARD_TUTORIAL_TEXT);
        _showHintForLevel66 = Var.Define("Show Hint For Level 66", DEFAULT_SHOW_HINT_FOR_LEVEL66);
        _showHintForLevel82 = Var.Define("Show Hint For Level 82", DEFAULT_SHOW_HINT_FOR_LEVEL82);
        _likeFacebookPageCoinIncentive = Var.Define("Like Facebook Page Coin Incentive", DEFAULT_LIKE_FACEBOOK_PAGE_COIN_INCENTIVE);
        _followTwitterPageCoinIncentive = Var.Define("Follow Twitter Page Coin Incentive", DEFAULT_FOLLOW_TWITTER_PAGE_COIN_INCENTIVE);

        _inGamePowerUpsWithRewardedVideo = Var.Define("InGame PowerUps With Rewarded Video", DEFAULT_INGAME_POWERUPS_WITH_REWARDED_VIDEO);
        _maxOptInAdViewsForInGamePowerUpPer20Min = Var.Define("max Opt-in Ad Views For InGame PowerUp Per 20 Min", DEFAULT_MAX_OPTIN_AD_VIEWS_FOR_INGAME_POWERUP_PER_20MIN);
        _maxOptInAdViewsForInGamePowerUpPerHour = Var.Define("max Opt-in Ad Views Per InGame PowerUp Per Hour", DEFAULT_MAX_OPTIN_AD_VIEWS_PER_INGAME_POWERUP_PER_HOUR);
        _maxOptInAdViewsForInGamePowerUpPerDay = Var.Define("max Opt-in Ad Views Per InGame PowerUp Per Day", DEFAULT_MAX_OPTIN_AD_VIEWS_PER_INGAME_POWERUP_PER_DAY);

        _isMixpanelEnabled = Var.Define("Is Mixpanel Enabled", DEFAULT_IS_MIXPANEL_ENABLED);

        _triggerThresholdForThirdSunAttemptEvent = Var.Define("Trigger Threshold for Third Sun Attempt Event", DEFAULT_TRIGGER_THRESHOLD_FOR_THIRD_SUN_ATTEMPT_EVENT);
        _triggerThresholdForTotalFailureEvent = Var.Define("Trigger Threshold for Total Failure Event", DEFAULT_TRIGGER_THRESHOLD_FOR_TOTAL_FAILURE_EVENT);
        _triggerThresholdForRewardForAcceptedWords = Var.Define("Trigger Threshold for Reward for Accepted Words", DEFAULT_TRIGGER_THRESHOLD_FOR_REWARD_FOR_ACCEPTED_WORDS);
        _rewardForHelpingImprovingDictionary = Var.Define("Reward For Helping Improving Dictionary", DEFAULT_REWARD_FOR_HELPING_IMPROVING_DICTIONARY);

        _isPlayerReportingInvalidWordsEnabled = Var.Define("Is Player Reporting Invalid Words Enabled", DEFAULT_IS_PLAYER_REPORTING_INVALID_WORDS_ENABLED);

        _numTimesLevelIsLostToShowShareButtonOnFirstWin = Var.Define("Num Times Level is Lost To Show Share Button On First Win", DEFAULT_NUM_TIME_LEVEL_IS_LOST_TO_SHOW_SHARE_BUTTON_ON_FIRST_WIN);

        _isMatchableAdvisorEnabled = Var.Define("Is Matchable Advisor Enabled", DEFAULT_IS_MATCHABLE_ADVISOR_ENABLED);

        // The dictionary defaults are built by the helpers below. Several of them read
        // GameplaySettings.Instance, so GameplaySettings must already exist when Init runs.
        _saleOffer = Var.Define("Sale Offer", GetDefaultSaleOfferDict());
        _freeHearts = Var.Define("Free Hearts", GetDefaultFreeHeartsDict());
        _holidayGift = Var.Define("Holiday Gift", GetDefaultHolidayGiftDict());
        _weeklyChallenge = Var.Define("Weekly Challenge", GetDefaultWeeklyChallengeDict());
        _multiplayerSpecialOffer = Var.Define("Multiplayer Special Offer", GetDefaultMultiplayerSpecialOfferDict());
        _iapOffers = Var.Define("IAP Offers", GetDefaultIAPOffersDict());

        _items = Var.Define("Items", GetDefaultItemsDict());
        _multiplierProbabilities = Var.Define("Multiplier Letter Probabilities", GetDefaultMultiplierProbabilitiesDict());
        _multiplierProbabilitiesForIncreaseMultiplierPowerUp = Var.Define("Multiplier Letter Probabilities For Increase Multiplier PowerUp", GetDefaultMultiplierProbabilitiesForIncreasedMultiplerPowerupDict());
        _chests = Var.Define("Chests Loot v2", GetDefaultChestsDict());
        _continueOffer = Var.Define("Continue Offer", GetDefaultContinueOfferDict());

        // Copies the int array into a List<object> because the variable is defined as a list of
        // objects. OnVariablesChanged later writes the remote entries back into the same array,
        // but only when the lengths match.
        List<object> coinPackSizes = new List<object>(GameplaySettings.Instance.coinPacks.Length);

        for (int i = 0; i < GameplaySettings.Instance.coinPacks.Length; i++)
        {
            coinPackSizes.Add(GameplaySettings.Instance.coinPacks[i]);
        }

        _coinPackSizes = Var.Define("Coin Pack Sizes", coinPackSizes);

        _rewardPerJoinedFriend = Var.Define("Reward per Joined Friend", DEFAULT_REWARD_PER_JOINED_FRIEND);
        _rewardBonusForXFriendsJoined = Var.Define("Reward Bonus For X Friends Joined", DEFAULT_REWARD_BONUS_FOR_X_FRIENDS_JOINED);
        _numFriendsToTriggerJoinedRewardBonus = Var.Define("Num Friends to Trigger Joined Reward Bonus", DEFAULT_NUM_FRIENDS_TO_TRIGGER_JOINED_REWARD_BONUS);


        Leanplum.TrackIOSInAppPurchases();

        // Subscribed before Leanplum.Start, so the first variable sync after start reaches
        // OnVariablesChanged, which unsubscribes itself after one run.
        Leanplum.VariablesChanged += OnVariablesChanged;


        Dictionary<string, object> startParams = new Dictionary<string, object>();
        // Sent as a start attribute: the locally stored count of distinct levels played, or 0 if
        // nothing has been stored yet.
        startParams["total_unique_levels_played"] = AVPrefs.GetInt("total_unique_levels_played", 0);
        Leanplum.Start(startParams);

        // The advertising identifier serves as both user ID and device ID, so both Leanplum
        // identities share this one value.
        string advId = AnalyticsHelper.GetAdvertisingIdentifier();
        Leanplum.SetUserId(advId);
        Leanplum.SetDeviceId(advId);


        // On each successful purchase, note.data carries the product id. The product's price
        // string is trimmed to its first digit, split at the dot and turned into an integer
        // amount. That amount is reported with the currency code and the store manager's last
        // receipt and signature.
        NotificationCenter.OnNotificationDelegate onPurchaseSuccessful = delegate (Notification note)
        {
            string productId = (string)note.data;

            // Looks up the purchased product in the store manager's catalogue by the id from the
            // notification; its price and currencyCode are read below.
            IAPProduct product = GenericStoreManager<TypocalyptoProduct>.Instance.GetProduct(productId);

            string priceString = product.price;

            // Strips leading non-digit characters such as a currency symbol. For "$4.99" the loop
            // removes "$" and leaves "4.99".
            while (priceString != null && priceString.Length > 0 && (priceString[0] < '0' || priceString[0] > '9'))
            {
                priceString = priceString.Substring(1);
            }

            int temp = priceString.IndexOf('.');

            // A price with no dot, such as "499" or "4,99", stops here, and that purchase is not
            // reported.
            if (temp == -1)
            {
                return;
            }

            int priceBeforeDot = 0;
            int.TryParse(priceString.Substring(0, temp), out priceBeforeDot);

            int priceAfterDot = 0;
            int.TryParse(priceString.Substring(temp + 1), out priceAfterDot);

            // Combines both parts as whole*100 + fraction, so "4.99" gives 4*100+99 = 499. A part
            // that fails to parse stays 0 from TryParse, so "4.x" gives 400.
            long price = priceBeforeDot * 100 + priceAfterDot;


            // The receipt and signature come from static fields on the store manager, so they
            // describe whatever transaction it recorded last, not a value carried by this
            // notification.
            Leanplum.TrackGooglePlayPurchase(productId, price, product.currencyCode, GenericStoreManager<TypocalyptoProduct>.lastTransactionReceipt, GenericStoreManager<TypocalyptoProduct>.lastGoogleTransactionSignature, null);
        };
        // This code adds the listener only from Init, which runs only on the surviving instance.
        NotificationCenter.AddListener(onPurchaseSuccessful, NotificationType.PurchaseSuccessful);
    }

    /// <summary>
    /// Default sale offer: comma-separated item names with a parallel list of counts, so "joker"
    /// pairs with 3 and "findLongestWord" with 3. It also holds a price, an end timestamp and a
    /// duration in hours. SaleOfferData.ParseFromLeanplum receives this default or its remote
    /// replacement.
    /// </summary>
    private static Dictionary<string, object> GetDefaultSaleOfferDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();
        returnDict["items"] = "joker,findLongestWord";
        returnDict["itemCounts"] = "3,3";
        returnDict["price"] = 19;
        returnDict["ends"] = "2010-12-21T23:29:57";
        returnDict["durationHours"] = 24;

        return returnDict;
    }

    /// <summary>
    /// Free hearts are disabled by default. OnVariablesChanged may bypass this value with a locally
    /// stored end time.
    /// </summary>
    private static Dictionary<string, object> GetDefaultFreeHeartsDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();
        returnDict["isEnabled"] = false;
        returnDict["ends"] = "2015-12-31T23:59:59";

        return returnDict;
    }

    /// <summary>
    /// The holiday gift default holds a coin amount and a give timestamp, which HolidayGiftData
    /// parses.
    /// </summary>
    private static Dictionary<string, object> GetDefaultHolidayGiftDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();
        returnDict["amount"] = 20;
        returnDict["giveDate"] = "2015-12-25T00:00:00";

        return returnDict;
    }

    /// <summary>
    /// Weekly challenge default. The probability list has seven entries. The prizes, prizeCounts
    /// and prizeWeights entries are parallel six-item lists, so position 0 pairs "coins" with count
    /// 15 and weight 1, and position 3 pairs "placeGemPowerUp" with 3 and weight 1.
    /// </summary>
    private static Dictionary<string, object> GetDefaultWeeklyChallengeDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();
        returnDict["wordsToForm"] = 20;
        returnDict["isEnabled"] = true;
        returnDict["daysGoldenLetterProbabilities"] = "0.015,0.025,0.05,0.075,0.1,0.2,0.25";
        returnDict["prizes"] = "coins,coins,coins,placeGemPowerUp,findLongestWord,placeBombTilePowerUp";
        returnDict["prizeCounts"] = "15,20,50,3,3,3";
        returnDict["prizeWeights"] = "1,1,1,1,1,1";
        returnDict["starts"] = "2015-10-08T23:59:59";

        return returnDict;
    }

    private static Dictionary<string, object> GetDefaultMultiplayerSpecialOfferDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();
        returnDict["isEnabled"] = true;
        // Stored as the enum's name string, so the same text form is used for local defaults and
        // remote values.
        returnDict["powerup"] = TypocalyptoInventoryItem.findLongestWord.ToString();
        returnDict["count"] = 3;

        return returnDict;
    }

    /// <summary>
    /// Builds one nested dictionary per power-up, keyed by the enum name and seeded from the
    /// current GameplaySettings values. OnVariablesChanged reads back the same five keys, so a key
    /// added here needs a matching read there.
    /// </summary>
    private static Dictionary<string, object> GetDefaultItemsDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();

        returnDict = new Dictionary<string, object>();


        for (int i = 0; i < GameplaySettings.Instance.powerUps.Length; i++)
        {

            PowerUpSetting setting = GameplaySettings.Instance.powerUps[i];

            // The inspector values in GameplaySettings become the defaults, so a power-up the
            // server does not override keeps its local cost and recharge settings.
            returnDict[setting.powerUp.ToString()] = new Dictionary<string, object>
            {
                {"cost", setting.cost},
                {"isRechargeable", setting.isRechargeable},
                {"maxRechargingValue", setting.maxRechargingValue},
                {"replenishTime", setting.replenishTime},
                {"initialFreeAmountForPlayer", setting.initialFreeAmountForPlayer}
            };
        }

        return returnDict;
    }

    /// <summary>
    /// The four letter-multiplier probabilities are read straight from GameplaySettings;
    /// OnVariablesChanged writes the same four keys back as floats.
    /// </summary>
    private static Dictionary<string, object> GetDefaultMultiplierProbabilitiesDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();

        returnDict["multiplier1"] = GameplaySettings.Instance.multiplier1LetterProbability;
        returnDict["multiplier2"] = GameplaySettings.Instance.multiplier2LetterProbability;
        returnDict["multiplier3"] = GameplaySettings.Instance.multiplier3LetterProbability;
        returnDict["multiplier4"] = GameplaySettings.Instance.multiplier4LetterProbability;

        return returnDict;
    }

    private static Dictionary<string, object> GetDefaultMultiplierProbabilitiesForIncreasedMultiplerPowerupDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();

        returnDict["multiplier1"] = GameplaySettings.Instance.multiplier1LetterProbabilityForIncreaseMultiplierPowerUp;
        returnDict["multiplier2"] = GameplaySettings.Instance.multiplier2LetterProbabilityForIncreaseMultiplierPowerUp;
        returnDict["multiplier3"] = GameplaySettings.Instance.multiplier3LetterProbabilityForIncreaseMultiplierPowerUp;
        returnDict["multiplier4"] = GameplaySettings.Instance.multiplier4LetterProbabilityForIncreaseMultiplierPowerUp;

        return returnDict;
    }

    /// <summary>
    /// Each chest becomes an array of prize dictionaries under its own name.
    /// ImportChestFromLeanplum looks up the same five names, so these strings must stay in step on
    /// both sides.
    /// </summary>
    private static Dictionary<string, object> GetDefaultChestsDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();

        ExportChestToLeanplum(returnDict, GameplaySettings.Instance.bronzeChest, "bronze");
        ExportChestToLeanplum(returnDict, GameplaySettings.Instance.silverChest, "silver");
        ExportChestToLeanplum(returnDict, GameplaySettings.Instance.goldChest, "gold");
        ExportChestToLeanplum(returnDict, GameplaySettings.Instance.chestForGettingAllIslandStars, "getAllIslandStarsChest");
        ExportChestToLeanplum(returnDict, GameplaySettings.Instance.chestForWinningMultiplayerLevel, "winMultiplayerLevelChest");

        return returnDict;
    }

    /// <summary>
    /// The continue-offer values come from GameplaySettings, and OnVariablesChanged indexes exactly
    /// these four keys when copying them back.
    /// </summary>
    private static Dictionary<string, object> GetDefaultContinueOfferDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();

        returnDict["continueGameOfferPrice"] = GameplaySettings.Instance.continueGameOfferPrice;
        returnDict["timeToExpireContinueOffer"] = GameplaySettings.Instance.timeToExpireContinueOffer;
        returnDict["continueGameExtraMoves"] = GameplaySettings.Instance.continueGameExtraMoves;
        returnDict["continueGameExtraTime"] = GameplaySettings.Instance.continueGameExtraTime;

        return returnDict;
    }

    /// <summary>
    /// IAP offers are disabled by default, with an empty bundle list, six product ids in
    /// iapsMappings and maxPurchases of 0.
    /// </summary>
    private static Dictionary<string, object> GetDefaultIAPOffersDict()
    {
        Dictionary<string, object> returnDict = new Dictionary<string, object>();

        returnDict["isEnabled"] = false;
        returnDict["ends"] = "2015-12-31T23:59:59";
        returnDict["bundles"] = string.Empty;
        returnDict["iapsMappings"] = "coins_1,coins_2,coins_3,coins_4,coins_5,coins_6";
        returnDict["maxPurchases"] = 0;

        return returnDict;
    }

    private void OnDestroy()
    {
        if (App.isQuitting)
        {
            return;
        }
    }

    /// <summary>
    /// Applies the synced values once. It first starts a level-data update check. It then pushes
    /// items, probabilities, chests, continue offer and coin packs into GameplaySettings, parses
    /// the holders, and finally unsubscribes and clears the raw vars. The clears must stay last,
    /// because the steps above, including ImportChestFromLeanplum, read those vars.
    /// </summary>
    private void OnVariablesChanged()
    {
        // Starts the level live-update coroutine on this component. Its version key is the same
        // literal as the app version plus LevelsUpdateSuffix, so a remote suffix of "b" gives
        // "526b", and changing the suffix changes the key the check uses.
        StartCoroutine(LiveUpdate.CheckForDataUpdateCoroutine(this, "Levels", LevelsManager.Instance, "526" + Instance.LevelsUpdateSuffix));

        for (int i = 0; i < GameplaySettings.Instance.powerUps.Length; i++)
        {
            PowerUpSetting powerUpSetting = GameplaySettings.Instance.powerUps[i];
            // A power-up missing from the remote dictionary keeps its current settings.
            // Debug.Break pauses play when running in the editor, which makes the gap visible.
            if (_items.Value.ContainsKey(powerUpSetting.powerUp.ToString()))
            {
                Dictionary<string, object> power_up = (Dictionary<string, object>)_items.Value[powerUpSetting.powerUp.ToString()];
                // GetInt writes 0 when the value does not parse as an int, so a remote "5.5" sets
                // cost to 0 rather than keeping the old value. isRechargeable is cast directly, so
                // a non-bool value throws InvalidCastException.
                GetInt(power_up["cost"], out powerUpSetting.cost);
                powerUpSetting.isRechargeable = (bool)power_up["isRechargeable"];
                GetInt(power_up["maxRechargingValue"], out powerUpSetting.maxRechargingValue);
                GetInt(power_up["replenishTime"], out powerUpSetting.replenishTime);
                GetInt(power_up["initialFreeAmountForPlayer"], out powerUpSetting.initialFreeAmountForPlayer);
            }
            else
            {
                Debug.Break();
            }
        }


        // The indexers throw KeyNotFoundException if a remote dictionary lacks one of the four
        // keys. A value that fails to parse becomes 0f in GameplaySettings.
        GetFloat(_multiplierProbabilities.Value["multiplier1"], out GameplaySettings.Instance.multiplier1LetterProbability);
        GetFloat(_multiplierProbabilities.Value["multiplier2"], out GameplaySettings.Instance.multiplier2LetterProbability);
        GetFloat(_multiplierProbabilities.Value["multiplier3"], out GameplaySettings.Instance.multiplier3LetterProbability);
        GetFloat(_multiplierProbabilities.Value["multiplier4"], out GameplaySettings.Instance.multiplier4LetterProbability);

        GetFloat(_multiplierProbabilitiesForIncreaseMultiplierPowerUp.Value["multiplier1"], out GameplaySettings.Instance.multiplier1LetterProbabilityForIncreaseMultiplierPowerUp);
        GetFloat(_multiplierProbabilitiesForIncreaseMultiplierPowerUp.Value["multiplier2"], out GameplaySettings.Instance.multiplier2LetterProbabilityForIncreaseMultiplierPowerUp);
        GetFloat(_multiplierProbabilitiesForIncreaseMultiplierPowerUp.Value["multiplier3"], out GameplaySettings.Instance.multiplier3LetterProbabilityForIncreaseMultiplierPowerUp);
        GetFloat(_multiplierProbabilitiesForIncreaseMultiplierPowerUp.Value["multiplier4"], out GameplaySettings.Instance.multiplier4LetterProbabilityForIncreaseMultiplierPowerUp);


        // Each call replaces the whole chest array through ref, so the number of prizes follows
        // the remote data, not the inspector.
        ImportChestFromLeanplum(ref GameplaySettings.Instance.bronzeChest, "bronze");
        ImportChestFromLeanplum(ref GameplaySettings.Instance.silverChest, "silver");
        ImportChestFromLeanplum(ref GameplaySettings.Instance.goldChest, "gold");
        ImportChestFromLeanplum(ref GameplaySettings.Instance.chestForGettingAllIslandStars, "getAllIslandStarsChest");
        ImportChestFromLeanplum(ref GameplaySettings.Instance.chestForWinningMultiplayerLevel, "winMultiplayerLevelChest");

        
        // All four keys must be present in the remote dictionary, or the indexers throw before the
        // coin packs and holders are processed.
        Dictionary<string, object> continueOffer = _continueOffer.Value;

        GetInt(continueOffer["continueGameOfferPrice"], out GameplaySettings.Instance.continueGameOfferPrice);
        GetInt(continueOffer["timeToExpireContinueOffer"], out GameplaySettings.Instance.timeToExpireContinueOffer);
        GetInt(continueOffer["continueGameExtraMoves"], out GameplaySettings.Instance.continueGameExtraMoves);
        GetInt(continueOffer["continueGameExtraTime"], out GameplaySettings.Instance.continueGameExtraTime);

        List<object> coinPackSizes = _coinPackSizes.Value;

        // A remote list of a different length is ignored entirely and the local pack sizes are
        // kept; with 6 local packs and 5 remote entries, nothing changes.
        if (coinPackSizes.Count == GameplaySettings.Instance.coinPacks.Length)
        {
            for (int i = 0; i < coinPackSizes.Count; i++)
            {
                GetInt(coinPackSizes[i], out GameplaySettings.Instance.coinPacks[i]);
            }
        }


        // The holders parse their raw dictionaries here; their internal key handling lives in
        // their own classes.
        _saleOfferData.ParseFromLeanplum(_saleOffer.Value);

        _weeklyChallengeData.ParseFromLeanplum(_weeklyChallenge.Value);

        _multiplayerSpecialOfferData.ParseFromLeanplum(_multiplayerSpecialOffer.Value);
        

        // A locally stored end time takes priority over the remote free-hearts setting. While that
        // time lies in the future, free hearts are enabled until then. Once it has passed, the key
        // is deleted and saved, and the remote value is used. With no stored value, the remote
        // value is used.
        string heartsTimeString = AVPrefs.GetString("$%y6456$hrghf34", string.Empty);
        if (!String.IsNullOrEmpty(heartsTimeString))
        {
            DateTime stoppedTimeInUtc = Mixpanel.ParseTimeStampInUtc(heartsTimeString);

            // Both sides of the comparison are UTC, so the device's time zone does not shift when
            // the local override expires.
            if (stoppedTimeInUtc > System.DateTime.UtcNow)
            {
                Dictionary<string, object> heartsDict = new Dictionary<string, object>();
                heartsDict["isEnabled"] = true;
                heartsDict["ends"] = heartsTimeString;

                _freeHeartsData.ParseFromLeanplum(heartsDict);
            }
            else
            {
                AVPrefs.DeleteKey("$%y6456$hrghf34");
                AVPrefs.Save();

                _freeHeartsData.ParseFromLeanplum(_freeHearts.Value);
            }
        }
        else
        {
            _freeHeartsData.ParseFromLeanplum(_freeHearts.Value);
        }

        _holidayGiftData.ParseFromLeanplum(_holidayGift.Value);

        _iapOffersData.ParseFromLeanplum(_iapOffers.Value);


        // After this unsubscribe, later server updates do not reach this method, so the
        // GameplaySettings values and holders are applied only once per run.
        Leanplum.VariablesChanged -= OnVariablesChanged;


        // Released once copied into GameplaySettings; nothing else in this class reads these
        // fields after this method.
        _items = null;
        _multiplierProbabilities = null;
        _multiplierProbabilitiesForIncreaseMultiplierPowerUp = null;
        _chests = null;
        _continueOffer = null;
        _coinPackSizes = null;
    }

    /// <summary>
    /// Rebuilds a chest from the prize array stored under chestName. The cast expects the
    /// Dictionary&lt;string, object&gt;[] shape that ExportChestToLeanplum stores. Each prize's
    /// item is parsed by InventoryManager.ParseItem, and its count and weight come through GetInt,
    /// which yields 0 if unparsable.
    /// </summary>
    private void ImportChestFromLeanplum(ref ChestLoot[] chest, string chestName)
    {
        Dictionary<string, object>[] prizes = ((Dictionary<string, object>[])_chests.Value[chestName]);

        // Allocates a fresh array sized to the incoming prizes, replacing the caller's array
        // rather than editing it in place.
        chest = new ChestLoot[prizes.Length];
        for (int i = 0; i < prizes.Length; i++)
        {
            chest[i] = new ChestLoot();
            chest[i].prize = new ChestPrizeData();

            InventoryManager.ParseItem((string)prizes[i]["item"], out chest[i].prize.item);
            GetInt(prizes[i]["count"], out chest[i].prize.count);
            GetInt(prizes[i]["weight"], out chest[i].weight);
        }
    }

    /// <summary>
    /// Stores the array in dict before filling it. Because the dictionary holds a reference, the
    /// entries written in the loop are visible through dict. Each prize records the item name,
    /// count and weight.
    /// </summary>
    private static void ExportChestToLeanplum(Dictionary<string, object> dict, ChestLoot[] chest, string chestName)
    {
        int numberOfPrizesInChest = chest.Length;
        Dictionary<string, object>[] prizes = new Dictionary<string, object>[numberOfPrizesInChest];
        dict[chestName] = prizes;
        for (int i = 0; i < numberOfPrizesInChest; i++)
        {
            prizes[i] = new Dictionary<string, object>();
            prizes[i]["item"] = chest[i].prize.item.ToString();
            prizes[i]["count"] = chest[i].prize.count;
            prizes[i]["weight"] = chest[i].weight;
        }
    }

    /// <summary>
    /// Parses through the value's string form, so ints, longs and numeric strings all work: 3L
    /// gives "3" and then 3, while 2.5 gives "2.5", which fails and leaves result 0. A null obj
    /// throws on ToString.
    /// </summary>
    public static void GetInt(object obj, out int result)
    {
        int.TryParse(obj.ToString(), out result);
    }

    /// <summary>
    /// Uses the same string round-trip for floats; text that does not parse yields 0f.
    /// </summary>
    public static void GetFloat(object obj, out float result)
    {
        float.TryParse(obj.ToString(), out result);
    }

    /// <summary>
    /// Splits the remote list on first use and caches the array, so later changes to
    /// InGamePowerUpsWithRewardedVideo in the same run are not seen. Each entry is compared to the
    /// enum name exactly: with the default list, joker returns true, and an entry with a leading
    /// space would never match.
    /// </summary>
    public bool HasOptInVideoEnabledForPowerup(TypocalyptoInventoryItem powerup)
    {
        if (_powerUpsEnabledForOptInVideo == null)
        {
            _powerUpsEnabledForOptInVideo = InGamePowerUpsWithRewardedVideo.Split(',');
        }

        for (int i = 0; i < _powerUpsEnabledForOptInVideo.Length; i++)
        {
            if (_powerUpsEnabledForOptInVideo[i] == powerup.ToString())
            {
                return true;
            }
        }

        return false;
    }
}
