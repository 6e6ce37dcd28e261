/*
 * Runs two-player word matches over Photon against a Facebook friend, a random player found by the
 * server, or a local DecipherBot. The FSM built in InitializeFSM tracks the match phase; most
 * handlers read CurrentStateID before acting and call PerformTransition afterwards. Start launches
 * two coroutines that run for the object's lifetime: one polls the server every ten seconds for
 * friends' presence and pending invites, and one checks the connection every five seconds while
 * _checkForConnection is set. Local game notifications become cached room events through
 * SendEventAndCache. Incoming events reach OnRaisedEvent, which acts on them and usually removes
 * them from the room cache. A host goes Connect → OnJoinedLobby → CreateRoom → OnCreatedRoom →
 * OnJoinedRoom, and the match starts when AcceptedChallenge arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using Facebook.MiniJSON;
using ExitGames.Client.Photon;

public class MultiplayerManager : MonoBehaviour
{
	/// <summary>
	/// Returned by OpponentFacebookId and OpponentServerId when neither a friend nor a random
	/// opponent is set. PlayWithBot also passes it to SetOpponentNameFromFbId.
	/// </summary>
	public const string BOT_ID = "bot";
	/// <summary>
	/// Returned by OpponentFacebookId for a random opponent whose server id is known but whose
	/// Facebook id was not supplied.
	/// </summary>
	public const string UNKOWN_FACEBOOK_ID = "unknown";

	/// <summary>
	/// Shape of the online-status response that JsonReader.Deserialize fills in
	/// UpdateOnlineStatusCoroutine, so the field names must match the JSON keys.
	/// </summary>
	private class UpdateOnlineStatusResponseJsonDataStructure
	{
		public List<MultiplayerChallengeJsonDataStructure> invites;
		public List<FriendOnlineStatusJsonDataStructure> friendsStatus;
	}

	/// <summary>
	/// One pending server invite. data holds the Photon room name, which ShowChallenge splits on
	/// '_' using the layout built in CreateRoom. CheckForChallenges compares age with
	/// WAIT_PLAYER_ACCEPT_TIMEOUT to drop stale invites.
	/// </summary>
	private class MultiplayerChallengeJsonDataStructure
	{
		public string id;
		public string opponentId;
		public string opponentFacebookId;
		public string data;
		public long age;
	}

	/// <summary>
	/// A friend's presence entry. Instances are stored in _previousOnlineFriendsList and looked up
	/// there through the Equals override below.
	/// </summary>
	public class FriendOnlineStatusJsonDataStructure
	{
		public string id;
		public string facebookId;
		public bool isOnline;
		public string language;

		/// <summary>
		/// Two entries match when facebookId, isOnline and language all match, and id is ignored.
		/// Because isOnline is part of equality, an online entry and an offline entry for the same
		/// friend never compare equal.
		/// </summary>
		public override bool Equals (object obj)
		{
			if(!(obj is FriendOnlineStatusJsonDataStructure))
				return false;

			if(obj == this)
				return true;

			FriendOnlineStatusJsonDataStructure otherOnlineStatus = (FriendOnlineStatusJsonDataStructure)obj;
			return otherOnlineStatus.facebookId.Equals(facebookId) && otherOnlineStatus.isOnline == isOnline && otherOnlineStatus.language.Equals(language);
		}

		/// <summary>
		/// Hashes on facebookId alone, so entries that Equals treats as equal share a hash. Without
		/// a facebookId it falls back to the reference hash.
		/// </summary>
		public override int GetHashCode ()
		{
			if(facebookId == null)
				return base.GetHashCode();
			return facebookId.GetHashCode();
		}
	}

	/// <summary>
	/// Pause between polls in UpdateOnlineStatusCoroutine. The wait starts after the previous
	/// request has completed, so the real period is this value plus the request time.
	/// </summary>
	private const float UPDATE_ONLINE_STATUS_DELAY = 10.0f; // Every 10 seconds
	/// <summary>
	/// Seconds OnPhotonPlayerDisconnected gives a dropped opponent to come back before the drop is
	/// treated as a forfeit. The value is also formatted into the dialog text.
	/// </summary>
	public const float WAIT_PLAYER_REJOIN_TIMEOUT = 50.0f;
	/// <summary>
	/// Seconds a host waits for the challenged player to join (ContinueLaunchingMultiplayerLevel).
	/// CheckForChallenges uses it as the maximum age of an invite that is still shown.
	/// </summary>
	private const float WAIT_PLAYER_ACCEPT_TIMEOUT = 60.0f;
	/// <summary>
	/// Seconds the accepting player is given to join the host's room after launching the level,
	/// before error code 3 is shown.
	/// </summary>
	private const float WAIT_JOIN_ROOM_TIMEOUT = 20.0f;
	/// <summary>
	/// Room size. CanPlay requires exactly this many players in the room.
	/// </summary>
	private const int MAX_PLAYERS = 2;

	/// <summary>
	/// Error codes formatted into the localized error text by ShowConnectionErrorAndGoBacktoLobby.
	/// They only label which step failed.
	/// </summary>
	private const int ERROR_CREATING_ROOM = 1;
	private const int ERROR_JOINING_ROOM = 2;
	private const int ERROR_JOINING_ROOM_TIMEOUT = 3;
	private const int ERROR_CREATING_CHALLENGE = 4;
	public const int ERROR_DISCONNECTED_FROM_INTERNET = 5;

	/// <summary>
	/// AVPrefs key holding a comma-joined list of room names already joined. Start clears it and
	/// OnJoinedRoom appends to it, so the list covers one app session.
	/// </summary>
	private const string ALREADY_JOINED_ROOM_IDS_PPREFKEY = "AlreadyJoinedRoomIds";

	/// <summary>
	/// IsMultiplayerEnabled turns true once StatsManager reports at least this many completed
	/// levels.
	/// </summary>
	public const int LEVEL_NUMBER_WHEN_TO_ENABLE = 5;
	/// <summary>
	/// Seconds required between two forfeit dialogs, checked against _lastForfeitDialogTime in both
	/// OnGameLost and OtherPlayerForfeited. Repeated loss or forfeit signals inside this window
	/// show at most one dialog.
	/// </summary>
	private const int MIN_TIME_BETWEEN_FORFEIT_DIALOGS = 20;

	/// <summary>
	/// Mode byte written into the room name by CreateRoom. Decipher (0) is the only member.
	/// </summary>
	private enum MultiplayerMode
	{
		Decipher
	}

	/// <summary>
	/// Photon event codes. RaiseEvent casts each member to its event byte, so reordering the
	/// members changes the codes that both clients must agree on.
	/// </summary>
	public enum MultiplayerGameEvent
	{
		Forfeit,
		OtherPlayerWon,
		DecipherWord,
		LevelObjectiveUpdate,
		ScoreUpdate,
		DecipheredWordIncorrectly,
		DecipheredWordCorrectly,
		AcceptedChallenge,
		RejectedChallenge,
		DifferentLanguagesAbort
	}

	/// <summary>
	/// Match phases held by _fsm. The allowed moves between them are declared in InitializeFSM.
	/// </summary>
	public enum MultiplayerGameState
	{
		NULL,
		NotPlaying,
		WaitingForCreationOfRoom,
		WaitingForOtherPlayerToJoin,
		ConfirmingInterest,
		JoiningRoom,
		Playing,
		PlayingAndMyTurnToSendWord,
		WaitingToSendWord,
		Deciphering,
		ViewingGameOverScreen,
		RejectingChallenge
	}

	/// <summary>
	/// Inputs to _fsm. Each state in InitializeFSM lists which of these it accepts and where each
	/// one leads.
	/// </summary>
	private enum MultiplayerGameTransition
	{
		NULL,
		PlayWithBot,
		RequestedCreationOfRoom,
		ChallengedPlayer,
		ReceivedChallenge,
		OtherPlayerJoined,
		Joined,
		ConfirmedInterest,
		Cancelled,
		Lost,
		Won,
		WaitForWordToSend,
		WordInvalid,
		SentWord,
		ReceivedWord,
		DecipheredWord,
		FinishedViewingGameOverScreen,
		RejectedChallenge,
		OtherPlayerForfeited
	}

	#region SingletonBoilerPlate
	/// <summary>
	/// Singleton reference. Awake sets it, and Instance falls back to a scene search if it is read
	/// before any Awake has run.
	/// </summary>
	static protected MultiplayerManager _instance = null;
	
	static public MultiplayerManager Instance
	{
		get
		{
			if(_instance == null) 
			{
				_instance = FindObjectOfType(typeof(MultiplayerManager)) as MultiplayerManager;
				
				if(_instance == null)
				{
					Debug.LogError("No gameObject with MultiplayerManager component exists. Make sure to create a gameObject with MultiplayerManager component");
				}
			}
			return _instance;
		}
	}
	 
	/// <summary>
	/// Keeps one manager across scene loads. A second copy destroys its own GameObject and returns
	/// before Init, so only the first instance builds the FSM.
	/// </summary>
	void Awake()
	{
		if(_instance != null && _instance != this) 
		{
			Debug.LogWarning("MultiplayerManager instance already exists on another gameObject. Destroying this gameObject "+gameObject.name);
			Destroy(gameObject);
			return;
		} 
		
		_instance = this;
		
		// Keeps the FSM, the coroutines and the Photon callbacks alive through scene changes.
		DontDestroyOnLoad(gameObject);

		Init();
	}
	#endregion

	/// <summary>
	/// -1 means no level has been chosen. ShowLevelInfo picks a random level only while it is -1.
	/// ShowChallenge overwrites it from the room name, and GetRandomOnlinePlayerCoroutine sends it
	/// to the server when it is set.
	/// </summary>
	[System.NonSerialized][HideInInspector]
	public int selectedLevelIndex = -1;
	/// <summary>
	/// Word the local player most recently sent to the opponent, recorded in OnPreWordMatched.
	/// </summary>
	private string _lastWordSent = string.Empty;
	public MultiplayerStateHUD multiplayerStateHUD;
	public ObjectiveHudItem[] hudItems;
	public ScoreObjectiveHudItem scoreHudItem;
	/// <summary>
	/// Opponent's objective progress, one byte per objective index. OnUpdateObjectiveMultiplayerHUD
	/// writes it, and it is zeroed when a new match leaves NotPlaying. There are three slots, so
	/// indexes of 3 and above are dropped.
	/// </summary>
	private byte[] _opponentObjectivesValues = new byte[3];
	
	/// <summary>
	/// Shared by GetHashtableWithData, which clears it on each call. A returned table stays valid
	/// only until the next call.
	/// </summary>
	private ExitGames.Client.Photon.Hashtable _tempHashtable = new ExitGames.Client.Photon.Hashtable(1);
	/// <summary>
	/// Handle of the single pending timeout. StartTimeOutOperation replaces it and
	/// StopTimeOutOperation cancels it.
	/// </summary>
	private System.Collections.IEnumerator _timeOutOperationCoroutine;
	/// <summary>
	/// Opponent sources: _selectedFriend for a friend, the _randomOpponent fields for a random
	/// player, or _bot. ResetOpponent clears all of them, and OpponentFacebookId and
	/// OpponentServerId check them in order.
	/// </summary>
	private MultiplayerManager.FriendOnlineStatusJsonDataStructure _selectedFriend;
	private string _randomOpponentServerId = null;
	private string _randomOpponentFacebookId = null;
	/// <summary>
	/// Level reported by the server for the random opponent. Rematch reuses it as the upper bound
	/// when picking a level.
	/// </summary>
	private int _randomOpponentMaxLevel;
	private string _opponentName;
	/// <summary>
	/// Room from an accepted challenge. OnJoinedLobby joins it when no rejoin name is set, and
	/// OnJoinedRoom clears it once inside.
	/// </summary>
	private string _roomNameToJoin;
	/// <summary>
	/// Name of the room currently joined. After a reconnect, OnJoinedLobby rejoins this room before
	/// anything else. LeaveRoomAndDisconnectFromPhoton clears it.
	/// </summary>
	private string _roomNameToReJoinAfterDisconnection;
	private FSMSystem<MultiplayerGameTransition,MultiplayerGameState> _fsm;
	/// <summary>
	/// Non-null only during a bot match. A bot match never uses Photon and is driven each frame
	/// from Update.
	/// </summary>
	private DecipherBot _bot;

	/// <summary>
	/// Debug toggle from OnDebugView. When true, PlayWithRandomPlayer skips the server and plays
	/// the bot.
	/// </summary>
	private bool _forceBot = false;
	public static bool IsMultiplayerEnabled
	{
		get{return (StatsManager.NumOfLevelsCompleted >= LEVEL_NUMBER_WHEN_TO_ENABLE);}
	}

	/// <summary>
	/// Stored as 1 or 0 and defaults to 1 (available) when never set. The setter saves at once.
	/// </summary>
	public static bool IsSpecialOfferAvailable
	{
		get
		{return AVPrefs.GetInt("IsMultiplayerSpecialOfferAvailable",1) == 1;}
		set
		{AVPrefs.SetInt("IsMultiplayerSpecialOfferAvailable",value? 1:0);AVPrefs.Save();}
	}
	
	private bool _localPlayerHasWon;
	/// <summary>
	/// Gates ConnectionCheckerCoroutine. Connect sets it and LeaveRoomAndDisconnectFromPhoton
	/// clears it.
	/// </summary>
	private bool _checkForConnection = false;
	/// <summary>
	/// Events sent with AddToRoomCache are replayed by Photon to clients that join or rejoin later.
	/// The receiver removes them with the RemoveFromRoomCache option once it has handled them.
	/// </summary>
	private RaiseEventOptions _addToCacheOnServerOption = new RaiseEventOptions{CachingOption = EventCaching.AddToRoomCache};
	private RaiseEventOptions _removeFromCacheOnServerOption = new RaiseEventOptions{CachingOption = EventCaching.RemoveFromRoomCache};
	/// <summary>
	/// Friends seen online in earlier polls. UpdateFriendList compares the new poll with it to find
	/// newly online friends.
	/// </summary>
	private List<FriendOnlineStatusJsonDataStructure> _previousOnlineFriendsList = new List<FriendOnlineStatusJsonDataStructure>();
	/// <summary>
	/// Rebuilt on each poll with friends online now but not before. The same list object is posted
	/// and then refilled on the next poll.
	/// </summary>
	private List<FriendOnlineStatusJsonDataStructure> _newOnlineFriends = new List<FriendOnlineStatusJsonDataStructure>();
	/// <summary>
	/// Most recent poll result, sorted with online friends first.
	/// </summary>
	private List<FriendOnlineStatusJsonDataStructure> _cachedFriendsOnlineStatus;
	private int _opponentScore;
	/// <summary>
	/// Rejections made by the local player this session. From the second rejection on, a dialog
	/// offers to silence further challenges.
	/// </summary>
	private int _numOfRejectedChallenges = 0;
	/// <summary>
	/// Set false when the player accepts the silence dialog. After that, ShowChallenge ignores
	/// every invite until the app restarts.
	/// </summary>
	private bool _acceptChallenges = true;
	[System.NonSerialized][HideInInspector]
	public bool isSendingWordToOpponent;
	public UIToggle allowPowerupsToggle;

	public Texture2D phoenixAvatar;

	/// <summary>
	/// True only while in a room that holds both players. A host still waiting, or a room the
	/// opponent has left, fails the test.
	/// </summary>
	public bool CanPlay
	{
		get{return PhotonNetwork.room != null && PhotonNetwork.room.playerCount == MAX_PLAYERS;}
	}
	
	public string OpponentName
	{
		get{return _opponentName;}
	}
	
	/// <summary>
	/// Precedence: the friend's id, then the random opponent's Facebook id, then UNKOWN_FACEBOOK_ID
	/// for a random opponent with no Facebook id, else BOT_ID. For example, a server id "s1" with a
	/// null Facebook id gives UNKOWN_FACEBOOK_ID.
	/// </summary>
	public string OpponentFacebookId
	{
		get
		{
			if(_selectedFriend != null)
				return _selectedFriend.facebookId;
			if(_randomOpponentFacebookId != null)
				return _randomOpponentFacebookId;
			if(_randomOpponentServerId != null)
				return UNKOWN_FACEBOOK_ID;
			return BOT_ID;
		}
	}

	/// <summary>
	/// A friend's server id is looked up from its Facebook id. With no friend or random opponent
	/// set, this returns BOT_ID, and that value would then go into a room name built by
	/// OnJoinedLobby.
	/// </summary>
	public string OpponentServerId
	{
		get
		{
			if(_selectedFriend != null)
				return FacebookHelper.Instance.GetServerIdFromFacebookId(_selectedFriend.facebookId);
			if(_randomOpponentServerId != null)
				return _randomOpponentServerId;
			return BOT_ID;
		}
	}

	public string LastWordSent
	{
		get{return _lastWordSent;}
	}

	/// <summary>
	/// True in every FSM state except NotPlaying, including waiting, confirming and game-over
	/// states. The null check covers reads before Init.
	/// </summary>
	public bool IsPlayingAMultiplayerGame
	{
		get{return _fsm != null && _fsm.CurrentStateID != MultiplayerGameState.NotPlaying;}
	}

	public bool IsMyTurnToSendWord
	{
		get{return _fsm.CurrentStateID == MultiplayerGameState.PlayingAndMyTurnToSendWord;}
	}

	public MultiplayerGameState CurrentState
	{
		get{return _fsm.CurrentStateID;}
	}

	public bool LocalPlayerHasWon
	{
		get{return _localPlayerHasWon;}
	}

	public int OpponentScore
	{
		get{return _opponentScore;}
	}

	public List<FriendOnlineStatusJsonDataStructure> CachedFriendsOnlineStatus
	{
		get{return _cachedFriendsOnlineStatus;}
	}

	/// <summary>
	/// index must be 0, 1 or 2 to match the three slots of _opponentObjectivesValues.
	/// </summary>
	public byte GetOpponentObjectiveActualValue(int index)
	{
		return _opponentObjectivesValues[index];
	}

	private void Init()
	{
		InitializeFSM();
	}
	
	/// <summary>
	/// Clears the joined-room list at launch, so HasAlreadyJoinedRoom only sees rooms from this
	/// session. Listeners registered here are removed in OnDestroy.
	/// </summary>
	private void Start()
	{
		AVPrefs.SetString(ALREADY_JOINED_ROOM_IDS_PPREFKEY, string.Empty);
		AVPrefs.Save();
		
		StartCoroutine(UpdateOnlineStatusCoroutine());
		StartCoroutine(ConnectionCheckerCoroutine());
		
		// OnRaisedEvent receives every Photon custom event raised by the other player in the room.
		PhotonNetwork.OnEventCall += OnRaisedEvent;
		DebugViewManager.OnDebugView += OnDebugView;
		
		NotificationCenter.AddListener(OnLaunchMultiplayerLevel, NotificationType.LaunchMultiplayerLevel);
		NotificationCenter.AddListener(OnPreWordMatched, NotificationType.PreWordMatched);
		NotificationCenter.AddListener(OnWordDoesNotExist, NotificationType.WordDoesNotExist);
		NotificationCenter.AddListener(OnUpdateObjectiveHUD, NotificationType.UpdateObjectiveHUD);
		NotificationCenter.AddListener(OnUpdateObjectiveMultiplayerHUD, NotificationType.UpdateObjectiveMultiplayerHUD);
		NotificationCenter.AddListener(OnUpdatedScore, NotificationType.UpdatedScore);
		NotificationCenter.AddListener(OnObjectivesMet, NotificationType.ObjectivesMet);
		NotificationCenter.AddListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);
		NotificationCenter.AddListener(OnUpdateOtherPlayerScore, NotificationType.UpdateOtherPlayerScore);
		NotificationCenter.AddListener(OnChangedLanguage, NotificationType.ChangedLanguage);
	}

	/// <summary>
	/// Unsubscribing is skipped while the app is quitting.
	/// </summary>
	private void OnDestroy()
	{
		if(App.isQuitting)
		{
			return;
		}
		
		PhotonNetwork.OnEventCall -= OnRaisedEvent;
		DebugViewManager.OnDebugView -= OnDebugView;
		
		NotificationCenter.RemoveListener(OnLaunchMultiplayerLevel, NotificationType.LaunchMultiplayerLevel);
		NotificationCenter.RemoveListener(OnPreWordMatched, NotificationType.PreWordMatched);
		NotificationCenter.RemoveListener(OnWordDoesNotExist, NotificationType.WordDoesNotExist);
		NotificationCenter.RemoveListener(OnUpdateObjectiveHUD, NotificationType.UpdateObjectiveHUD);
		NotificationCenter.RemoveListener(OnUpdateObjectiveMultiplayerHUD, NotificationType.UpdateObjectiveMultiplayerHUD);
		NotificationCenter.RemoveListener(OnUpdatedScore, NotificationType.UpdatedScore);
		NotificationCenter.RemoveListener(OnObjectivesMet, NotificationType.ObjectivesMet);
		NotificationCenter.RemoveListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnViewingMap, NotificationType.ViewingMap);
		NotificationCenter.RemoveListener(OnUpdateOtherPlayerScore, NotificationType.UpdateOtherPlayerScore);
		NotificationCenter.RemoveListener(OnChangedLanguage, NotificationType.ChangedLanguage);
	}
	
	/// <summary>
	/// Steps the bot once per frame. Once the bot has completed the score objective and also every
	/// level objective, the local player loses and the bot stops. If any one objective is still
	/// open, the loop breaks and play goes on. For example, with two objectives and only the first
	/// done, the check stops at i=1.
	/// </summary>
	private void Update()
	{
		if(_bot != null && _bot.IsPlaying)
		{
			_bot.Update();

			if(scoreHudItem.HasOtherPlayerCompletedObjective())
			{
				bool localPlayerWon = true;
				// hudItems needs at least as many entries as the current level has objectives.
				int objectiveCount = TilePuzzleController.Instance.CurrentLevel.objectives.Length;
				for(int i=0;i<objectiveCount;++i)
				{
					if(! hudItems[i].HasOtherPlayerCompletedObjective())
					{
						localPlayerWon = false;
						break;
					}
				}
				
				if(localPlayerWon)
				{
					LostMatch();
					_bot.Stop();
				}
			}
		}
	}

	/// <summary>
	/// Drops the Photon connection when the app is paused. On resume it reconnects only if a match
	/// is in progress, and OnJoinedLobby then rejoins the room kept in
	/// _roomNameToReJoinAfterDisconnection.
	/// </summary>
	private void OnApplicationPause(bool isPaused)
	{
		if(isPaused)
		{
			if(PhotonNetwork.connected)
				PhotonNetwork.Disconnect();
		}
		else
		{
			if(IsPlayingAMultiplayerGame)
			{
				Connect();
			}
		}
	}

	/// <summary>
	/// Debug panel drawn through GUILayout. It posts a fake anagram, toggles _forceBot, and edits
	/// _forceRandomOpponentServerId.
	/// </summary>
	private void OnDebugView()
	{
		if(GUILayout.Button("Fake anagram"))
		{
			NotificationCenter.Post(NotificationType.ReceivedAnagram, "much");
		}

		if(GUILayout.Button("Force bot as random player: "+_forceBot))
		{
			_forceBot = !_forceBot;
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label("Forced Random Opponent Server Id");
		_forceRandomOpponentServerId = GUILayout.TextField(_forceRandomOpponentServerId);
		GUILayout.EndHorizontal();
	}

	private string _forceRandomOpponentServerId = "number";
	
	/// <summary>
	/// Runs when a multiplayer level is launched, and the branch depends on the role. An accepting
	/// player (JoiningRoom) connects with a join timeout. A bot match starts locally. A host facing
	/// an online friend or a random player connects, and OnJoinedLobby then creates the room. An
	/// offline friend cancels the launch and offers a Facebook invite instead.
	/// </summary>
	private void OnLaunchMultiplayerLevel(Notification note)
	{
		multiplayerStateHUD.SetAvatar(OpponentFacebookId, _opponentName);
		
		if(_fsm.CurrentStateID == MultiplayerGameState.JoiningRoom)
		{
			Connect();
			System.Action onCancel = CancelMultiplayerLevel;
			OperationInProgressDialogInfo info = new OperationInProgressDialogInfo("multiplayer.connecting","pleaseWait",onCancel, WAIT_JOIN_ROOM_TIMEOUT);
			NotificationCenter.Post(NotificationType.UI_ShowOperationInProgressDialog, info);
			// OnJoinedRoom stops this timer when the join succeeds. Otherwise error code 3 is
			// shown and the match is cancelled.
			StartTimeOutOperation(WAIT_JOIN_ROOM_TIMEOUT,
			                      () =>
			                      {
				ShowConnectionErrorAndGoBacktoLobby(ERROR_JOINING_ROOM_TIMEOUT);
			});
			
			NotificationCenter.Post(NotificationType.ForceShowObjectives);
		}
		else if(_bot != null)
		{
			NotificationCenter.Post(NotificationType.ForceShowObjectives);
			// PlayWithBot moves NotPlaying to WaitingForOtherPlayerToJoin. StartMultiplayerLevel's
			// OtherPlayerJoined then reaches PlayingAndMyTurnToSendWord, so these two calls must
			// keep this order.
			_fsm.PerformTransition(MultiplayerGameTransition.PlayWithBot);
			StartMultiplayerLevel();
			_bot.Start(this);
		}
		else if(_randomOpponentServerId != null || (_selectedFriend != null && _selectedFriend.isOnline))
		{
			System.Action onCancel = CancelMultiplayerLevel;
			OperationInProgressDialogInfo info = new OperationInProgressDialogInfo("multiplayer.connecting","pleaseWait",onCancel, WAIT_PLAYER_ACCEPT_TIMEOUT);
			NotificationCenter.Post(NotificationType.UI_ShowOperationInProgressDialog, info);

			// No timeout starts here. ContinueLaunchingMultiplayerLevel starts the accept timeout
			// after OnJoinedLobby has asked for the room.
			Connect();
		}
		else if(_selectedFriend != null && ! _selectedFriend.isOnline)
		{
			// Lets listeners undo the launch before the invite dialog appears.
			NotificationCenter.Post(NotificationType.MultiplayerCancelledConnect);
			
			NotificationType notificationType = NotificationType.UI_ShowModalDialog;
			ModalDialogInfo info = new ModalDialogInfo("multiplayer.sendInviteToOffLinePlayer.title",
			                                           string.Format(Localization.Get("multiplayer.sendInviteToOffLinePlayer.text"), _opponentName),
			                                           "button.ok",
			                                           null,() =>
			{
				System.Action<bool> onComplete = delegate(bool isSuccessful) 
				{
					if(isSuccessful)
						NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.inviteSent.title",
						                                                                                 string.Format(Localization.Get("multiplayer.inviteSent.text"), _opponentName),
						                                                                                 "button.ok",
						                                                                                 null,null,null));
					else
						NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.inviteNotSent.title",
						                                                                                 string.Format(Localization.Get("multiplayer.inviteNotSent.text"), _opponentName),
						                                                                                 "button.ok",
						                                                                                 null,null,null));
				};
				
				// The room id is "none" because no room exists yet. The request only carries the
				// level and the powerup choice.
				SendChallengeFBRequest(_selectedFriend.facebookId, "multiplayer", "none", onComplete);
			}, null); 
			NotificationCenter.Post(notificationType, info);
		}
	}

	/// <summary>
	/// Started after a room is requested. If the opponent has not joined within
	/// WAIT_PLAYER_ACCEPT_TIMEOUT seconds, the match is cancelled and a not-accepted dialog shows.
	/// OnPhotonPlayerConnected stops the timer when the opponent arrives.
	/// </summary>
	private void ContinueLaunchingMultiplayerLevel()
	{
		StartTimeOutOperation(WAIT_PLAYER_ACCEPT_TIMEOUT,
		                      () =>
		                      {
			CancelMultiplayerLevel();
			ModalDialogInfo info = new ModalDialogInfo("multiplayer.challengeRejected.title",
			                                                string.Format(Localization.Get("multiplayer.challengeNotAcceptedInTime.text"), _opponentName, WAIT_PLAYER_ACCEPT_TIMEOUT),
			                                                "button.ok",
			                                                null,null,null);
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		});
	}
	
	/// <summary>
	/// A matched word is sent to the opponent only in WaitingToSendWord, and in any other state it
	/// is ignored. The word is recorded, shown on the HUD as being deciphered by the other player,
	/// and the FSM moves to Playing.
	/// </summary>
	private void OnPreWordMatched(Notification note)
	{
		if(IsPlayingAMultiplayerGame == false)
			return;
		
		string wordMatched = (string)note.data;
		if(_fsm.CurrentStateID == MultiplayerGameState.WaitingToSendWord)
		{
			isSendingWordToOpponent = true;
			_lastWordSent = wordMatched;

			// Cached so that the opponent still gets the word after a rejoin. The opponent's
			// OnRaisedEvent removes it from the cache after handling it.
			SendEventAndCache(MultiplayerGameEvent.DecipherWord, GetHashtableWithData(wordMatched));

			multiplayerStateHUD.OtherPlayerIsDeciphering(wordMatched);

			_fsm.PerformTransition(MultiplayerGameTransition.SentWord);
		}
	}

	/// <summary>
	/// An invalid word returns the FSM to PlayingAndMyTurnToSendWord, so the player can choose
	/// again.
	/// </summary>
	private void OnWordDoesNotExist(Notification note)
	{
		if(IsPlayingAMultiplayerGame == false)
			return;

		if(_fsm.CurrentStateID == MultiplayerGameState.WaitingToSendWord)
		{
			_fsm.PerformTransition(MultiplayerGameTransition.WordInvalid);
		}
	}
	
	/// <summary>
	/// Sends the objective's encoded bytes keyed by its index string. The receiver ignores the key
	/// and posts the bytes, which OnUpdateObjectiveMultiplayerHUD reads as [slot, value].
	/// </summary>
	private void OnUpdateObjectiveHUD(Notification note)
	{
		if(IsPlayingAMultiplayerGame == false)
			return;

		LevelObjective levelObjective = (LevelObjective)note.data;
		SendEventAndCache(MultiplayerGameEvent.LevelObjectiveUpdate, GetHashtableWithData(levelObjective.EncodeForNetwork(), levelObjective.index.ToString()));
	}

	/// <summary>
	/// Needs at least two bytes: byte 0 is the slot and byte 1 the value. Null, short or
	/// out-of-range input is dropped. For example, {1, 7} stores 7 in slot 1, while {3, 7} is
	/// ignored.
	/// </summary>
	private void OnUpdateObjectiveMultiplayerHUD(Notification note)
	{
		byte[] objectiveValue = note.data as byte[];
		if(objectiveValue == null || objectiveValue.Length < 2 || objectiveValue[0] >= _opponentObjectivesValues.Length)
			return;
		_opponentObjectivesValues[objectiveValue[0]] = objectiveValue[1];
	}

	/// <summary>
	/// Sends the full current score each time rather than a change, so the receiver can simply
	/// overwrite its value.
	/// </summary>
	private void OnUpdatedScore(Notification note)
	{
		if(IsPlayingAMultiplayerGame == false)
			return;

		SendEventAndCache(MultiplayerGameEvent.ScoreUpdate, GetHashtableWithData(StatsManager.GetScore()));
	}

	/// <summary>
	/// The local player met the objectives first. This records the win, sends OtherPlayerWon (the
	/// opponent then calls LostMatch), stops any bot and leaves the room. Won is declared only by
	/// the PlayingAndMyTurnToSendWord, Playing and Deciphering states.
	/// </summary>
	private void OnObjectivesMet(Notification note)
	{
		if(IsPlayingAMultiplayerGame == false)
			return;

		_fsm.PerformTransition(MultiplayerGameTransition.Won);
		_localPlayerHasWon = true;
		SendEventAndCache(MultiplayerGameEvent.OtherPlayerWon);
		
		if(_bot != null)
			_bot.Stop();
		
		LeaveRoomAndDisconnectFromPhoton();
	}

	/// <summary>
	/// Ignored while a room is still being joined. Outside the game-over screen, and at most once
	/// per MIN_TIME_BETWEEN_FORFEIT_DIALOGS seconds, a loss counts as a forfeit: the FSM goes to
	/// Lost, Forfeit is sent, and a delayed dialog shows. Past the first check, the room is left
	/// and any bot stops whether or not the dialog branch ran.
	/// </summary>
	private void OnGameLost(Notification note)
	{
		if(IsPlayingAMultiplayerGame == false || _fsm.CurrentStateID == MultiplayerGameState.JoiningRoom)
			return;
		
		_localPlayerHasWon = false;

		if(_fsm.CurrentStateID != MultiplayerGameState.ViewingGameOverScreen &&
		   (Time.realtimeSinceStartup >= _lastForfeitDialogTime + MIN_TIME_BETWEEN_FORFEIT_DIALOGS))
		{
			_lastForfeitDialogTime = Time.realtimeSinceStartup;
			_fsm.PerformTransition(MultiplayerGameTransition.Lost);
			
			SendEventAndCache(MultiplayerGameEvent.Forfeit);
			
			// Closing the dialog moves the FSM from ViewingGameOverScreen back to NotPlaying.
			ShowYouForfeitDialog(() => { _fsm.PerformTransition(MultiplayerGameTransition.FinishedViewingGameOverScreen);});
		}
		LeaveRoomAndDisconnectFromPhoton();
		
		if(_bot != null)
			_bot.Stop();
	}
	
	/// <summary>
	/// Returning to the map also ends the game-over state, so the match closes even if no dialog
	/// callback has run.
	/// </summary>
	private void OnViewingMap(Notification note)
	{
		if(_fsm.CurrentStateID == MultiplayerGameState.ViewingGameOverScreen)
		{
			_fsm.PerformTransition(MultiplayerGameTransition.FinishedViewingGameOverScreen);
		}
	}
	
	/// <summary>
	/// note.data must be a boxed int. OnRaisedEvent posts it from the ScoreUpdate event.
	/// </summary>
	private void OnUpdateOtherPlayerScore(Notification note)
	{
		_opponentScore = (int)note.data;
	}

	/// <summary>
	/// Pushes the new language into the local Photon player's custom properties.
	/// </summary>
	private void OnChangedLanguage(Notification note)
	{
		UpdateLocalPlayerCustomProperties();
	}
	
	/// <summary>
	/// Clears every opponent source and stops a running bot before a new opponent is chosen. Any
	/// field left set would change what OpponentFacebookId and Rematch pick.
	/// </summary>
	private void ResetOpponent()
	{
		_opponentName = null;
		_selectedFriend = null;
		_randomOpponentServerId = null;
		_randomOpponentFacebookId = null;
		if(_bot != null)
		{
			_bot.Stop();
			_bot = null;
		}
	}

	public void PlayMultiplayerWithFriend(FriendOnlineStatusJsonDataStructure friendOnlineStatus)
	{
		MenuManager.Instance.selectOpponentDialog.Close();
		
		ResetOpponent();
		
		_selectedFriend = friendOnlineStatus;
		
		SetOpponentNameFromFbId(friendOnlineStatus.facebookId);
		// The friend's map level minus one becomes the upper bound for the random level pick in
		// ShowLevelInfo.
		ShowLevelInfo(MapViewManager.Instance.GetLevelNumberForFriendId(friendOnlineStatus.facebookId) -1 );
	}

	/// <summary>
	/// Asks the server for a random online player. No result falls back to the bot. A result who is
	/// a Facebook friend becomes a friend match with the local language assumed. Anyone else fills
	/// the random-opponent fields, and their level bounds the level pick.
	/// </summary>
	public void PlayWithRandomPlayer()
	{
		ResetOpponent();

		if(_forceBot)
		{
			StartCoroutine(DelayedPlayWithBotCoroutine());
		}
		else
		{
			GetRandomOnlinePlayer((string randomUserId, string randomFacebookId, int randomUserMaxLevel) =>
			                      {
				NotificationCenter.Post(NotificationType.UI_HideOperationInProgressDialog);
				
				if (randomUserId == null)
				{
					PlayWithBot();
				}
				else if (FacebookHelper.Instance.IsServerUserIdAFriend(randomUserId))
				{
					FriendOnlineStatusJsonDataStructure friendOnlineStatus = new FriendOnlineStatusJsonDataStructure();
					friendOnlineStatus.facebookId = FacebookHelper.Instance.GetFacebookIdFromServerId(randomUserId);
					friendOnlineStatus.id = randomUserId;
					friendOnlineStatus.isOnline = true;
					friendOnlineStatus.language = Localization.language;
					PlayMultiplayerWithFriend(friendOnlineStatus);
				}
				else
				{
					_randomOpponentMaxLevel = randomUserMaxLevel;
					_randomOpponentServerId = randomUserId;
					_randomOpponentFacebookId = randomFacebookId;
					// When no friend name matches "RANDOM", SetOpponentNameFromFbId falls back to
					// the localized random-opponent label.
					SetOpponentNameFromFbId("RANDOM");
					ShowLevelInfo(randomUserMaxLevel);
				}
			});
		}
	}

	/// <summary>
	/// Waits half a second, hides the progress dialog and starts a bot match. This is the _forceBot
	/// path.
	/// </summary>
	private IEnumerator DelayedPlayWithBotCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		NotificationCenter.Post(NotificationType.UI_HideOperationInProgressDialog);
		PlayWithBot();
	}
	
	/// <summary>
	/// In a bot match, the level is bounded by the local player's own last unlocked node.
	/// </summary>
	public void PlayWithBot()
	{
		ResetOpponent();
		
		SetOpponentNameFromFbId(BOT_ID);
		_bot = new DecipherBot();
		ShowLevelInfo(MapViewManager.Instance.LastUnlockedNodeIndex -1);
	}

	/// <summary>
	/// Reuses the current opponent fields. A random opponent keeps its recorded level, no friend
	/// means a new bot, and otherwise the friend's current map level applies. This method does not
	/// reset selectedLevelIndex, so ShowLevelInfo picks a new level only if it is -1 at that point.
	/// </summary>
	public void Rematch()
	{
		if(_randomOpponentServerId != null)
		{
			ShowLevelInfo(_randomOpponentMaxLevel);
		}
		else if(_selectedFriend == null)
		{
			PlayWithBot();
		}
		else
		{
			ShowLevelInfo(MapViewManager.Instance.GetLevelNumberForFriendId(OpponentFacebookId) -1);
		}
	}

	/// <summary>
	/// Reopens the level info screen after 0.65 s, giving the close started in ShowLevelInfo time
	/// to run.
	/// </summary>
	private IEnumerator DelayedShowLevelInfoCoroutine(int opponentLastWonLevelIndex)
	{
		yield return new WaitForSeconds(0.65f);
		ShowLevelInfo(opponentLastWonLevelIndex);
	}
	
	/// <summary>
	/// If the level info screen is open, it is closed and the call retried after a delay. A level
	/// is picked only while selectedLevelIndex is -1, uniformly from [0, min(opponent level, last
	/// unlocked - 1)), since integer Random.Range excludes the maximum. Example: opponent level 4
	/// and LastUnlockedNodeIndex 3 give highestValue 2 and a pick of 0 or 1. A bound of 0 gives 0.
	/// </summary>
	private void ShowLevelInfo(int opponentLastWonLevelIndex)
	{
		if(MenuManager.Instance.levelInfoScreen.gameObject.activeInHierarchy)
		{
			MenuManager.Instance.levelInfoScreen.GetComponent<Dialog>().ClosedByPlayerMsg();
			StartCoroutine(DelayedShowLevelInfoCoroutine(opponentLastWonLevelIndex));
			return;
		}
		// The host may change the powerup setting. ShowChallenge locks the toggle for the invited
		// player.
		allowPowerupsToggle.GetComponent<Collider>().enabled = true;
		if(selectedLevelIndex == -1)
		{
			int highestValue = Mathf.Max(0, MapViewManager.Instance.LastUnlockedNodeIndex - 1);
			selectedLevelIndex = Random.Range(0, Mathf.Max(0, Mathf.Min(opponentLastWonLevelIndex, highestValue)));
		}
		NotificationCenter.Post(NotificationType.SelectingLevelForMultiplayer, OpponentFacebookId);
		NotificationCenter.Post(NotificationType.UI_SelectedMapNode, MapViewManager.GetLeaderBoardIdForLevelIndex(selectedLevelIndex));
	}

	/// <summary>
	/// OtherPlayerJoined is declared only by WaitingForOtherPlayerToJoin, where it leads to
	/// PlayingAndMyTurnToSendWord. The progress dialog is then hidden and the level is played.
	/// </summary>
	private void StartMultiplayerLevel()
	{
		_fsm.PerformTransition(MultiplayerGameTransition.OtherPlayerJoined);
		NotificationCenter.Post(NotificationType.UI_HideOperationInProgressDialog);
		MenuManager.Instance.PlayLevel();
	}

	/// <summary>
	/// Invites are taken only when no match is in progress and the menu is at the main menu, the
	/// map, the game-over screen, or inside a level with no dialog open.
	/// </summary>
	public bool CanTakeChallenge()
	{
		return IsPlayingAMultiplayerGame == false && 
			(MenuManager.Instance.CurrentState == MenuManager.MenuState.MainMenu ||
			 MenuManager.Instance.CurrentState == MenuManager.MenuState.ViewingMap ||
			 MenuManager.Instance.CurrentState == MenuManager.MenuState.GameOver ||
			 (MenuManager.Instance.CurrentState == MenuManager.MenuState.Playing && Dialog.NumOfDialogs == 0));
	}

	/// <summary>
	/// Drops the invite if challenges are silenced, if the room is the one already being joined or
	/// rejoined, or if the room is in the joined-room list. Recording _roomNameToJoin first means
	/// later polls that return the same room are dropped too.
	/// </summary>
	private void ShowChallenge(string room, string opponentFbId)
	{
		if(_acceptChallenges == false)
			return;
		if(room == _roomNameToJoin || room == _roomNameToReJoinAfterDisconnection)
			return;
		if(HasAlreadyJoinedRoom(room))
			return;

		_roomNameToJoin = room;

		// Layout from CreateRoom is opponent_host_level_mode_powerups_suffix, so part 2 is the
		// level and part 4 the powerup flag. Example: "a_b_7_0_True_123" gives level 7 with
		// powerups on. A failed level parse leaves selectedLevelIndex at 0 and _roomNameToJoin
		// already set.
		string[] roomData = _roomNameToJoin.Split(new char[]{'_'});
		if(! int.TryParse(roomData[2], out selectedLevelIndex))
		{
			return;
		}

		bool powerupsAllowed;
		if(bool.TryParse(roomData[4], out powerupsAllowed))
			allowPowerupsToggle.value = powerupsAllowed;
		// The invited player sees, but cannot change, the powerup setting chosen by the host.
		allowPowerupsToggle.GetComponent<Collider>().enabled = false;

		_fsm.PerformTransition(MultiplayerGameTransition.ReceivedChallenge);
		SetOpponentNameFromFbId(opponentFbId);
		NotificationCenter.Post(NotificationType.ShowChallenge, new string[]{OpponentName, opponentFbId});
	}

	/// <summary>
	/// Accepting from inside a level refills a life and exits to the map. From the main menu or
	/// game over, the map is opened. On the map, the challenged level node is selected directly.
	/// When the level is then launched, OnLaunchMultiplayerLevel finds JoiningRoom and connects.
	/// Any other menu state reaches Debug.Break, which pauses the editor.
	/// </summary>
	public void OnChallengeAcceptedMsg()
	{
		bool shouldRecharge = (MenuManager.Instance.CurrentState == MenuManager.MenuState.Playing);
		if(shouldRecharge)
			LiveManager.Instance.RechargeLife();
		
		_fsm.PerformTransition(MultiplayerGameTransition.ConfirmedInterest);
		NotificationCenter.Post(NotificationType.SelectingLevelForMultiplayer, OpponentFacebookId);
		switch (MenuManager.Instance.CurrentState)
		{
			case MenuManager.MenuState.Playing:
				MenuManager.Instance.OnExitToMapClickedMsg();
				break;
			case MenuManager.MenuState.MainMenu:
			case MenuManager.MenuState.GameOver:
				NotificationCenter.Post(NotificationType.MenuTransition, MenuManager.MenuTransition.ViewMap);
				break;
			case MenuManager.MenuState.ViewingMap:
				NotificationCenter.Post(NotificationType.UI_SelectedMapNode, MapViewManager.GetLeaderBoardIdForLevelIndex(selectedLevelIndex));
				break;
			default:
				Debug.Break();
				break;
		}
	}

	/// <summary>
	/// Ignored when no human opponent is set or no match is pending. The rejecting player still
	/// connects: OnJoinedLobby joins the challenged room, and OnJoinedRoom in RejectingChallenge
	/// sends RejectedChallenge and leaves.
	/// </summary>
	public void OnChallengeRejectedMsg()
	{
		if((_selectedFriend == null && _randomOpponentServerId == null) || _fsm.CurrentStateID == MultiplayerGameState.NotPlaying)
			return;
		
		_fsm.PerformTransition(MultiplayerGameTransition.RejectedChallenge);
		Connect();

		_selectedFriend = null;

		_numOfRejectedChallenges++;
		// From the second rejection on, while challenges are still accepted, each rejection offers
		// to silence challenges. Its OK action sets _acceptChallenges to false.
		if(_acceptChallenges && _numOfRejectedChallenges >=2)
		{
			ModalDialogInfo info = new ModalDialogInfo("multiplayer.silenceChallenges.title",
			                                           "multiplayer.silenceChallenges.text",
			                                           "multiplayer.silenceChallenges.ok",
			                                           "multiplayer.silenceChallenges.cancel",
			                                           () => { _acceptChallenges = false; },
			                                           null);
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		}
	}

	/// <summary>
	/// Sends a Facebook app request to one friend. The data string carries type, level, mode 0, the
	/// powerup flag and the room id as comma-separated key=value pairs. onComplete gets whether
	/// FacebookHelper judged the result successful.
	/// </summary>
	private void SendChallengeFBRequest(string opponentFbId, string type, string roomId, System.Action<bool> onComplete)
	{
		string data = string.Format("type={0},level={1},mode={2},powerups={3},room={4}",type, selectedLevelIndex, 0, allowPowerupsToggle.value, roomId);
		
		Facebook.Unity.FacebookDelegate<Facebook.Unity.IAppRequestResult> facebookResult = delegate(Facebook.Unity.IAppRequestResult fbResult) {
			onComplete(FacebookHelper.IsFBRequestResultSuccessful(fbResult));
		};

		Facebook.Unity.FB.AppRequest(
			string.Format(Localization.Get("multiplayer.challengeRequest.text"),SocialManager.Instance.Name),
			new string[] { opponentFbId },
			null,
			null,
			null,
			data,
			Localization.Get("multiplayer.challengeRequest.title"),
			facebookResult
			);
	}
	
	/// <summary>
	/// Builds the match FSM, which posts every state change as MultiplayerGameChangedState. Host
	/// path: NotPlaying → WaitingForCreationOfRoom → WaitingForOtherPlayerToJoin →
	/// PlayingAndMyTurnToSendWord. Invited path: NotPlaying → ConfirmingInterest → JoiningRoom →
	/// PlayingAndMyTurnToSendWord, or → RejectingChallenge → NotPlaying. A bot match goes straight
	/// from NotPlaying to WaitingForOtherPlayerToJoin.
	/// </summary>
	private void InitializeFSM()
	{
		_fsm = new FSMSystem<MultiplayerGameTransition,MultiplayerGameState>("multiplayerGame",
		                                                                     newState => {
			NotificationCenter.Post(NotificationType.MultiplayerGameChangedState, newState);
		});
		
		#region NotPlaying State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> notPlaying = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.NotPlaying );
		
		notPlaying.AddTransition(MultiplayerGameTransition.PlayWithBot, MultiplayerGameState.WaitingForOtherPlayerToJoin);
		notPlaying.AddTransition(MultiplayerGameTransition.RequestedCreationOfRoom, MultiplayerGameState.WaitingForCreationOfRoom);
		notPlaying.AddTransition(MultiplayerGameTransition.ReceivedChallenge, MultiplayerGameState.ConfirmingInterest);
		
		// Starting any new match resets the opponent's objective bytes, the opponent's score and
		// the send flag, so values from the previous match are not shown.
		notPlaying.DoBeforeLeaving += () =>
		{
			for(int i=0;i<_opponentObjectivesValues.Length;++i)
				_opponentObjectivesValues[i] = 0;
			_opponentScore = 0;
			isSendingWordToOpponent = false;
		};
		
		_fsm.AddState(notPlaying);
		#endregion
		
		#region WaitingForCreationOfRoom State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> waitingForCreationOfRoom = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.WaitingForCreationOfRoom );
		
		waitingForCreationOfRoom.AddTransition(MultiplayerGameTransition.Cancelled, MultiplayerGameState.NotPlaying);
		waitingForCreationOfRoom.AddTransition(MultiplayerGameTransition.ChallengedPlayer, MultiplayerGameState.WaitingForOtherPlayerToJoin);
		
		_fsm.AddState(waitingForCreationOfRoom);
		#endregion
		
		#region WaitingForOtherPlayerToJoin State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> waitingForOtherPlayerToJoin = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.WaitingForOtherPlayerToJoin );
		
		waitingForOtherPlayerToJoin.AddTransition(MultiplayerGameTransition.Cancelled, MultiplayerGameState.NotPlaying);
		waitingForOtherPlayerToJoin.AddTransition(MultiplayerGameTransition.OtherPlayerJoined, MultiplayerGameState.PlayingAndMyTurnToSendWord);
		
		_fsm.AddState(waitingForOtherPlayerToJoin);
		#endregion
		
		#region ConfirmingInterest State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> confirmingInterest = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.ConfirmingInterest );
		
		confirmingInterest.AddTransition(MultiplayerGameTransition.ConfirmedInterest, MultiplayerGameState.JoiningRoom);
		confirmingInterest.AddTransition(MultiplayerGameTransition.RejectedChallenge, MultiplayerGameState.RejectingChallenge);
		
		_fsm.AddState(confirmingInterest);
		#endregion
		
		#region JoiningRoom State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> joiningRoom = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.JoiningRoom );
		
		joiningRoom.AddTransition(MultiplayerGameTransition.Joined, MultiplayerGameState.PlayingAndMyTurnToSendWord);
		joiningRoom.AddTransition(MultiplayerGameTransition.RejectedChallenge, MultiplayerGameState.RejectingChallenge);
		joiningRoom.AddTransition(MultiplayerGameTransition.Cancelled, MultiplayerGameState.NotPlaying);
		
		_fsm.AddState(joiningRoom);
		#endregion
		
		#region PlayingAndMyTurnToSendWord State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> playingAndMyTurnToSendWord = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.PlayingAndMyTurnToSendWord );
		
		// Turn loop: my turn → WaitingToSendWord → (SentWord) Playing → (ReceivedWord) Deciphering
		// → (DecipheredWord) my turn. WordInvalid returns to my turn. Won and Lost lead to the
		// game-over screen, and an opponent forfeit leads straight to NotPlaying.
		playingAndMyTurnToSendWord.AddTransition(MultiplayerGameTransition.WaitForWordToSend, MultiplayerGameState.WaitingToSendWord);
		playingAndMyTurnToSendWord.AddTransition(MultiplayerGameTransition.ReceivedWord, MultiplayerGameState.Deciphering);
		playingAndMyTurnToSendWord.AddTransition(MultiplayerGameTransition.Won, MultiplayerGameState.ViewingGameOverScreen);
		playingAndMyTurnToSendWord.AddTransition(MultiplayerGameTransition.Lost, MultiplayerGameState.ViewingGameOverScreen);
		playingAndMyTurnToSendWord.AddTransition(MultiplayerGameTransition.OtherPlayerForfeited, MultiplayerGameState.NotPlaying);
		playingAndMyTurnToSendWord.AddTransition(MultiplayerGameTransition.Cancelled, MultiplayerGameState.NotPlaying);
		
		// Each entry into the local player's turn updates the HUD and announces the turn change.
		playingAndMyTurnToSendWord.DoBeforeEntering = () =>
		{
			multiplayerStateHUD.SetPlayerTurn ( true );
			NotificationCenter.Post(NotificationType.MultiplayerPlayerTurnChanged);
		};
		
		_fsm.AddState(playingAndMyTurnToSendWord);
		#endregion
		
		#region WaitingToSendWord State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> waitingToSendWord = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.WaitingToSendWord );
		
		waitingToSendWord.AddTransition(MultiplayerGameTransition.WordInvalid, MultiplayerGameState.PlayingAndMyTurnToSendWord);
		waitingToSendWord.AddTransition(MultiplayerGameTransition.SentWord, MultiplayerGameState.Playing);
		
		_fsm.AddState(waitingToSendWord);
		#endregion
		
		#region Playing State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> playing = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.Playing );
		
		playing.AddTransition(MultiplayerGameTransition.ReceivedWord, MultiplayerGameState.Deciphering);
		playing.AddTransition(MultiplayerGameTransition.Won, MultiplayerGameState.ViewingGameOverScreen);
		playing.AddTransition(MultiplayerGameTransition.Lost, MultiplayerGameState.ViewingGameOverScreen);
		playing.AddTransition(MultiplayerGameTransition.OtherPlayerForfeited, MultiplayerGameState.NotPlaying);
		
		_fsm.AddState(playing);
		#endregion
		
		#region Deciphering State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> deciphering = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.Deciphering );
		
		deciphering.AddTransition(MultiplayerGameTransition.DecipheredWord, MultiplayerGameState.PlayingAndMyTurnToSendWord);
		deciphering.AddTransition(MultiplayerGameTransition.Won, MultiplayerGameState.ViewingGameOverScreen);
		deciphering.AddTransition(MultiplayerGameTransition.Lost, MultiplayerGameState.ViewingGameOverScreen);
		deciphering.AddTransition(MultiplayerGameTransition.OtherPlayerForfeited, MultiplayerGameState.NotPlaying);
		
		_fsm.AddState(deciphering);
		#endregion
		
		#region ViewingGameOverScreen State
		// An invite may arrive and be shown while the game-over screen is still up.
		FSMState<MultiplayerGameTransition,MultiplayerGameState> viewingGameOverScreen = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.ViewingGameOverScreen );
		
		viewingGameOverScreen.AddTransition(MultiplayerGameTransition.FinishedViewingGameOverScreen, MultiplayerGameState.NotPlaying);
		viewingGameOverScreen.AddTransition(MultiplayerGameTransition.ReceivedChallenge, MultiplayerGameState.ConfirmingInterest);
		
		_fsm.AddState(viewingGameOverScreen);
		#endregion
		
		#region RejectingChallenge State
		FSMState<MultiplayerGameTransition,MultiplayerGameState> rejectingChallenge = new FSMState<MultiplayerGameTransition, MultiplayerGameState>( MultiplayerGameState.RejectingChallenge );
		
		rejectingChallenge.AddTransition(MultiplayerGameTransition.Cancelled, MultiplayerGameState.NotPlaying);
		
		_fsm.AddState(rejectingChallenge);
		#endregion

		_fsm.isDebug = true;
	}
	
	#region Match making & Connection stuff

	/// <summary>
	/// Marks the connection as wanted for ConnectionCheckerCoroutine and sets the Photon user id to
	/// the server user id before connecting. Room handling continues in the OnJoinedLobby callback.
	/// </summary>
	private void Connect()
	{
		_checkForConnection = true;

		PhotonNetwork.AuthValues = new AuthenticationValues();
		PhotonNetwork.AuthValues.UserId = SocialManager.Instance.ServerUserId;
		PhotonNetwork.ConnectUsingSettings("1.0");
	}

	/// <summary>
	/// Moves the FSM to WaitingForCreationOfRoom before asking Photon, so OnCreatedRoom can tell a
	/// live request from one cancelled in the meantime. The name joins opponent id, own id, level,
	/// mode byte, powerup flag and a random 1–99999 suffix with '_'. Example: "o_s_7_0_True_4821".
	/// The return value says whether Photon accepted the request, not that the room exists.
	/// </summary>
	private bool CreateRoom(string opponentServerUserId, int levelIndex, MultiplayerMode mode, bool allowPowerups, out string roomId)
	{
		RoomOptions roomOptions = new RoomOptions();
		roomOptions.isOpen = true;
		roomOptions.isVisible = true;
		roomOptions.maxPlayers = (byte)MAX_PLAYERS;
		
		_fsm.PerformTransition(MultiplayerGameTransition.RequestedCreationOfRoom);
		roomId = string.Format("{0}_{1}_{2}_{3}_{4}_{5}", 
		                       opponentServerUserId,
		                       SocialManager.Instance.ServerUserId,
		                       levelIndex,
		                       (byte)mode,
		                       allowPowerups.ToString(),
		                       Random.Range(1, 100000));
		
		return PhotonNetwork.CreateRoom(roomId, roomOptions, null);
	}

	/// <summary>
	/// Forgets both room names, so the next lobby join creates a room instead of rejoining. It also
	/// stops the connection checks and any pending timeout.
	/// </summary>
	private void LeaveRoomAndDisconnectFromPhoton()
	{
		_roomNameToJoin = null;
		_roomNameToReJoinAfterDisconnection = null;
		
		_checkForConnection = false;
		
		StopTimeOutOperation();
		
		// Leaving and disconnecting run on the next frame. Events raised just before this call, as
		// in OnObjectivesMet and OnGameLost, are therefore issued while still in the room.
		StartCoroutine(DisconnectOnNextFrameCoroutine());
	}

	private IEnumerator DisconnectOnNextFrameCoroutine()
	{
		yield return null;
		
		PhotonNetwork.LeaveRoom();
		PhotonNetwork.Disconnect();
	}

	/// <summary>
	/// Substring test against the comma-joined list built in OnJoinedRoom.
	/// </summary>
	private bool HasAlreadyJoinedRoom(string roomId)
	{
		return AVPrefs.GetString(ALREADY_JOINED_ROOM_IDS_PPREFKEY, string.Empty).Contains(roomId);
	}
	
	private void GetRandomOnlinePlayer(System.Action<string,string,int> onCompleted)
	{
		StartCoroutine(GetRandomOnlinePlayerCoroutine(onCompleted));
	}

	/// <summary>
	/// Posts the local user id and, when a level is chosen, that level as leaderboardName. A result
	/// counts only with a non-empty "id" and a "level" string that parses as an int, while
	/// facebookId is optional. Any error or missing field ends in onCompleted(null, null, 0), which
	/// PlayWithRandomPlayer treats as a bot match.
	/// </summary>
	private IEnumerator GetRandomOnlinePlayerCoroutine(System.Action<string,string,int> onCompleted)
	{
		WWWForm form = new WWWForm();
		form.AddField("userId", SocialManager.Instance.ServerUserId);
		if (selectedLevelIndex != -1)
		{
			form.AddField("leaderboardName", selectedLevelIndex);
		}
		
		WWW www = new WWW("https://elb.wordgame-dev.example/SocialPlatform/DbScripts_2_15/GetRandomOnlinePlayer.php", form);
		
		yield return www;
		
		// A failed request falls through to the null callback at the end.
		if (www.error != null)
		{
		}
		else
		{
			Dictionary<string, object> response = (Dictionary<string, object>)Json.Deserialize(www.text);
			
			object userId = null;
			object userLevelAsString = null;
			int userLevel;
			
			if (response != null && response.TryGetValue("id", out userId) && response.TryGetValue("level", out userLevelAsString)
			    && userId != null && string.IsNullOrEmpty((string)userId) == false
			    && int.TryParse((string)userLevelAsString, out userLevel))
			{
				object facebookId = null;
				response.TryGetValue("facebookId", out facebookId);
				
				onCompleted((string)userId, (string)facebookId, userLevel);
				yield break;
			}
		}
		
		onCompleted(null, null, 0);
	}
	
	/// <summary>
	/// Polls only when no match is in progress and a server user id exists. The response refreshes
	/// friend presence and then delivers pending invites. A failed request is skipped until the
	/// next poll.
	/// </summary>
	private IEnumerator UpdateOnlineStatusCoroutine()
	{
		while(true)
		{
			if(IsPlayingAMultiplayerGame == false && string.IsNullOrEmpty(SocialManager.Instance.ServerUserId) == false)
			{
				WWWForm form = new WWWForm();
				form.AddField("userId", SocialManager.Instance.ServerUserId);
				form.AddField("friendIds", SocialManager.Instance.FriendIdsCSV);
				
				WWW www = new WWW("https://elb.wordgame-dev.example/SocialPlatform/DbScripts_2_15/UpdateOnlineStatus.php", form);
				yield return www;
				
				if (www.error == null)
				{
					UpdateOnlineStatusResponseJsonDataStructure data = JsonReader.Deserialize<UpdateOnlineStatusResponseJsonDataStructure>(www.text);
	
					UpdateFriendList(data.friendsStatus);
					CheckForChallenges(data.invites);
				}
			}
			
			yield return new WaitForSeconds(UPDATE_ONLINE_STATUS_DELAY);
		}
	}

	/// <summary>
	/// Upper-cases the friend's first name. An empty result falls back to the localized
	/// random-opponent label.
	/// </summary>
	private void SetOpponentNameFromFbId(string fbId)
	{
		_opponentName = SocialManager.Instance.GetFriendFirstNameForId(fbId).ToUpper();

		if(string.IsNullOrEmpty(_opponentName))
			_opponentName = Localization.Get("multiplayer.randomOpponent");
	}
	
	/// <summary>
	/// Only one timeout runs at a time, so starting a new one cancels the previous one.
	/// </summary>
	private void StartTimeOutOperation(float timeOut, System.Action onTimeOutAction)
	{
		StopTimeOutOperation();
		
		_timeOutOperationCoroutine = TimeOutOperationCoroutine(timeOut, onTimeOutAction);
		StartCoroutine(_timeOutOperationCoroutine);
	}
	
	/// <summary>
	/// Measures real time since startup, so Time.timeScale does not affect it. The deadline is
	/// checked once per frame.
	/// </summary>
	private IEnumerator TimeOutOperationCoroutine(float timeOut, System.Action onTimeOut)
	{
		float timeToContinue = Time.realtimeSinceStartup + timeOut;
		while(Time.realtimeSinceStartup < timeToContinue)
		{
			yield return null;
		}
		
		onTimeOut();
	}
	
	private void StopTimeOutOperation()
	{
		if(_timeOutOperationCoroutine != null)
		{
			StopCoroutine(_timeOutOperationCoroutine);
			_timeOutOperationCoroutine = null;
		}
	}
	
	/// <summary>
	/// Sent reliably and stored in the room cache, so a player who joins or rejoins later still
	/// receives it.
	/// </summary>
	public void SendEventAndCache(MultiplayerGameEvent e, ExitGames.Client.Photon.Hashtable content = null)
	{
		PhotonNetwork.RaiseEvent((byte)e, content, true, _addToCacheOnServerOption);
	}
	
	/// <summary>
	/// Called by the receiver after handling a cached event, so the event is not replayed on a
	/// later rejoin.
	/// </summary>
	public void RemoveEventFromCache(MultiplayerGameEvent e, ExitGames.Client.Photon.Hashtable content = null)
	{
		PhotonNetwork.RaiseEvent((byte)e, content, true, _removeFromCacheOnServerOption);
	}

	/// <summary>
	/// Reliable but not cached, so a client that joins later never receives it.
	/// </summary>
	public void SendEventButDoNotCache(MultiplayerGameEvent e, ExitGames.Client.Photon.Hashtable content = null)
	{
		PhotonNetwork.RaiseEvent((byte)e, content, true, RaiseEventOptions.Default);
	}
	
	/// <summary>
	/// Returns the shared _tempHashtable holding a single entry, keyed "data" unless another key is
	/// given.
	/// </summary>
	private ExitGames.Client.Photon.Hashtable GetHashtableWithData(object data, string key = "data")
	{
		_tempHashtable.Clear();
		
		_tempHashtable[key] = data;
		
		return _tempHashtable;
	}
	
	#endregion

	/// <summary>
	/// Every five seconds of real time while a connection is wanted, this reconnects if a match is
	/// in progress and the connection is down. It then updates the HUD's connection warning.
	/// </summary>
	private IEnumerator ConnectionCheckerCoroutine()
	{
		int connectedAndReadyMisfireCount = 0;
		while(true)
		{
			if(_checkForConnection)
			{
				if(PhotonNetwork.connectionState != ConnectionState.Connected && IsPlayingAMultiplayerGame)
				{
					Connect();
				}
				
				// Counts checks where Photon is connected but neither in a room nor ready. The
				// counter is cleared only when it reaches 2, which forces a disconnect and a new
				// Connect, so the two counted checks need not be in a row.
				if(PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.connectionStateDetailed != PeerState.Joined &&
				   PhotonNetwork.connectedAndReady == false)
				{
					connectedAndReadyMisfireCount++;
					if(connectedAndReadyMisfireCount == 2)
					{
						connectedAndReadyMisfireCount = 0;
						PhotonNetwork.Disconnect();
						Connect();
					}
				}

				// In a human match, the warning shows when disconnected or when the room lacks two
				// players. In a bot match, the warning is cleared.
				if(IsPlayingAMultiplayerGame)
				{
					bool showConnectionError = false;
					if(_bot == null)
					{
						showConnectionError = PhotonNetwork.connectionState != ConnectionState.Connected || ! CanPlay;
					}
					multiplayerStateHUD.ShowConnectionError ( showConnectionError );
				}
			}
			
			float timeToRecheck = Time.realtimeSinceStartup + 5.0f;
			while(Time.realtimeSinceStartup < timeToRecheck)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Starts at 0, so the rate limit also applies during the first
	/// MIN_TIME_BETWEEN_FORFEIT_DIALOGS seconds after startup.
	/// </summary>
	private float _lastForfeitDialogTime;

	/// <summary>
	/// Rate-limited in the same way as OnGameLost. The opponent's forfeit counts as a win: the
	/// dialog shows, GameWon is posted, the game exits to the map, the room is left, and
	/// OtherPlayerForfeited takes the FSM to NotPlaying.
	/// </summary>
	private void OtherPlayerForfeited()
	{
		if(Time.realtimeSinceStartup < _lastForfeitDialogTime + MIN_TIME_BETWEEN_FORFEIT_DIALOGS)
			return;
		_lastForfeitDialogTime = Time.realtimeSinceStartup;

		ShowOtherPlayerForfeitDialog();
		
		NotificationCenter.Post(NotificationType.GameWon);
		MenuManager.Instance.OnExitToMapClickedMsg();
		
		LeaveRoomAndDisconnectFromPhoton();
		
		_fsm.PerformTransition(MultiplayerGameTransition.OtherPlayerForfeited);
	}
	
	/// <summary>
	/// Shared abort path: hides the progress dialog, leaves the room, sends the FSM Cancelled and
	/// tells listeners. Cancelled is declared by the waiting, joining, my-turn and rejecting
	/// states.
	/// </summary>
	private void CancelMultiplayerLevel()
	{
		NotificationCenter.Post(NotificationType.UI_HideOperationInProgressDialog);
		
		LeaveRoomAndDisconnectFromPhoton();
		
		_fsm.PerformTransition(MultiplayerGameTransition.Cancelled);
		NotificationCenter.Post(NotificationType.MultiplayerCancelledConnect);
	}
	
	/// <summary>
	/// Used when the invited player finds the host gone. This happens when OnJoinedRoom finds fewer
	/// than two players, or when joining fails in JoiningRoom.
	/// </summary>
	private void TooLateToJoin()
	{
		NotificationCenter.Post(NotificationType.UI_HideOperationInProgressDialog);
		
		LeaveRoomAndDisconnectFromPhoton();
		
		ModalDialogInfo info = new ModalDialogInfo("multiplayer.otherPlayerGotBoredWaiting.title",
		                                                string.Format(Localization.Get("multiplayer.otherPlayerGotBoredWaiting.text"),_opponentName),
		                                                "button.ok",
		                                                null,null,null);
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		NotificationCenter.Post(NotificationType.MultiplayerCancelledConnect);
		_fsm.PerformTransition(MultiplayerGameTransition.Cancelled);
	}
	
	/// <summary>
	/// Rejoining the match room failed during a match. The FSM records a loss, and either way of
	/// closing the dialog exits to the map.
	/// </summary>
	private void RoomGotDestroyedAfterReconnectingToPhoton()
	{
		System.Action onClose = delegate {
			MenuManager.Instance.OnExitToMapClickedMsg();
		};
		
		NotificationCenter.Post(NotificationType.UI_HideOperationInProgressDialog);
		
		ModalDialogInfo info = new ModalDialogInfo("multiplayer.roomDestroyed.title",
		                                           string.Format(Localization.Get("multiplayer.roomDestroyed.text"),_opponentName),
		                                           "button.ok",
		                                           null,
		                                           onClose, onClose);
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		
		_fsm.PerformTransition(MultiplayerGameTransition.Lost);
		
		LeaveRoomAndDisconnectFromPhoton();
	}
	
	/// <summary>
	/// Shows the numbered error, cancels the match and leaves the room.
	/// </summary>
	private void ShowConnectionErrorAndGoBacktoLobby(int errorNumber)
	{
		ModalDialogInfo info = new ModalDialogInfo("multiplayer.error.title",
		                                           string.Format(Localization.Get("multiplayer.error.text"), errorNumber),
		                                           "button.ok",
		                                           null,null,null);
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		
		NotificationCenter.Post(NotificationType.MultiplayerCancelledConnect);
		_fsm.PerformTransition(MultiplayerGameTransition.Cancelled);
		LeaveRoomAndDisconnectFromPhoton();
	}
	
	/// <summary>
	/// Publishes a client version string, the current language and the Facebook user id on the
	/// local Photon player. It runs on each lobby join and on each language change.
	/// </summary>
	private void UpdateLocalPlayerCustomProperties()
	{
		PhotonPlayer localPlayer = PhotonNetwork.player;
		ExitGames.Client.Photon.Hashtable newCustomProperties = new ExitGames.Client.Photon.Hashtable(2);
		newCustomProperties.Add("clientVersion", "526");
		newCustomProperties.Add("language", Localization.language);
		newCustomProperties.Add("name", FacebookHelper.UserId);
		localPlayer.SetCustomProperties(newCustomProperties, null, false);
	}
	
	/// <summary>
	/// Does nothing unless CanTakeChallenge holds. Invites are handled in server order: expired
	/// ones are deleted, and the first fresh one sets the opponent, is shown and deleted, ending
	/// the loop. Example: ages [75, 10, 5] delete the first, show the second, and leave the third
	/// for a later poll.
	/// </summary>
	private void CheckForChallenges(List<MultiplayerChallengeJsonDataStructure> challenges)
	{
		if(CanTakeChallenge())
		{
			for(int i=0, len=challenges.Count;i<len;++i)
			{
				MultiplayerChallengeJsonDataStructure challenge = challenges[i];
				if(challenge.age < WAIT_PLAYER_ACCEPT_TIMEOUT)
				{
					string room = challenge.data;
					
					string opponent = challenge.opponentId;
					
					if(FacebookHelper.Instance.IsServerUserIdAFriend(opponent))
					{
						_selectedFriend = new FriendOnlineStatusJsonDataStructure();
						_selectedFriend.id = challenge.opponentId;
						_selectedFriend.facebookId = challenge.opponentFacebookId;
						_selectedFriend.isOnline = true;
						// Invites carry no language, so the friend's language is set to the local
						// one.
						_selectedFriend.language = Localization.language;
					}
					else
					{
						_randomOpponentServerId = challenge.opponentId;
						_randomOpponentFacebookId = challenge.opponentFacebookId;
					}
					
					ShowChallenge(room, challenge.opponentFacebookId);
					
					GameDatabaseManager.Instance.DeleteMultiplayerInviteOnDB(challenge.id);
					break;
				}
				else
				{
					GameDatabaseManager.Instance.DeleteMultiplayerInviteOnDB(challenge.id);
				}
			}
		}
	}
	
	/// <summary>
	/// Photon callback after Connect. It rejoins the current room after a drop, else joins the
	/// challenged room, else creates a new room as host. A failed create shows error 1. A
	/// successful request starts the accept timeout.
	/// </summary>
	private void OnJoinedLobby()
	{
		UpdateLocalPlayerCustomProperties();
		if(string.IsNullOrEmpty(_roomNameToReJoinAfterDisconnection) == false)
		{
			PhotonNetwork.JoinRoom(_roomNameToReJoinAfterDisconnection);
		}
		else if(string.IsNullOrEmpty(_roomNameToJoin) == false)
		{
			PhotonNetwork.JoinRoom(_roomNameToJoin);
		}
		else
		{
			string roomId;
			if(! CreateRoom(OpponentServerId, selectedLevelIndex, MultiplayerMode.Decipher, allowPowerupsToggle.value, out roomId))
			{
				ShowConnectionErrorAndGoBacktoLobby(ERROR_CREATING_ROOM);
			}
			else
			{
				NotificationCenter.Post(NotificationType.ForceShowObjectives);
				ContinueLaunchingMultiplayerLevel();
			}
		}
	}
	
	/// <summary>
	/// A pending timeout is dropped when the connection fails. ConnectionCheckerCoroutine handles
	/// reconnecting.
	/// </summary>
	private void OnConnectionFail(DisconnectCause cause)
	{
		StopTimeOutOperation();
	}
	
	private void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		StopTimeOutOperation();
	}
	
	/// <summary>
	/// If the match was cancelled while the room was being created, the new room is abandoned.
	/// Otherwise ChallengedPlayer moves the FSM to WaitingForOtherPlayerToJoin.
	/// </summary>
	private void OnCreatedRoom()
	{
		if(_fsm.CurrentStateID == MultiplayerGameState.NotPlaying)
		{
			LeaveRoomAndDisconnectFromPhoton();
		}
		else
		{
			_fsm.PerformTransition(MultiplayerGameTransition.ChallengedPlayer);
		}
	}

	/// <summary>
	/// Runs for both hosts and joiners. The room is kept for rejoining and added to the joined-room
	/// list. The next step depends on state: NotPlaying leaves, the host writes the invite, the
	/// joiner starts or gives up, and a rejecting player sends RejectedChallenge. Other states,
	/// such as a rejoin during play, reach Debug.Break.
	/// </summary>
	private void OnJoinedRoom()
	{
		_roomNameToJoin = null;
		_roomNameToReJoinAfterDisconnection = PhotonNetwork.room.name;
		
		AVPrefs.SetString(ALREADY_JOINED_ROOM_IDS_PPREFKEY, AVPrefs.GetString(ALREADY_JOINED_ROOM_IDS_PPREFKEY, string.Empty) +"," +_roomNameToReJoinAfterDisconnection);
		AVPrefs.Save();
		
		switch(_fsm.CurrentStateID)
		{
			case MultiplayerGameState.NotPlaying:
				LeaveRoomAndDisconnectFromPhoton();
				break;
			case MultiplayerGameState.WaitingForOtherPlayerToJoin:
				// The opponent learns of the room through this database invite, picked up by their
				// next status poll, not through Photon.
				GameDatabaseManager.Instance.CreateMultiplayerInviteOnDB(OpponentServerId, _roomNameToReJoinAfterDisconnection, delegate(bool isSuccessful) {
					if(! isSuccessful)
						ShowConnectionErrorAndGoBacktoLobby(ERROR_CREATING_CHALLENGE);
				});
				break;
			case MultiplayerGameState.JoiningRoom:
				StopTimeOutOperation();
				NotificationCenter.Post(NotificationType.UI_HideOperationInProgressDialog);
				// CanPlay is false when the host has already left the room.
				if(CanPlay)
				{
					_fsm.PerformTransition(MultiplayerGameTransition.Joined);
					// Cached so that the host receives it even across a reconnect. The host then
					// checks language and starts the level.
					SendEventAndCache(MultiplayerGameEvent.AcceptedChallenge);
					StartMultiplayerLevel();
				}
				else
				{
					TooLateToJoin();
				}
				break;
			case MultiplayerGameState.RejectingChallenge:
				SendEventAndCache(MultiplayerGameEvent.RejectedChallenge);
				CancelMultiplayerLevel();
				break;
			default:
				Debug.Break();
				break;
		}
	}
	
	/// <summary>
	/// Rejoining a match counts as a loss, and a failed join while rejecting just cancels. Failing
	/// to join a challenge shows the too-late dialog. In every case the connection is then dropped.
	/// </summary>
	private void OnPhotonJoinRoomFailed(object[] error)
	{
		if(_fsm.CurrentStateID == MultiplayerGameState.JoiningRoom)
		{
			TooLateToJoin();
		}
		else if(_fsm.CurrentStateID == MultiplayerGameState.RejectingChallenge)
		{
			CancelMultiplayerLevel();
		}
		else if(IsPlayingAMultiplayerGame)
		{
			RoomGotDestroyedAfterReconnectingToPhoton();
		}
		LeaveRoomAndDisconnectFromPhoton();
	}

	/// <summary>
	/// The opponent's arrival cancels either the accept timeout or the rejoin timeout.
	/// </summary>
	private void OnPhotonPlayerConnected(PhotonPlayer otherPlayer)
	{
		StopTimeOutOperation();
	}
	
	/// <summary>
	/// A dropped opponent gets WAIT_PLAYER_REJOIN_TIMEOUT seconds, and OnPhotonPlayerConnected
	/// cancels the timer if they return. Otherwise the room is left and a dialog shows. Both ways
	/// of closing it run OtherPlayerForfeited, which is still subject to the forfeit rate limit.
	/// </summary>
	private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		if(IsPlayingAMultiplayerGame == false)
			return;

		StartTimeOutOperation(WAIT_PLAYER_REJOIN_TIMEOUT,
		                      () => 
		                      {
			LeaveRoomAndDisconnectFromPhoton();
			ModalDialogInfo info = new ModalDialogInfo(string.Format(Localization.Get("multiplayer.otherPlayerDisconnected.title"), _opponentName),
			                                                string.Format(Localization.Get("multiplayer.otherPlayerDisconnected.text"),_opponentName, WAIT_PLAYER_REJOIN_TIMEOUT),
			                                                "button.ok",
			                                                null,() => {OtherPlayerForfeited();},() => {OtherPlayerForfeited();});
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		});
	}
	
	/// <summary>
	/// Sorts online friends first and caches the list. It then compares the online friends with the
	/// previous poll to find new ones, and broadcasts the full list, plus the new ones if there are
	/// any. Example: with previous {A}, and now A and B online and C offline, the result is new {B}
	/// and previous {A, B}.
	/// </summary>
	private void UpdateFriendList(List<FriendOnlineStatusJsonDataStructure> friendsOnlineStatus)
	{
		friendsOnlineStatus.Sort(CompareByOnlinePresence);
		_cachedFriendsOnlineStatus = friendsOnlineStatus;
		
		_newOnlineFriends.Clear();
		for(int i=0,len=friendsOnlineStatus.Count; i<len; ++i)
		{
			FriendOnlineStatusJsonDataStructure onlineStatus = friendsOnlineStatus[i];
			
			if(onlineStatus.isOnline)
			{
				if(! _previousOnlineFriendsList.Contains(onlineStatus))
				{
					_newOnlineFriends.Add(onlineStatus);
					
					_previousOnlineFriendsList.Add(onlineStatus);
				}
			}
			else
			{
				if(_previousOnlineFriendsList.Contains(onlineStatus))
				{
					_previousOnlineFriendsList.Remove(onlineStatus);
				}
			}
		}
		
		NotificationCenter.Post(NotificationType.RefreshFriendsListForMultiplayer, friendsOnlineStatus);
		if(_newOnlineFriends.Count > 0)
		{
			NotificationCenter.Post(NotificationType.NewFriendsOnline, _newOnlineFriends);
		}
	}
	
	/// <summary>
	/// Online maps to -1 and offline to 1, so online entries sort first and equal presence compares
	/// as 0. List.Sort is unstable, so order within a group may change between polls.
	/// </summary>
	private int CompareByOnlinePresence(FriendOnlineStatusJsonDataStructure a, FriendOnlineStatusJsonDataStructure b)
	{
		int valueA = a.isOnline ? -1 : 1;
		int valueB = b.isOnline ? -1 : 1;
		return valueA-valueB;
	}
	
	/// <summary>
	/// Leaving the room cancels any pending timeout.
	/// </summary>
	private void OnLeftRoom()
	{
		StopTimeOutOperation();
	}
	
	/// <summary>
	/// Dispatches events from the other player by code. Most handlers then remove the event from
	/// the room cache, so a later rejoin does not replay it. Any code outside the enum reaches
	/// Debug.Break.
	/// </summary>
	private void OnRaisedEvent(byte eventCode, object content, int senderId)
	{
		ExitGames.Client.Photon.Hashtable hashtableContent = (ExitGames.Client.Photon.Hashtable)content;
		
		switch((MultiplayerGameEvent)eventCode)
		{
			case MultiplayerGameEvent.Forfeit:
				OtherPlayerForfeited();
				RemoveEventFromCache(MultiplayerGameEvent.Forfeit);
				break;
			case MultiplayerGameEvent.OtherPlayerWon:
				LostMatch();
				LeaveRoomAndDisconnectFromPhoton();
				RemoveEventFromCache(MultiplayerGameEvent.OtherPlayerWon);
				break;
			case MultiplayerGameEvent.DecipherWord:
				ReceivedWord((string)hashtableContent["data"]);
				RemoveEventFromCache(MultiplayerGameEvent.DecipherWord);
				break;
			case MultiplayerGameEvent.LevelObjectiveUpdate:
				// The sender keys this table by objective index string, so the first value is
				// taken whatever its key. The content is passed to the cache removal so that only
				// this exact update is removed.
				byte[] data = null;
				foreach(object o in hashtableContent.Keys)
				{
					data = (byte[])hashtableContent[o];
					break;
				}
				NotificationCenter.Post(NotificationType.UpdateObjectiveMultiplayerHUD, data);
				RemoveEventFromCache(MultiplayerGameEvent.LevelObjectiveUpdate, hashtableContent);
				break;
			case MultiplayerGameEvent.ScoreUpdate:
				NotificationCenter.Post(NotificationType.UpdateOtherPlayerScore, (int)hashtableContent["data"]);
				RemoveEventFromCache(MultiplayerGameEvent.ScoreUpdate);
				break;
			case MultiplayerGameEvent.DecipheredWordIncorrectly:
				OpponentDecipheredWordIncorrectly();
				break;
			case MultiplayerGameEvent.DecipheredWordCorrectly:
				OpponentDecipheredWordCorrectly();
				RemoveEventFromCache(MultiplayerGameEvent.DecipheredWordCorrectly);
				break;
			case MultiplayerGameEvent.AcceptedChallenge:
				// The language check applies to friend matches only, and a random opponent starts
				// regardless. On a mismatch, the host sends an uncached abort so the joiner
				// cancels too, and both sides show the error.
				if(_randomOpponentServerId != null || Localization.language == _selectedFriend.language)
				{
					StartMultiplayerLevel();
				}
				else
				{
					SendEventButDoNotCache(MultiplayerGameEvent.DifferentLanguagesAbort);
					ShowDifferentLanguagesErrorAndCancel();
				}
				RemoveEventFromCache(MultiplayerGameEvent.AcceptedChallenge);
				break;
			case MultiplayerGameEvent.DifferentLanguagesAbort:
				ShowDifferentLanguagesErrorAndCancel();
				break;
			case MultiplayerGameEvent.RejectedChallenge:
				CancelMultiplayerLevel();
				NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.challengeRejected.title",
				                                                                                 "multiplayer.challengeRejected.text",
				                                                                                 "button.ok",
				                                                                                 null,null,null));
				RemoveEventFromCache(MultiplayerGameEvent.RejectedChallenge);
				break;
			default:
				Debug.Break();
				break;
		}
	}
	
	/// <summary>
	/// Valid only from PlayingAndMyTurnToSendWord, where it leads to WaitingToSendWord.
	/// </summary>
	public void WaitForWordToSend()
	{
		_fsm.PerformTransition(MultiplayerGameTransition.WaitForWordToSend);
	}
	
	/// <summary>
	/// Ignored while already deciphering, so a repeated delivery does not post a second anagram or
	/// a second transition.
	/// </summary>
	public void ReceivedWord(string word)
	{
		if(_fsm.CurrentStateID == MultiplayerGameState.Deciphering)
			return;

		NotificationCenter.Post(NotificationType.ReceivedAnagram, word);
		_fsm.PerformTransition(MultiplayerGameTransition.ReceivedWord);
	}

	/// <summary>
	/// Tells the opponent, whose HUD then shows it is not their turn, and returns the local FSM to
	/// PlayingAndMyTurnToSendWord.
	/// </summary>
	public void DecipheredWord()
	{
		SendEventAndCache(MultiplayerGameEvent.DecipheredWordCorrectly);
		
		_fsm.PerformTransition(MultiplayerGameTransition.DecipheredWord);
	}

	public void OpponentDecipheredWordCorrectly()
	{
		multiplayerStateHUD.SetPlayerTurn(false);
	}

	public void OpponentDecipheredWordIncorrectly()
	{
		multiplayerStateHUD.GotWordWrong();
	}

	/// <summary>
	/// Forces the puzzle into its lose transition and moves the FSM to the game-over state.
	/// _localPlayerHasWon is left unchanged.
	/// </summary>
	private void LostMatch()
	{
		TilePuzzleController.Instance.SetTransition(TilePuzzleTransition.LoseGame);
		_fsm.PerformTransition(MultiplayerGameTransition.Lost);
	}

	/// <summary>
	/// Sets the win flag before the dialog shows. onClose is passed as both dialog callbacks.
	/// </summary>
	private void ShowOtherPlayerForfeitDialog(System.Action onClose = null)
	{
		_localPlayerHasWon = true;
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.otherForfeit.title",
		                                                                                 string.Format(Localization.Get("multiplayer.otherForfeit.text"), _opponentName),
		                                                                                 "button.ok",
		                                                                                 null,onClose, onClose));
	}

	private void ShowYouForfeitDialog(System.Action onClose = null)
	{
		StartCoroutine(ShowYouForfeitDialogCoroutine(onClose));
	}

	/// <summary>
	/// The forfeit dialog appears 1.1 s after the loss.
	/// </summary>
	private IEnumerator ShowYouForfeitDialogCoroutine(System.Action onClose = null)
	{
		yield return new WaitForSeconds(1.1f);
		
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.youForfeit.title",
		                                                                                 string.Format(Localization.Get("multiplayer.youForfeit.text"), _opponentName),
		                                                                                 "button.ok",
		                                                                                 null,onClose, onClose));
	}
	
	/// <summary>
	/// When the level has already started (PlayingAndMyTurnToSendWord), closing the dialog also
	/// exits to the map. The match is cancelled at once, not on close.
	/// </summary>
	private void ShowDifferentLanguagesErrorAndCancel()
	{
		System.Action onClose = null;
		if(_fsm.CurrentStateID == MultiplayerGameState.PlayingAndMyTurnToSendWord)
		{
			onClose = delegate {
				MenuManager.Instance.OnExitToMapClickedMsg();
			};
		}
		
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.differentLanguagesError.title",
		                                                                                 "multiplayer.differentLanguagesError.text",
		                                                                                 "button.ok",
		                                                                                 null,onClose, onClose));
		
		CancelMultiplayerLevel();
	}
}
