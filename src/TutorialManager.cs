/*
 * Persists across scenes as a single instance that picks the tutorial for the current level and
 * records when it is finished. PlayerStartedPlaying looks the tutorial up and starts it,
 * ContinueTutorial advances it, and FinishTutorial saves completion and posts FinishedTutorial.
 * _finishedCurrentTutorial is cleared when a game is won or lost. Until then every lookup returns
 * null, so IsInTutorial and the checks built on it report no tutorial.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour {
	public const int ASK_FOR_HELP_FROM_FRIEND_MIN_LEVEL_INDEX = 10;

	private static TutorialManager _instance;
	
	public LevelTutorial[] tutorials;

	public LevelTutorial askForHelpFromFriendsTutorial;
	
	private bool _finishedCurrentTutorial;

	public bool HasSeenSpeechBubbleForAskFriendsForHelp {
		get {
			// Stored as 1 or 0 and saved immediately on each set.
			return AVPrefs.GetInt("hasSeenSpeechBubbleForAskFriendsForHelp") == 1;
		}
		set {
			AVPrefs.SetInt("hasSeenSpeechBubbleForAskFriendsForHelp", value ? 1 : 0);
			AVPrefs.Save();
		}
	}

	public static TutorialManager Instance {
		get {
			// Lazy lookup; logs an error and returns null if no TutorialManager exists.
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(TutorialManager)) as TutorialManager;

				if (_instance == null) {
					Debug.LogError("No gameObject with TutorialManager component exists. Make sure to create a gameObject with TutorialManager component");
				}
			}
			return _instance;
		}
	}

	void Awake () {
		// A second instance destroys its own GameObject; the first is kept across scene loads.
		if (_instance != null && _instance != this) {
			Debug.LogWarning("TutorialManager instance already exists on another gameObject. Destroying this gameObject TutorialManager");
			Destroy(gameObject);
		}
		else {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		
	}

	// Use this for initialization
	void Start () {
		NotificationCenter.AddListener(OnPlayerStartedPlaying, NotificationType.PlayerStartedPlaying);
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.AddListener(OnContinueTutorial, NotificationType.ContinueTutorial);
	}

	void OnDestroy () {
		if (App.isQuitting) return;
		NotificationCenter.RemoveListener(OnPlayerStartedPlaying, NotificationType.PlayerStartedPlaying);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.RemoveListener(OnContinueTutorial, NotificationType.ContinueTutorial);
	}

	private void OnGameOver (Notification note) {
		_finishedCurrentTutorial = false;
	}

	private void OnPlayerStartedPlaying (Notification note) {
		LevelTutorial tutorialForCurrentLevel = GetTutorialForCurrentLevel();

		if (tutorialForCurrentLevel != null) {
			tutorialForCurrentLevel.StartTutorial();
		}
	}

	public LevelTutorial GetTutorialForCurrentLevel(){
		// Returns null after finishing and in multiplayer or endless mode.
		if (_finishedCurrentTutorial || MultiplayerManager.Instance.IsPlayingAMultiplayerGame || EndlessModeManager.Instance.IsPlayingEndlessMode) {
			return null;
		}

		int levelIndex = LevelLauncher.Instance.CurrentLevelIndex;
		
		// find level tutorial
		for (int i = 0; i < tutorials.Length; i++) {
			if (tutorials[i].levelIndex == levelIndex) {
				return tutorials[i];
			}
		}

		// if we're not in a level tutorial, how about Ask Friends To Help?
		if (LevelLauncher.Instance.CurrentLevelIndex >= ASK_FOR_HELP_FROM_FRIEND_MIN_LEVEL_INDEX && !HasSeenSpeechBubbleForAskFriendsForHelp) {
			askForHelpFromFriendsTutorial.levelIndex = LevelLauncher.Instance.CurrentLevelIndex;
			return askForHelpFromFriendsTutorial;
		}

		// if all else fails...
		return null;
	}

	private void OnContinueTutorial (Notification note) {
		LevelTutorial tutorial = GetTutorialForCurrentLevel();
		if (tutorial != null) {
			tutorial.NextStep();
		}
	} 

	public void FinishTutorial(){
		// This must run before _finishedCurrentTutorial is set, because the lookup returns null
		// afterwards. Only the level path writes the per-level done key.
		if (GetTutorialForCurrentLevel() == askForHelpFromFriendsTutorial) {
			HasSeenSpeechBubbleForAskFriendsForHelp = true;
		}
		else {
			AVPrefs.SetInt("TutorialDoneForLevelIndex" + LevelLauncher.Instance.CurrentLevelIndex, 1);
			AVPrefs.Save();
		}
		_finishedCurrentTutorial = true;
		NotificationCenter.Post(NotificationType.FinishedTutorial);
	}

	public bool IsInTutorial(){
		LevelTutorial tutorial = GetTutorialForCurrentLevel();
		// A tutorial waiting for a notification does not count as in progress.
		return tutorial != null && !tutorial.IsWaitingForNotification;
	}

	public bool ShouldShowSkipButton () {
		// The skip button appears only when this level's tutorial was finished before, through the
		// key written by FinishTutorial.
		return IsInTutorial() && AVPrefs.GetInt("TutorialDoneForLevelIndex" + LevelLauncher.Instance.CurrentLevelIndex) > 0;
	}


	public bool IsItemAMustHaveForCurrentLevelTutorial (TypocalyptoInventoryItem item) {
		LevelTutorial tutorial = GetTutorialForCurrentLevel();
		if (tutorial == null) return false;
		return tutorial.IsItemAMustHaveForTutorial(item);
	}
		
}
