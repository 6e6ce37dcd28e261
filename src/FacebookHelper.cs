/*
 * Runs the app's Facebook SDK session as a Unity singleton. On Awake it initialises the SDK, then
 * either restores the session, logs in again or connects to the game server without Facebook, and
 * it also reacts to game, language and connectivity notifications. Scores go to the game database,
 * and any that fail are kept in AVPrefs per leaderboard and pushed in one batch when login or
 * connectivity returns. It sends app requests for lives and tickets under daily limits, shares
 * screenshots to the user's photos once publish permission is granted, and polls comments on a
 * shared post every five seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook.MiniJSON;
using Facebook.Unity;
using UnityEngine;

public class FacebookHelper : MonoBehaviour
{
	public const string FB_GRAPH_URL = "https://graph.facebook.com/v2.5/";
	public const string LAST_SEEN_CHALLENGE_IDS_KEY = "LastSeenChallengeIds";
	private const float TIME_BETWEEN_CHALLENGE_RESULTS_IN_SECONDS = 120;
	/// <summary>
	/// The key is this prefix plus the leaderboard index, e.g. "OfflineScore_3" for leaderboard 3,
	/// and it holds the best score for that leaderboard that has not yet reached the server.
	/// </summary>
	public const string OFFLINE_SCORE_KEY_PREFIX = "OfflineScore_";
	/// <summary>
	/// Replay data uses the same index suffix, and it is written and deleted together with the
	/// matching offline score key.
	/// </summary>
	private const string OFFLINE_REPLAY_DATA_KEY_PREFIX = "OfflineReplayData_";

	/// <summary>
	/// Cached singleton, set by the first Awake or found lazily by Instance.
	/// </summary>
	private static FacebookHelper _instance;

	/// <summary>
	/// Set only in the FB.Init callback, so OnConnectivityChange will not start an automatic login
	/// before the SDK is ready.
	/// </summary>
	private bool _fbInitialised = false;
	/// <summary>
	/// True from the start of a read-permission login until its callback. OnApplicationPause uses
	/// it to clear the throbber when the login popup is abandoned.
	/// </summary>
	private bool _isLoginInInProgress = false;
	/// <summary>
	/// Loop condition of ListenForCommentsCoroutine. The flag is checked before each 5-second wait
	/// and not after it, so clearing it during a wait still lets one more comments request go out.
	/// </summary>
	private bool _isListeningForComments = false;
	/// <summary>
	/// The single GotPublishPermissions listener still waiting from ShareScreenshot. It is kept so
	/// that a later share can remove it before adding its own.
	/// </summary>
	private NotificationCenter.OnNotificationDelegate _pendingPublishPermissionsListener = null;

	private string[] READ_PERMISSIONS = new string[] { "user_friends", "email" };
	private string[] WRITE_PERMISSIONS = new string[] { "publish_actions" };

	/// <summary>
	/// Lets the one-time connect (HandleLoginSuccessful or ConnectAnonymously) run only on the
	/// first qualifying connectivity change, not on every change.
	/// </summary>
	private bool _isFirstConnectivityChangeToConnected = true;

	/// <summary>
	/// This map and the reverse one are filled together by MapFacebookIdToServerId. They live in
	/// memory only and start empty on each launch.
	/// </summary>
	private Dictionary<string, string> _friendIdsToServerUserIds = new Dictionary<string, string>();
	private Dictionary<string, string> _serverUserIdsToFriendIds = new Dictionary<string, string>();

	/// <summary>
	/// Reused by every poll: it is cleared before refilling, and the same instance is posted with
	/// ShowFacebookComments, so receivers see its contents change on the next poll.
	/// </summary>
	private Dictionary<string, FacebookComment> _unseenComments = new Dictionary<string, FacebookComment>();

	public static FacebookHelper Instance
	{
		get
		{
			// Falls back to a scene search when Awake has not run yet, and returns null if no
			// FacebookHelper exists in the scene.
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(FacebookHelper)) as FacebookHelper;
			}

			return _instance;
		}
	}

	private void Awake()
	{
		// A duplicate destroys itself and returns before DontDestroyOnLoad and Init. As a result
		// only the first instance initialises the SDK and registers listeners.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			_instance = this;
		}

		DontDestroyOnLoad(gameObject);

		Init();
	}

	/// <summary>
	/// Listeners are registered straight away, without waiting for the FB.Init callback, so game
	/// notifications can arrive before _fbInitialised is set.
	/// </summary>
	private void Init()
	{
		FacebookSettings.SelectedAppIndex = 0;
		FB.Init(OnFBInitComplete);
		RegisterListeners();
	}

	private void OnDestroy()
	{
		// During quit the listeners are left in place. In every other case they are removed so
		// NotificationCenter keeps no handlers pointing at the destroyed object.
		if (App.isQuitting)
		{
			return;
		}

		UnregisterListeners();
	}

	/// <summary>
	/// The checks run in order: a valid session goes to HandleLoginSuccessful, being online after a
	/// Facebook session logs in again, and being online otherwise connects anonymously. When
	/// offline nothing happens here, and OnConnectivityChange takes over later.
	/// </summary>
	private void OnFBInitComplete()
	{
		_fbInitialised = true;
		NotificationCenter.Post(NotificationType.FacebookInitialised);

		FB.LogAppEvent(AppEventName.ActivatedApp);

		if (IsLoggedIn())
		{
			HandleLoginSuccessful();
		}
		else if (ConnectivityPollManager.HasInternet)
		{
			if (HasConnectedToFacebookInLastSession)
			{
				LogIn();
			}
			else
			{
				ConnectAnonymously();
			}
		}
	}

	private void RegisterListeners()
	{
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		// GameWon is routed to both OnGameOver and OnGameWon, so a win clears the help post and
		// also submits the score.
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.AddListener(OnGameWon, NotificationType.GameWon);
		NotificationCenter.AddListener(OnConnectivityChange, NotificationType.ConnectivityChange);
		NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
		NotificationCenter.AddListener(OnChangedLanguage, NotificationType.ChangedLanguage);

		DebugViewManager.OnDebugView += OnDebugView;
	}

	private void UnregisterListeners()
	{
		// Must mirror RegisterListeners one for one. A handler left registered would keep being
		// called on a destroyed object.
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnGameWon, NotificationType.GameWon);
		NotificationCenter.RemoveListener(OnConnectivityChange, NotificationType.ConnectivityChange);
		NotificationCenter.RemoveListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
		NotificationCenter.RemoveListener(OnChangedLanguage, NotificationType.ChangedLanguage);

		DebugViewManager.OnDebugView -= OnDebugView;
	}

	/// <summary>
	/// Draws into the IMGUI debug view through DebugViewManager. The delete button removes the
	/// server user, logs out and wipes every AVPrefs key, including offline scores and the
	/// auto-login flag.
	/// </summary>
	private void OnDebugView()
	{
		if (!string.IsNullOrEmpty(SocialManager.Instance.ServerUserId) && GUILayout.Button ("Del User on DB (Restart app suggested)"))
		{
			StartCoroutine(GameDatabaseManager.Instance.DeleteUserOnDBCoroutine(SocialManager.Instance.ServerUserId));
			LogOut();
			AVPrefs.DeleteAll();
		}

		// The rest reads the access token string, so it needs a valid session.
		if (!IsLoggedIn())
		{
			return;
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label("FB Token");
		GUILayout.TextField(AccessToken.CurrentAccessToken.TokenString, GUILayout.Width(200));
		GUILayout.EndHorizontal();

		if (GUILayout.Button ("Request tickets"))
		{
			Instance.RequestTickets();
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label("FB Id");
		GUILayout.TextField(UserId, GUILayout.Width(200));
		if (GUILayout.Button ("Log"))
		{
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Includes the network status, so it returns false while offline even with a cached token.
	/// That is why an offline start does nothing in OnFBInitComplete.
	/// </summary>
	public bool IsLoggedIn()
	{
		return ConnectivityPollManager.HasInternet && FB.IsLoggedIn && AccessToken.CurrentAccessToken != null && !string.IsNullOrEmpty(UserId) && !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString);
	}

	public void LogIn()
	{
		LogIn(null);
	}

	/// <summary>
	/// A null permission uses READ_PERMISSIONS and the full login completion, which connects to the
	/// database. A single permission only re-requests that permission and posts
	/// FacebookPermissionsUpdated on success. When offline, a dialog is shown and the in-progress
	/// flag stays false.
	/// </summary>
	public void LogIn(string specificPermission)
	{
		if (ConnectivityPollManager.HasInternet)
		{
			_isLoginInInProgress = true;

			if (specificPermission == null)
			{
				FB.LogInWithReadPermissions(READ_PERMISSIONS, OnLoginWithReadPermissionComplete);
			}
			else
			{
				FB.LogInWithReadPermissions(new[] { specificPermission }, delegate(ILoginResult result) {
					_isLoginInInProgress = false;
					HideProgressIndicator();

					if (result.Error == null)
					{
						NotificationCenter.Post(NotificationType.FacebookPermissionsUpdated);
					}
				});
			}

			ShowProgressIndicator();
		}
		else
		{
			ModalDialogInfo info = new ModalDialogInfo("facebookLogin.noInternet.title", "facebookLogin.noInternet.text");
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		}
	}

	/// <summary>
	/// Clearing the flag makes the next start connect anonymously instead of logging in.
	/// PreviousFBId is kept, so logging in later with another account is treated as an account
	/// switch.
	/// </summary>
	public void LogOut()
	{
		Mixpanel.SendEvent("Facebook Logout");

		AVPrefs.DeleteKey("LastFacebookUserId");
		AVPrefs.Save();

		FB.LogOut();
		HasConnectedToFacebookInLastSession = false;

		SocialManager.Instance.StopMonitoring();

		NotificationCenter.Post(NotificationType.FB_LoggedOut);
	}

	/// <summary>
	/// Needs a session, or the login prompt is shown instead. Keys come from the prefix, e.g.
	/// "facebook.lifeRequest" gives title key "facebook.lifeRequest.title" and dialog keys
	/// ".success.*" and ".failed.*". onSuccessAction runs only after a successful send, so the
	/// daily counters grow only then.
	/// </summary>
	private void SendRequest(string prefix, string type, string[] to = null, Action onSuccessAction = null)
	{
		if (IsLoggedIn())
		{
			ShowProgressIndicator();

			string message = Localization.Get(prefix);
			// Text containing a brace is a format string that takes the player's name as {0}.
			if (message.Contains("{"))
			{
				message = string.Format(message, SocialManager.Instance.Name);
			}

			FB.AppRequest(
				message,
				to,
				null,
				null,
				null,
				"type=" + type,
				Localization.Get(prefix + ".title"),
				delegate(IAppRequestResult result) {
					HideProgressIndicator();

					if (IsFBRequestResultSuccessful(result))
					{
						Mixpanel.SendEvent("Facebook Request Sent", "type", type);
						ShowDialog(prefix + ".success.title", prefix + ".success.text");

						if (onSuccessAction != null)
						{
							onSuccessAction();
						}
					}
					else
					{
						Mixpanel.SendEvent("Facebook Request Failed", "type", type);
						ShowDialog(prefix + ".failed.title", prefix + ".failed.text");
					}
				}
			);
		}
		else
		{
			ShowFacebookLoginRequired();
		}
	}

	/// <summary>
	/// Success needs no Error string and neither an "error_code" nor a "cancelled" entry, so a
	/// dialog the user dismissed counts as a failure.
	/// </summary>
	public static bool IsFBRequestResultSuccessful(IResult result)
	{
		IDictionary<string, object> dict = result.ResultDictionary;
		return string.IsNullOrEmpty(result.Error) && !dict.ContainsKey("error_code") && !dict.ContainsKey("cancelled");
	}

	/// <summary>
	/// Sends a reply request back to the original sender. The throbber and the delete-result
	/// dialogs appear only if the prefix has a ".success.title" key. After a successful send the
	/// incoming request is deleted, and onComplete receives the delete result. After a failed send,
	/// onComplete receives false.
	/// </summary>
	public void ReplyToRequestAndDelete(RequestInfo request, string prefix, string type, Action<bool> onComplete)
	{
		bool hasLocalizationKeysForDialogs = Localization.Exists(prefix + ".success.title");

		if (hasLocalizationKeysForDialogs)
		{
			ShowProgressIndicator();
		}

		string message = Localization.Get(prefix);
		if (message.Contains("{"))
		{
			message = string.Format(message, SocialManager.Instance.Name);
		}

		FB.AppRequest(
			message,
			new string[] { request.senderID },
			null,
			null,
			null,
			"type=" + type,
			Localization.Get(prefix + ".title"),
			delegate(IAppRequestResult result) {
				if (hasLocalizationKeysForDialogs)
				{
					HideProgressIndicator();
				}

				if (IsFBRequestResultSuccessful(result))
				{
					// Deleting only after the reply went out means a failed reply leaves the
					// request in the message list.
					MessageCenter.Instance.DeleteRequest(request, delegate (bool isDeleteRequestSuccessful) {
						if (isDeleteRequestSuccessful)
						{
							if (hasLocalizationKeysForDialogs)
							{
								ShowDialog(prefix + ".success.title", prefix + ".success.text");
							}
							else
							{
								// No Alert for 'accept' message.
							}
						}
						else
						{
							if (hasLocalizationKeysForDialogs)
							{
								ShowDialog(prefix + ".failed.title", prefix + ".failed.text");
							}
							else
							{
								// No Alert for 'accept' message.
							}
						}

						if (onComplete != null)
						{
							onComplete(isDeleteRequestSuccessful);
						}
					});
				}
				else
				{
					ShowDialog(prefix + ".failed.title", prefix + ".failed.text");
					
					if (onComplete != null)
					{
						onComplete(false);
					}
				}
			}
		);
	}

	public void RequestLives(string[] ids = null)
	{
		// The limit is checked before sending, but the counter grows only in the success callback,
		// so cancelled dialogs do not use up the daily quota.
		if (CanSendLifeRequest())
		{
			SendRequest("facebook.lifeRequest", "lifedemand", ids, IncrementLifeRequestsSentToday);
		}
		else
		{
			ShowRequestsLimitReached();
		}
	}

	public void SendLifeTo(string userId)
	{
		SendLifeTo(new string[] { userId });
	}

	/// <summary>
	/// Gifts skip the limit check, yet a successful gift still increments the "Lives" counter that
	/// CanSendLifeRequest reads.
	/// </summary>
	public void SendLifeTo(string[] ids)
	{
		SendRequest("facebook.lifeGiftRequest", "lifegift", ids, IncrementLifeRequestsSentToday);
	}

	public void RequestTickets()
	{
		if (CanSendTicketRequest())
		{
			// Ticket requests are always sent with no explicit recipients.
			SendRequest("facebook.ticketRequest", "ticketdemand", null, IncrementTicketRequestsSentToday);
		}
		else
		{
			ShowRequestsLimitReached();
		}
	}

	public void OpenFacebookPage(string pageID, string pageURL)
	{
		// Opens pageURL externally through Application.OpenURL.
		Application.OpenURL(pageURL);
	}

	public void ShowFacebookLoginRequired()
	{
		// The confirm button calls LogIn() with the default read permissions.
		ModalDialogInfo info = new ModalDialogInfo("facebook.loginRequired.title", "facebook.loginRequired.text", "facebook.loginRequired.login", null, LogIn);
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
	}

	public void ShowPublishPermissionsRequired()
	{
		// Confirming starts the publish login. Cancelling does nothing, so a pending share
		// listener stays registered until the next share replaces it.
		ModalDialogInfo info = new ModalDialogInfo("facebook.publishPermissionRequired.title", "facebook.publishPermissionRequired.text", "button.ok", "button.cancel", LogInWithPublishPermissions);
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
	}

	public bool HasPublishPermissions()
	{
		return HasPermission("publish_actions");
	}

	public bool HasReadFriendsPermissions()
	{
		return HasPermission("user_friends");
	}

	/// <summary>
	/// Linear scan of the current token's permissions. It dereferences CurrentAccessToken without a
	/// check, so callers must make sure a token exists, as ShareScreenshot does through IsLoggedIn.
	/// </summary>
	public bool HasPermission(string requiredPermission)
	{
		IEnumerable<string> permissions = AccessToken.CurrentAccessToken.Permissions;
		foreach (string permission in permissions)
		{
			if (permission == requiredPermission)
			{
				return true;
			}
		}

		return false;
	}
	
	private void OnLoginWithReadPermissionComplete(ILoginResult result)
	{
		_isLoginInInProgress = false;
		HideProgressIndicator();

		// A null Error with no usable session, e.g. lost connectivity, is still treated as a
		// failure and logged as "unknown".
		if (result.Error != null || !IsLoggedIn())
		{
			Mixpanel.SendEvent("Facebook Login Failed", "error", result.Error == null ? "unknown" : result.Error);
			ShowDialog("facebook.login.failed.title", "facebook.login.failed.text");
		}
		else
		{
			// Stored so that LastUserId can report this account after a later logout.
			AVPrefs.SetString("LastFacebookUserId", UserId);
			AVPrefs.Save();

			HandleLoginSuccessful();
		}
	}

	/// <summary>
	/// _isLoginInInProgress is not set here, so OnApplicationPause will not clear this throbber.
	/// </summary>
	private void LogInWithPublishPermissions()
	{
		ShowProgressIndicator();
		FB.LogInWithPublishPermissions(WRITE_PERMISSIONS, OnLoginWithPublishPermissionsComplete);
	}
	
	private void OnLoginWithPublishPermissionsComplete(ILoginResult result)
	{
		HideProgressIndicator();

		if (result.Error != null || !IsLoggedIn())
		{
			Mixpanel.SendEvent("Facebook Login Failed", "error", result.Error == null ? "unknown" : result.Error);
		}
		else
		{
			// A denied or failed grant posts nothing, so a share that is waiting for permission
			// keeps waiting.
			if (HasPublishPermissions())
			{
				NotificationCenter.Post(NotificationType.GotPublishPermissions);
			}
		}
	}

	private void OnApplicationPause(bool isPaused)
	{
		// This is a Facebook bug workaround -- the login popup never closes if the user decides to cancel without entering their username/password.
		if (!isPaused && _isLoginInInProgress)
		{
			_isLoginInInProgress = false;
			HideProgressIndicator();
		}
	}

	/// <summary>
	/// Facebook id of the last account whose database connect succeeded. It is empty on first run.
	/// </summary>
	private string PreviousFBId
	{
		get
		{
			return AVPrefs.GetString("PreviousFBId", string.Empty);
		}
		set
		{
			AVPrefs.SetString("PreviousFBId", value);
			AVPrefs.Save();
		}
	}

	/// <summary>
	/// If the previous id is "" or matches, offline scores are pushed under a blocking throbber
	/// before ContinueLogin. If it differs, map and stats are reset and nothing is pushed.
	/// PreviousFBId changes only after a successful connect, so a failed connect repeats the
	/// comparison next time.
	/// </summary>
	private void HandleLoginSuccessful()
	{
		HasConnectedToFacebookInLastSession = true;

		string previousFBId = PreviousFBId;

		// If FBId is the same as whoever was last logged in, we know we can merge the accounts on the server.
		bool canMergeAccountsOnServer = string.IsNullOrEmpty(previousFBId) || (previousFBId == UserId);

		SocialManager.Instance.ConnectToDatabase(delegate(bool isSuccessful)
		{
			if (isSuccessful)
			{
				if (canMergeAccountsOnServer)
				{
					NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);
					PushOfflineScoresToServer(delegate
					{
						NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);
						ContinueLogin();
					});
				}
				else
				{
					MapViewManager.Instance.ResetForNewPlayer();
					StatsManager.ResetForNewPlayer();

					Mixpanel.SendEvent("Facebook UserId changed", "previousFBId", previousFBId, "newFBId", UserId);

					ContinueLogin();
				}

				// Runs right after the push starts, not after it finishes, so the gift dialog can
				// appear while the throbber is still up.
				ProcessAnyPendingGift();

				PreviousFBId = UserId;
			}
			else
			{
				UIUtils.ShowServerError("Error connecting with database");
			}
		});

		// Monitoring starts at once and does not wait for the database callback.
		SocialManager.Instance.StartMonitoring();
	}

	/// <summary>
	/// Same flow as the merge path of HandleLoginSuccessful, but without the friends fetch: the map
	/// is queried once the push completes.
	/// </summary>
	private void ConnectAnonymously()
	{
		SocialManager.Instance.ConnectToDatabase(delegate(bool isSuccessful)
		{
			if (isSuccessful)
			{
				NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);
				PushOfflineScoresToServer(delegate
				{
					NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);
					MapViewManager.Instance.QueryServer();
				});

				ProcessAnyPendingGift();
			}
			else
			{
				UIUtils.ShowServerError("Error connecting with database anonymously");
			}
		});

		SocialManager.Instance.StartMonitoring();
	}

	/// <summary>
	/// The amount is consumed when read, so each gift is credited and shown once. A zero or
	/// negative amount does nothing.
	/// </summary>
	private static void ProcessAnyPendingGift()
	{
		int giftAmount = SocialManager.Instance.GetAndConsumePendingGiftAmount();
		if (giftAmount > 0)
		{
			VirtualCurrency.IncrementBy(giftAmount);

			ModalDialogInfo info = new ModalDialogInfo("virtualCurrencyGift.title", string.Format(Localization.Get("virtualCurrencyGift.text"), giftAmount));
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);

			Mixpanel.SendEvent("Received Currency Gift", "giftAmount", giftAmount);
		}
	}

	private void ContinueLogin()
	{
		// FB_LoggedIn is posted only after the friends list returns. The list value itself is
		// ignored here.
		SocialManager.Instance.GetFriendsUsingApp(delegate(string friends)
		{
			NotificationCenter.Post(NotificationType.FB_LoggedIn);
			MapViewManager.Instance.QueryServer();
		});
	}

	private void OnGameStart(Notification note)
	{
		// The post id persists across sessions, so polling resumes for a help post shared earlier.
		if (!string.IsNullOrEmpty(AskForHelpPostId))
		{
			_isListeningForComments = true;
			StartCoroutine(ListenForCommentsCoroutine());
		}
	}

	private void OnGameWon(Notification note)
	{
		// Multiplayer wins log no level event and submit no score.
		if (MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
		{
			return;
		}

		// Levels are reported one-based, e.g. CurrentLevelIndex 4 gives fb_level 5.
		int levelNumber = LevelLauncher.Instance.CurrentLevelIndex + 1;
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["fb_level"] = levelNumber;
		
		FB.LogAppEvent("fb_mobile_level_achieved", null, parameters);
		
		SubmitScore();
	}

	private void OnGameOver(Notification note)
	{
		// Every finished game ends comment polling, and clearing the post id also stops
		// OnGameStart from restarting it.
		AskForHelpPostId = null;
		_isListeningForComments = false;
	}

	private void OnFinishedTutorial(Notification note)
	{
		int levelNumber = LevelLauncher.Instance.CurrentLevelIndex + 1;
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["fb_level"] = levelNumber;
		
		FB.LogAppEvent("fb_mobile_tutorial_completion", null, parameters);
	}

	private void OnChangedLanguage(Notification note)
	{
		GameDatabaseManager.Instance.UpdateLanguage(SocialManager.Instance.ServerUserId, Localization.language, null);
	}

	/// <summary>
	/// Endless mode reports the round reached, and other modes report StatsManager's score. Replay
	/// data is always empty from this path.
	/// </summary>
	public void SubmitScore()
	{
		int leaderboardId = LevelLauncher.Instance.currentLeaderboardId;

		int score;
		if (EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			score = EndlessModeManager.Instance.RoundNumber;
		}
		else
		{
			score = StatsManager.GetScore();
		}

		string replayData = string.Empty;

		SubmitScore(leaderboardId, score, replayData);
	}

	/// <summary>
	/// Runs three independent steps: log in again if a Facebook session is expected, make the
	/// one-time first connect, and push offline scores on every change while online with a server
	/// user id.
	/// </summary>
	private void OnConnectivityChange(Notification note)
	{
		if (ConnectivityPollManager.HasInternet && _fbInitialised && !IsLoggedIn() && HasConnectedToFacebookInLastSession)
		{
			LogIn();
		}

		if (IsLoggedIn())
		{
			// Came back from offline with FB
			if (_isFirstConnectivityChangeToConnected)
			{
				_isFirstConnectivityChangeToConnected = false;
				HandleLoginSuccessful();
			}
		}
		else if (ConnectivityPollManager.HasInternet && _isFirstConnectivityChangeToConnected)
		{
			_isFirstConnectivityChangeToConnected = false;
			ConnectAnonymously();
		}

		// If we have internet and have registered the user on the DB (doesn't matter if it was anonymously or with FB)
		if (ConnectivityPollManager.HasInternet && !string.IsNullOrEmpty(SocialManager.Instance.ServerUserId))
		{
			MapViewManager.Instance.StartSyncIndicator();
			PushOfflineScoresToServer(delegate {
				MapViewManager.Instance.StopSyncIndicator();
			});
		}
	}

	/// <summary>
	/// onComplete is always invoked exactly once, whether the device is offline, has nothing to
	/// send, or the server replies with success or failure, and it must not be null. Example:
	/// scores 150 on leaderboard 2 and 90 on leaderboard 5 give "150,90" and "2,5".
	/// </summary>
	public void PushOfflineScoresToServer(Action onComplete)
	{
		if (!ConnectivityPollManager.HasInternet)
		{
			onComplete();
			return;
		}

		StringBuilder scoresStringBuilder = new StringBuilder();
		StringBuilder leaderboardIdsStringBuilder = new StringBuilder();
		List<int> leaderboardIds = new List<int>();

		int numEntries = 0;
		for (int i=0; i < GameConstants.NUM_OF_NODES; i++)
		{
			// The leaderboard id is simply the node index, from 0 to NUM_OF_NODES-1.
			int leaderboardId = i;
			leaderboardIds.Add(leaderboardId);

			int score = GetCurrentOfflineScore(leaderboardId);
			// A score of 0 means nothing is stored, so that leaderboard is left out of both lists.
			if (score > 0)
			{
				// The separator is written to both builders together so that positions in the two
				// lists keep matching.
				if (scoresStringBuilder.Length > 0)
				{
					scoresStringBuilder.Append(",");
					leaderboardIdsStringBuilder.Append(",");
				}

				numEntries++;

				scoresStringBuilder.Append(score);

				leaderboardIdsStringBuilder.Append(leaderboardId.ToString());
			}
		}

		// When nothing is stored, no request is sent.
		if (scoresStringBuilder.Length > 0)
		{
			GameDatabaseManager.Instance.ReportOfflineScores(SocialManager.Instance.ServerUserId, scoresStringBuilder.ToString(), leaderboardIdsStringBuilder.ToString(), delegate(bool isSuccessful)
			{
				if (isSuccessful)
				{
					// Clear out all the offline scores that we just sent
					for (int i=0; i < leaderboardIds.Count; i++)
					{
						int leaderboardId = leaderboardIds[i];

						AVPrefs.DeleteKey(OFFLINE_SCORE_KEY_PREFIX + leaderboardId.ToString());
						AVPrefs.DeleteKey(OFFLINE_REPLAY_DATA_KEY_PREFIX + leaderboardId.ToString());
					}
				}

				// On failure the keys remain and are retried on the next push.
				onComplete();
			});
		}
		else
		{
			onComplete();
		}
	}

	/// <summary>
	/// Equal scores are still sent. Example: best 300 with score 250 returns onComplete(true) and
	/// sends nothing, unless forceSubmit is set. onComplete reflects only the database result, and
	/// the social report's outcome is ignored.
	/// </summary>
	public void SubmitScore(int leaderboardId, int score, string replayData, Action<bool> onComplete = null, bool forceSubmit = false)
	{
		// Only submit score if it's not lower than the player's previous best score for that level
		int oldScore = StatsManager.GetBestScoreForLeaderBoard(leaderboardId);
		if (!forceSubmit && score < oldScore)
		{
			if (onComplete != null)
			{
				onComplete(true);
			}
			return;
		}

		GameDatabaseManager.Instance.ReportScore(SocialManager.Instance.ServerUserId, score, leaderboardId, replayData, delegate(bool isGameDatabaseScoreSubmitSuccessful)
		{
			if (isGameDatabaseScoreSubmitSuccessful)
			{
				SocialManager.Instance.ReportScore(score, delegate(bool isSocialManagerScoreSubmitSuccessful)
				{
				});
			}
			else
			{
				// A failed database report is queued locally for PushOfflineScoresToServer.
				SaveOfflineScore(leaderboardId, score, replayData);
			}

			if (onComplete != null)
			{
				onComplete(isGameDatabaseScoreSubmitSuccessful);
			}
		});
	}

	/// <summary>
	/// Keeps only the highest pending score for each leaderboard, and replay data is replaced with
	/// it. Example: stored 200 with new 180 leaves 200 and its replay data.
	/// </summary>
	public void SaveOfflineScore(int leaderboardId, int score, string replayData)
	{
		string offlineScoreKey = OFFLINE_SCORE_KEY_PREFIX + leaderboardId.ToString();
		string offlineReplayDataKey = OFFLINE_REPLAY_DATA_KEY_PREFIX + leaderboardId.ToString();

		if (score > GetCurrentOfflineScore(leaderboardId))
		{
			AVPrefs.SetInt(offlineScoreKey, score);
			AVPrefs.SetString(offlineReplayDataKey, replayData);
			AVPrefs.Save();
		}
	}
	
	private int GetCurrentOfflineScore(int leaderboardId)
	{
		// Returns 0 when no key exists, which the push treats as nothing pending.
		return AVPrefs.GetInt(OFFLINE_SCORE_KEY_PREFIX + leaderboardId.ToString(), 0);
	}

	/// <summary>
	/// Show and hide are only notifications and nothing here counts them, so every show needs its
	/// own hide.
	/// </summary>
	private void ShowProgressIndicator()
	{
		NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);
	}

	private void HideProgressIndicator()
	{
		NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);
	}
	
	private void ShowDialog(string titleKey, string textKey)
	{
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo(titleKey, textKey, "button.ok"));
	}

	/// <summary>
	/// Stored as 1 or 0. It decides whether startup and reconnects log in to Facebook again or
	/// connect anonymously.
	/// </summary>
	public static bool HasConnectedToFacebookInLastSession
	{
		get
		{
			return AVPrefs.GetInt("HasConnectedToFacebookInLastSession", 0) == 1;
		}
		set
		{
			AVPrefs.SetInt("HasConnectedToFacebookInLastSession", value ? 1 : 0);
			AVPrefs.Save();
		}
	}

	public bool CanSendInviteRequest()
	{
		// Counts per item name per day through PlayerPrefsUtils. The maximums come from
		// LeanplumWrapper.
		return PlayerPrefsUtils.GetTimesDoneTodayForItem("Invites") < LeanplumWrapper.Instance.MaxInviteRequests;
	}

	public void IncrementInviteRequestsSentToday()
	{
		PlayerPrefsUtils.IncrementTimesDoneTodayForItem("Invites");
	}

	public bool CanSendLifeRequest()
	{
		return PlayerPrefsUtils.GetTimesDoneTodayForItem("Lives") < LeanplumWrapper.Instance.MaxLifeRequests;
	}

	public void IncrementLifeRequestsSentToday()
	{
		PlayerPrefsUtils.IncrementTimesDoneTodayForItem("Lives");
	}

	public bool CanSendTicketRequest()
	{
		return PlayerPrefsUtils.GetTimesDoneTodayForItem("Tickets") < LeanplumWrapper.Instance.MaxTicketRequests;
	}

	public void IncrementTicketRequestsSentToday()
	{
		PlayerPrefsUtils.IncrementTimesDoneTodayForItem("Tickets");
	}

	public void ShowRequestsLimitReached()
	{
		ModalDialogInfo info = new ModalDialogInfo("requestsLimitReached.title", "requestsLimitReached.text");
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
	}

	public string LastUserId
	{
		get
		{
			// Falls back to the current token's id when no stored id exists, and gives null if
			// there is neither.
			return AVPrefs.GetString("LastFacebookUserId", UserId);
		}
	}

	/// <summary>
	/// Each call overwrites by key in both directions, so the newest pairing wins.
	/// </summary>
	public void MapFacebookIdToServerId(string facebookId, string serverUserId)
	{
		_friendIdsToServerUserIds[facebookId] = serverUserId;
		_serverUserIdsToFriendIds[serverUserId] = facebookId;
	}

	public string GetServerIdFromFacebookId(string facebookId)
	{
		string serverUserId = null;
		// Unknown ids return null, while a null key throws ArgumentNullException from the
		// Dictionary.
		_friendIdsToServerUserIds.TryGetValue(facebookId, out serverUserId);
		return serverUserId;
	}

	public string GetFacebookIdFromServerId(string serverUserId)
	{
		string facebookId = null;
		_serverUserIdsToFriendIds.TryGetValue(serverUserId, out facebookId);
		return facebookId;
	}

	public bool IsServerUserIdAFriend(string serverUserId)
	{
		return _serverUserIdsToFriendIds.ContainsKey(serverUserId);
	}

	/// <summary>
	/// Without a session the login prompt is shown. Without publish permission a listener is queued
	/// that retries the whole share after the grant, re-running both checks. Otherwise the PNG is
	/// posted to me/photos as multipart "image" with the caption in "name", and onComplete gets the
	/// Graph result.
	/// </summary>
	public void ShareScreenshot(byte[] screenshot, string text, FacebookDelegate<IGraphResult> onComplete)
	{
		if (!IsLoggedIn())
		{
			ShowFacebookLoginRequired();
			return;
		}

		if (!HasPublishPermissions())
		{
			// A share still waiting from an earlier attempt is dropped, so a grant posts only this one.
			NotificationCenter.RemoveListener(_pendingPublishPermissionsListener, NotificationType.GotPublishPermissions);

			// Declared as null first so the delegate can refer to itself and remove itself after
			// firing once.
			NotificationCenter.OnNotificationDelegate onGotPublishPermissions = null;
			onGotPublishPermissions = delegate(Notification note)
			{
				NotificationCenter.RemoveListener(onGotPublishPermissions, NotificationType.GotPublishPermissions);
				ShareScreenshot(screenshot, text, onComplete);
			};
			_pendingPublishPermissionsListener = onGotPublishPermissions;
			NotificationCenter.AddListener(onGotPublishPermissions, NotificationType.GotPublishPermissions);

			ShowPublishPermissionsRequired();
			return;
		}

		WWWForm wwwForm = new WWWForm();
		wwwForm.AddBinaryData("image", screenshot, "Screenshot.png");
		wwwForm.AddField("name", text);
		
		FB.API("me/photos", HttpMethod.POST, onComplete, wwwForm);
	}

	public void OnSharedScreenshot(IGraphResult result)
	{
		ModalDialogInfo info;
		// Any non-empty Error counts as a failure, and the error is logged with the analytics
		// event.
		if (!string.IsNullOrEmpty(result.Error))
		{
			Mixpanel.SendEvent("Shared screenshot", "result", "error", "error", result.Error);
			info = new ModalDialogInfo("facebook.share.error.title", "facebook.share.error.text");
		}
		else
		{
			Mixpanel.SendEvent("Shared screenshot", "result", "success");
			info = new ModalDialogInfo("facebook.share.success.title", "facebook.share.success.text");
		}

		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
	}

	/// <summary>
	/// On success with an "id" in the result, the post id is stored persistently and polling starts
	/// unless it is already running. Polling then lasts until a game ends.
	/// </summary>
	public void OnSharedScreenshotAndListenForPosts(IGraphResult result)
	{
		ModalDialogInfo info;
		if (!string.IsNullOrEmpty(result.Error))
		{
			Mixpanel.SendEvent("Shared screenshot", "result", "error", "error", result.Error);
			info = new ModalDialogInfo("facebook.share.error.title", "facebook.share.error.text");
		}
		else
		{
			Mixpanel.SendEvent("Shared screenshot", "result", "success");
			info = new ModalDialogInfo("facebook.share.success.title", "facebook.shareScreenshotAndListenForPosts.success.text");

			// Save post Id and start listening for comments on the post
			IDictionary<string, object> dict = result.ResultDictionary;
			if (dict.ContainsKey("id"))
			{
				AskForHelpPostId = (string)dict["id"];

				if (!_isListeningForComments)
				{
					_isListeningForComments = true;
					StartCoroutine(ListenForCommentsCoroutine());
				}
			}
		}

		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
	}

	/// <summary>
	/// Each loop waits 5 seconds and then requests the post's comments. Replies arrive
	/// asynchronously in OnGotPostComments, so slow replies can overlap.
	/// </summary>
	private IEnumerator ListenForCommentsCoroutine()
	{
		while (_isListeningForComments)
		{
			yield return new WaitForSeconds(5);

			string postId = AskForHelpPostId;
			if (!string.IsNullOrEmpty(postId))
			{
				FB.API(postId + "/comments", HttpMethod.GET, OnGotPostComments);
			}
			else
			{
				// A cleared post id also clears the flag, so OnSharedScreenshotAndListenForPosts
				// can start a new loop later.
				_isListeningForComments = false;
				yield break;
			}
		}
	}

	/// <summary>
	/// Expects "data" to be a list of dictionaries, and entries without "id" are skipped. Only
	/// JustSeenComment marks comments as seen, so the same unseen comments are posted again every
	/// poll until they are marked.
	/// </summary>
	private void OnGotPostComments(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.Error))
		{
			return;
		}

		IDictionary<string, object> dict = result.ResultDictionary;
		if (!dict.ContainsKey("data"))
		{
			return;
		}

		List<object> comments = (List<object>)dict["data"];
		if (comments == null || comments.Count == 0)
		{
			return;
		}

		// Cleared only after a non-empty reply, so an error or an empty reply leaves the previous
		// set in place.
		_unseenComments.Clear();

		for (int i=0; i < comments.Count; i++)
		{
			Dictionary<string, object> commentInfo = (Dictionary<string, object>)comments[i];
			if (!commentInfo.ContainsKey("id"))
			{
				continue;
			}

			string commentId = (string)commentInfo["id"];
			if (!HasAlreadySeenComment(commentId) && !_unseenComments.ContainsKey(commentId))
			{
				_unseenComments[commentId] = new FacebookComment(commentInfo);
			}
		}

		if (_unseenComments.Count > 0)
		{
			Mixpanel.SendEvent("Shared screenshot", "result", "comments", "commentCount", _unseenComments.Count);
			NotificationCenter.Post(NotificationType.ShowFacebookComments, _unseenComments);
		}
	}

	private bool HasAlreadySeenComment(string commentId)
	{
		// One AVPrefs key per comment id, so the keys grow with every comment marked as seen.
		return AVPrefs.GetInt("hasSeenComment" + commentId, 0) == 1;
	}
	
	public void JustSeenComment(string commentId)
	{
		AVPrefs.SetInt("hasSeenComment" + commentId, 1);
		AVPrefs.Save();
	}

	public string AskForHelpPostId
	{
		get
		{
			// Persisted, so a help post survives restarts until OnGameOver clears it. It returns
			// null when unset.
			return AVPrefs.GetString("askForHelpPostId", null);
		}
		set
		{
			AVPrefs.SetString("askForHelpPostId", value);
			AVPrefs.Save();
		}
	}

	public static void AppInvite()
	{
		// Opens the SDK's mobile app invite dialog with a fixed app link and a fixed preview
		// image.
		FB.Mobile.AppInvite(
			new Uri("https://fb.me/APP_LINK_ID"),
			new Uri("https://cdn.example/ForFacebook/LevelImages/levelThumbnail.jpg")
		);
	}

    public static string UserId
    {
        get
        {
            // Returns null when no access token exists, which makes IsLoggedIn false.
            return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null;
        }
    }
}
