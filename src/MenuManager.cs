/*
 * Runs the game's top-level screen flow as one persistent instance, using a finite-state machine
 * over MenuState that is driven by MenuTransition values. Transitions come from UI button methods,
 * from MenuTransition notifications and from game events such as win or loss. Each state's
 * entering and leaving callbacks show or hide screens, load or unload the map, and start or
 * destroy the puzzle level. Starting a level waits until both pre-pooling and the word dictionary
 * are ready. Many transitions are wrapped in SceneFader fade-to-black and fade-in callbacks, so
 * the screen changes happen while the view is black.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
	/// <summary>
	/// Screens the FSM can be in; NULL is declared but no state is built for it in CreateFSM.
	/// </summary>
	public enum MenuState
	{
		NULL,
		MainMenu,
		ViewingFacebookRequests,
		ViewingMap,
		Playing,
		Paused,
		GameOver
	}
	
	/// <summary>
	/// Events that move the FSM; each is legal only from states that registered it in CreateFSM.
	/// </summary>
	public enum MenuTransition
	{
		NULL,
		ViewMap,
		ViewFacebookRequests,
		Play,
		Pause,
		Continue,
		Replay,
		ExitToMainMenu,
		Back,
		TimeUp,
		OutOfMoves,
		Restart,
		GameOver,
		ExitToMap,
		ReplayEndless,
		RestartEndless
	}
	
	/// <summary>
	/// Backing field for Instance; it is set in Awake or found lazily by the getter.
	/// </summary>
	static MenuManager _instance = null;
	
	/// <summary>
	/// Objects activated in array order at Start, so their own initialisation runs in that order.
	/// </summary>
	public GameObject[] enableOnStart;
	
	public GameObject mainMenuScreen;
	public ScreenBase facebookRequestsScreen;
	public ScreenBase levelInfoScreen;
	public ScreenBase pausedScreen;
	public ScreenBase gameOverScreen;
	public GameObject gameGraphics;
	public ScreenBase noMoreLivesDialog;
	public ScreenBase settingsScreen;
	public Transform storyBoardPrefab;
	public Transform storyBoard2Prefab;
	public Transform storyBoardAnchor;
	public ScreenBase charactersDialog;
	public ScreenBase useSHDDialog;
	public SelectOpponentList selectOpponentDialog;
	
	[NonSerialized]
	[HideInInspector]
	public bool needsToShowDialogForDownloadingLanguage;
	
	public ParticleSystem valentinesParticleSystem;
	/// <summary>
	/// Cached emission module of the particle system, toggled on when the map is entered and off
	/// when play starts.
	/// </summary>
	ParticleSystem.EmissionModule valentinesParticleSystemEmission;
	
	FSMSystem<MenuTransition, MenuState> _fsm;
	/// <summary>
	/// Time.time when the main menu was last entered, used to measure the menu session length.
	/// </summary>
	float _enteredMenuTime;
	int _lastMapNodeIndex;
	/// <summary>
	/// Map node to reselect on the next map entry; -1 means none.
	/// </summary>
	int _mapNodeIndexToLaunchLevelInfo = -1;
	bool _isPrePoolingReady;
	Action _onBoughtLivesAction;
	/// <summary>
	/// Debug-only disk values: the last free space read, and the amount the fill routine must leave
	/// free.
	/// </summary>
	long _freeDiskSpace;
	long _toLeaveFree;
	
	/// <summary>
	/// Returns the singleton, searching the scene once if Awake has not set it yet; it logs an
	/// error and returns null when no MenuManager exists.
	/// </summary>
	public static MenuManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(MenuManager)) as MenuManager;
				if (_instance == null)
				{
					Debug.LogError("No gameObject with MenuManager component exists. Make sure to create a gameObject with MenuManager component");
				}
			}
			
			return _instance;
		}
	}
	
	/// <summary>
	/// Keeps the first instance and destroys any later duplicate; the survivor persists across
	/// scene loads.
	/// </summary>
	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning("MenuManager instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	// Use this for initialization
	void Start()
	{
		// The emission module is cached here because valentinesParticleSystem is assigned in the
		// Inspector and must exist by Start.
		valentinesParticleSystemEmission = valentinesParticleSystem.emission;
		
		// Enable missing GameObjects in proper order that doesn't cause any initialization conflicts.
		for (int i = 0; i < enableOnStart.Length; i++)
		{
			enableOnStart[i].SetActive(true);
		}
		
		// Announce that game gameInitialised after a delay because we
		// may not necessarily wanna show any dialog before that (i.e. 30% off promotion)
		StartCoroutine(DelayedGameInitialisedNotificationCoroutine());
		
		gameObject.GetComponent<VersionChecker>().Check(Localization.language);
		
		// The FSM is created before the listeners are registered, so a MenuTransition notification
		// always finds a machine to drive.
		CreateFSM();
		NotificationCenter.AddListener(OnMenuTransition, NotificationType.MenuTransition);
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.AddListener(OnBoughtLives, NotificationType.BoughtLives);
		NotificationCenter.AddListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
		NotificationCenter.AddListener(OnStoryBoardFinished, NotificationType.StoryBoardFinished);
		NotificationCenter.AddListener(OnBoardDoorClosed, NotificationType.BoardDoorClosed);
		NotificationCenter.AddListener(OnPlayLevelButtonClicked, NotificationType.PlayLevelButtonClicked);
		NotificationCenter.AddListener(OnShowNoMoreLivesDialog, NotificationType.ShowNoMoreLivesDialog);
		NotificationCenter.AddListener(OnPrePoolingReady, NotificationType.PrePoolingReady);
		NotificationCenter.AddListener(OnDownloadedSHDAtlases, NotificationType.DownloadedSHDAtlases);
		NotificationCenter.AddListener(OnDequeueModalDialog, NotificationType.UI_DequeueModalDialog);
		
		// A value of -1 means there is no saved level to resume; otherwise play resumes straight
		// away, skipping the main menu.
		int levelIndexToContinue = TilePuzzleController.GetLevelIndexToContinue();
		
		if (levelIndexToContinue != -1)
		{
			if (EndlessModeManager.Instance.IsPlayingEndlessMode)
			{
				StartCoroutine(ContinueEndlessCoroutine());
			}
			else
			{
				StartCoroutine(ContinueLevelCoroutine(levelIndexToContinue));
			}
		}
		
		DebugViewManager.OnDebugView += OnDebugView;
		
		NotificationCenter.Post(NotificationType.MenuStarted);
		
		// The threshold is 157286400 bytes, which is 150 × 1024 × 1024, matching the 150 put into
		// the message text.
		if (ResolutionSwitchController.IsSHD &&
		    !SHDLoader.HasDownloadedAllAtlases() &&
		    !FreeDiskSpaceFetcher.HasEnoughDiskSpaceFor(157286400L) &&
		    AVPrefs.GetInt("AlreadySeenLowDiskSpaceForSHDWarning", 0) == 0)
		{
			// The flag is saved before the dialog is posted, so the warning appears at most once
			// per install even if the app closes now.
			AVPrefs.SetInt("AlreadySeenLowDiskSpaceForSHDWarning", 1);
			AVPrefs.Save();
			ModalDialogInfo info = new ModalDialogInfo("notEnoughDiskSpaceForSHD.title",
			                                           string.Format(Localization.Get("notEnoughDiskSpaceForSHD.text"), 150L));
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		}
		
		if (needsToShowDialogForDownloadingLanguage)
		{
			NotificationCenter.Post(NotificationType.DownloadLanguagePack, Localization.language);
		}
	}
	
	/// <summary>
	/// Posts GameInitialised five seconds after Start.
	/// </summary>
	IEnumerator DelayedGameInitialisedNotificationCoroutine()
	{
		yield return new WaitForSeconds(5f);
		NotificationCenter.Post(NotificationType.GameInitialised);
	}
	
	/// <summary>
	/// Waits one frame so other components finish their Start, then selects the saved level's node
	/// and enters Playing from the main menu.
	/// </summary>
	IEnumerator ContinueLevelCoroutine(int levelIndexToContinue)
	{
		yield return null;
		NotificationCenter.Post(NotificationType.UI_SelectedMapNode,
			MapViewManager.GetLeaderBoardIdForLevelIndex(levelIndexToContinue));
		mainMenuScreen.SetActive(false);
		PlayLevel();
	}
	
	/// <summary>
	/// Like ContinueLevelCoroutine, but the endless-mode setup chooses the node before Play is
	/// performed.
	/// </summary>
	IEnumerator ContinueEndlessCoroutine()
	{
		yield return null;
		mainMenuScreen.SetActive(false);
		OnEndlessModeButtonClickedMsg();
		PlayLevel();
	}
	
	/// <summary>
	/// Skipped while the app quits; otherwise it removes every listener and debug hook added in
	/// Start.
	/// </summary>
	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}
		
		NotificationCenter.RemoveListener(OnMenuTransition, NotificationType.MenuTransition);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.RemoveListener(OnBoughtLives, NotificationType.BoughtLives);
		NotificationCenter.RemoveListener(OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
		NotificationCenter.RemoveListener(OnStoryBoardFinished, NotificationType.StoryBoardFinished);
		NotificationCenter.RemoveListener(OnBoardDoorClosed, NotificationType.BoardDoorClosed);
		NotificationCenter.RemoveListener(OnPlayLevelButtonClicked, NotificationType.PlayLevelButtonClicked);
		NotificationCenter.RemoveListener(OnShowNoMoreLivesDialog, NotificationType.ShowNoMoreLivesDialog);
		NotificationCenter.RemoveListener(OnPrePoolingReady, NotificationType.PrePoolingReady);
		NotificationCenter.RemoveListener(OnDownloadedSHDAtlases, NotificationType.DownloadedSHDAtlases);
		NotificationCenter.RemoveListener(OnDequeueModalDialog, NotificationType.UI_DequeueModalDialog);
		
		DebugViewManager.OnDebugView -= OnDebugView;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Lets the current FSM state run its per-frame logic.
		_fsm.Update();
	}
	
	void OnPrePoolingReady(Notification note)
	{
		// Waiting to recieve ScreenPrePoolerManager.Instance.PrePoolingReady notification;
		// if LaunchLevel notification is recieved before that, then some Poolers may have not finished prepooling
		// and would throw up exception on trying to spawn an object from Pool.GetFromPool
		_isPrePoolingReady = true;
	}
	
	/// <summary>
	/// Builds the state graph. For example, Paused takes Continue back to Playing, while Restart
	/// and ExitToMap both lead to ViewingMap. GameOver takes Replay, ViewMap or ExitToMap to
	/// ViewingMap, and ExitToMainMenu or ReplayEndless to MainMenu. Any transition not added here
	/// is not a legal move from that state.
	/// </summary>
	void CreateFSM()
	{
		_fsm = new FSMSystem<MenuTransition, MenuState>("Menu");
		_fsm.isDebug = true;
		
		FSMState<MenuTransition, MenuState> mainMenu = new FSMState<MenuTransition, MenuState>(MenuState.MainMenu);
		mainMenu.AddTransition(MenuTransition.ViewMap, MenuState.ViewingMap);
		mainMenu.AddTransition(MenuTransition.ViewFacebookRequests, MenuState.ViewingFacebookRequests);
		mainMenu.AddTransition(MenuTransition.Play, MenuState.Playing);
		mainMenu.DoBeforeEntering += OnEnteringMainMenu;
		mainMenu.DoBeforeLeaving += OnLeavingMainMenu;
		_fsm.AddState(mainMenu);
		
		FSMState<MenuTransition, MenuState> viewingMap = new FSMState<MenuTransition, MenuState>(MenuState.ViewingMap);
		viewingMap.AddTransition(MenuTransition.Back, MenuState.MainMenu);
		viewingMap.AddTransition(MenuTransition.Play, MenuState.Playing);
		viewingMap.DoBeforeEntering += OnEnteringViewingMap;
		viewingMap.DoBeforeLeaving += OnLeavingViewingMap;
		_fsm.AddState(viewingMap);
		
		FSMState<MenuTransition, MenuState> viewingFacebookRequests = new FSMState<MenuTransition, MenuState>(MenuState.ViewingFacebookRequests);
		viewingFacebookRequests.AddTransition(MenuTransition.Back, MenuState.MainMenu);
		viewingFacebookRequests.DoBeforeEntering += OnEnteringViewingFacebookRequests;
		viewingFacebookRequests.DoBeforeLeaving += OnLeavingViewingFacebookRequests;
		_fsm.AddState(viewingFacebookRequests);
		
		FSMState<MenuTransition, MenuState> playing = new FSMState<MenuTransition, MenuState>(MenuState.Playing);
		playing.AddTransition(MenuTransition.Pause, MenuState.Paused);
		playing.AddTransition(MenuTransition.GameOver, MenuState.GameOver);
		playing.AddTransition(MenuTransition.ExitToMap, MenuState.ViewingMap);
		playing.DoBeforeEntering += OnEnteringPlaying;
		_fsm.AddState(playing);
		
		FSMState<MenuTransition, MenuState> paused = new FSMState<MenuTransition, MenuState>(MenuState.Paused);
		paused.AddTransition(MenuTransition.Continue, MenuState.Playing);
		paused.AddTransition(MenuTransition.ExitToMap, MenuState.ViewingMap);
		paused.AddTransition(MenuTransition.Restart, MenuState.ViewingMap);
		paused.AddTransition(MenuTransition.RestartEndless, MenuState.MainMenu);
		paused.AddTransition(MenuTransition.ExitToMainMenu, MenuState.MainMenu);
		paused.DoBeforeEntering += OnEnteringPaused;
		paused.DoBeforeLeaving += OnLeavingPaused;
		_fsm.AddState(paused);
		
		FSMState<MenuTransition, MenuState> gameOver = new FSMState<MenuTransition, MenuState>(MenuState.GameOver);
		gameOver.AddTransition(MenuTransition.ExitToMap, MenuState.ViewingMap);
		gameOver.AddTransition(MenuTransition.Replay, MenuState.ViewingMap);
		gameOver.AddTransition(MenuTransition.ViewMap, MenuState.ViewingMap);
		gameOver.AddTransition(MenuTransition.ReplayEndless, MenuState.MainMenu);
		gameOver.AddTransition(MenuTransition.ExitToMainMenu, MenuState.MainMenu);
		gameOver.DoBeforeEntering += OnEnteringGameOver;
		gameOver.DoBeforeLeaving += OnLeavingGameOver;
		_fsm.AddState(gameOver);
	}
	
	/// <summary>
	/// Destroys any leftover level, clears dialogs, shows the menu and settings, and records the
	/// entry time for the session-length event.
	/// </summary>
	void OnEnteringMainMenu()
	{
		if (TilePuzzleController.Instance != null)
		{
			Destroy(TilePuzzleController.Instance.gameObject);
		}
		
		Dialog.ResetStack();
		
		mainMenuScreen.SetActive(true);
		settingsScreen.Show();
		
		NotificationCenter.Post(NotificationType.HideInfoBar);
		
		MusicManager.Instance.PlayMenuMusic(1f, -1f);
		
		_enteredMenuTime = Time.time;
	}
	
	void OnLeavingMainMenu()
	{
		mainMenuScreen.SetActive(false);
		settingsScreen.Hide();
	}
	
	void OnEnteringViewingFacebookRequests()
	{
		facebookRequestsScreen.Show();
	}
	
	void OnLeavingViewingFacebookRequests()
	{
		facebookRequestsScreen.Hide();
	}

	/// <summary>
	/// Tears down any running level, then loads the map. A node left in
	/// _mapNodeIndexToLaunchLevelInfo by a replay or restart is reposted as selected and then reset
	/// to -1, so it fires only once.
	/// </summary>
	void OnEnteringViewingMap()
	{
		valentinesParticleSystemEmission.enabled = true;
		
		if (TilePuzzleController.Instance != null)
		{
			// Despawn is broadcast to the level's children before the object is destroyed, so they
			// can run their own teardown first.
			TilePuzzleController.Instance.BroadcastMessage("Despawn");
			Destroy(TilePuzzleController.Instance.gameObject);
		}
		
		Dialog.ResetStack();
		
		gameGraphics.SetActive(false);
		
		MapViewManager.Instance.LoadCurrentMap();
		NotificationCenter.Post(NotificationType.ShowInfoBar);
		
		// CheckForDialogs
		if (_mapNodeIndexToLaunchLevelInfo != -1)
		{
			NotificationCenter.Post(NotificationType.UI_SelectedMapNode, _mapNodeIndexToLaunchLevelInfo);
			_mapNodeIndexToLaunchLevelInfo = -1;
		}
	}
	
	/// <summary>
	/// Fades the rain sound out over 0.5 seconds before unloading the map.
	/// </summary>
	void OnLeavingViewingMap()
	{
		SoundManager.Stop(SoundEvent.Rain, 0.5f);
		MapViewManager.Instance.UnloadCurrentMap(false);
	}
	
	/// <summary>
	/// Returning from Paused only resumes play. The early return stops a second life from being
	/// consumed and stops the level from being rebuilt.
	/// </summary>
	void OnEnteringPlaying()
	{
		if (_fsm.PreviousStateID == MenuState.Paused)
			return;
		
		valentinesParticleSystemEmission.enabled = false;
		
		NotificationCenter.Post(NotificationType.HideInfoBar);
		Dialog.ResetStack();
		
		// A resumed level starts at once. A new level costs one life and starts half a second
		// after the screen has faded to black.
		if (TilePuzzleController.IsResumingALevel())
		{
			KickOffLevel();
		}
		else
		{
			FacebookHelper.Instance.AskForHelpPostId = null;
			LiveManager.Instance.ConsumeLife();
			
			SceneFader.Instance.FadeToBlack(DelayedKickOffLevel);
		}
	}
	
	void DelayedKickOffLevel()
	{
		StartCoroutine(DelayedKickOffLevelCoroutine());
	}
	
	IEnumerator DelayedKickOffLevelCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		KickOffLevel();
	}
	
	/// <summary>
	/// A new, non-multiplayer play of level 0 or of MapViewManager.LAST_LEVEL_MAP1 first shows the
	/// matching storyboard under storyBoardAnchor. In that case StartLevel is deferred until
	/// OnStoryBoardFinished; all other plays start and fade in at once.
	/// </summary>
	void KickOffLevel()
	{
		if ((LevelLauncher.Instance.CurrentLevelIndex == 0 || LevelLauncher.Instance.CurrentLevelIndex == MapViewManager.LAST_LEVEL_MAP1) 
		    && (!TilePuzzleController.IsResumingALevel())
		    && !MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
		{
			Transform storyBoard;
			
			if (LevelLauncher.Instance.CurrentLevelIndex == 0)
			{
				storyBoard = Instantiate(storyBoardPrefab);
			}
			else
			{
				storyBoard = Instantiate(storyBoard2Prefab);
			}
			
			storyBoard.parent = storyBoardAnchor;
			storyBoard.localScale = Vector3.one;
		}
		else
		{
			StartLevel();
			
			SceneFader.Instance.FadeToScene(null);
		}
	}
	
	/// <summary>
	/// Launches only when pooled objects and the dictionary are both ready. Otherwise it polls
	/// through WaitForPrePoolingAndDictionaryCoroutine, which calls back here once both are true.
	/// </summary>
	void StartLevel()
	{
		if (_isPrePoolingReady && WordMatcher.Instance.IsDictionaryLoaded)
		{
			gameGraphics.SetActive(true);
			
			NotificationCenter.Post(NotificationType.LaunchLevel);
			
			if (EndlessModeManager.Instance.IsPlayingEndlessMode)
			{
				NotificationCenter.Post(NotificationType.PlayerStartedPlaying);
			}
		}
		else
		{
			StartCoroutine(WaitForPrePoolingAndDictionaryCoroutine());
		}
	}
	
	/// <summary>
	/// Shows a blocking throbber while waiting. Either condition may finish first, so both are
	/// checked each frame.
	/// </summary>
	IEnumerator WaitForPrePoolingAndDictionaryCoroutine()
	{
		NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);
		
		// Wait for PrePooling to be ready and dictionary to be loaded (the sequence can be different)
		while (!_isPrePoolingReady || !WordMatcher.Instance.IsDictionaryLoaded)
		{
			yield return null;
		}
		
		NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);
		
		StartLevel();
	}
	
	void OnEnteringViewingLevelInfo()
	{
		levelInfoScreen.Show();
		gameGraphics.SetActive(true);
	}
	
	void OnLeavingViewingLevelInfo()
	{
		levelInfoScreen.Hide();
	}

	/// <summary>
	/// Marks input as paused and shows the pause and settings screens; OnLeavingPaused hides them
	/// in reverse order.
	/// </summary>
	void OnEnteringPaused()
	{
		GameInput.IsGamePaused = true;
		settingsScreen.Show();
		pausedScreen.Show();
	}
	
	void OnLeavingPaused()
	{
		pausedScreen.Hide();
		settingsScreen.Hide();
	}

	void OnEnteringGameOver()
	{
		GameInput.IsSwipingEnabled = true;
	}
	
	void OnLeavingGameOver()
	{
		gameOverScreen.Hide();
		NotificationCenter.Post(NotificationType.LeftGameOverScreen);
	}
	
	/// <summary>
	/// The notification data must be a MenuTransition, since the cast fails on any other type.
	/// </summary>
	void OnMenuTransition(Notification note)
	{
		MenuTransition transition = (MenuTransition)note.data;
		_fsm.PerformTransition(transition);
	}
	
	/// <summary>
	/// Transitions only from Playing. For example, AbortGame posts GameLost from Paused, which this
	/// ignores; from Playing it moves to GameOver before AbortGame's own transition runs, if the
	/// listener runs during the post.
	/// </summary>
	void OnGameOver(Notification note)
	{
		SoundManager.Stop(SoundEvent.SelectPowerUp_Loop, 0f);
		
		if (_fsm.CurrentStateID == MenuState.Playing)
		{
			_fsm.PerformTransition(MenuTransition.GameOver);
		}
	}
	
	public void OnMainMenuPlayButtonClickedMsg()
	{
		// Session length is truncated to whole seconds; for example, 12.8 s is sent as 12.
		float sessionLengthInSeconds = Time.time - _enteredMenuTime;
		Mixpanel.SendEvent("Tap Play",
		                   "seconds",
		                   (int)sessionLengthInSeconds);
		
		SceneFader.Instance.FadeToBlack(() =>
		{
			_fsm.PerformTransition(MenuTransition.ViewMap);
			SceneFader.Instance.FadeToScene(null);
		});
	}
	
	public void OnNextLevelButtonClickedMsg()
	{
		SceneFader.Instance.FadeToBlack(() =>
		{
			gameGraphics.SetActive(false);
			_fsm.PerformTransition(MenuTransition.ViewMap);
			SceneFader.Instance.FadeToScene(null);
		});
	}
	
	/// <summary>
	/// Endless mode restarts the endless sequence through the main menu, and multiplayer goes to
	/// the map and asks for a rematch. Otherwise the level is replayed, or, with no lives left,
	/// ReplayLevel is stored to run once lives are bought.
	/// </summary>
	public void OnReplayButtonClickedMsg()
	{
		if (EndlessModeManager.Instance.HasJustPlayedEndlessMode)
		{
			// for endless mode, we want to rebegin the endless sequence
			gameOverScreen.Hide();
			NotificationCenter.Post(NotificationType.HideInfoBar);
			SceneFader.Instance.FadeToBlack(() =>
			{
				gameGraphics.SetActive(false);
				_fsm.PerformTransition(MenuTransition.ReplayEndless);
				OnEndlessModeButtonClickedMsg();
				SceneFader.Instance.FadeToScene(null);
			});
		}
		else if (MultiplayerManager.Instance.IsPlayingAMultiplayerGame)
		{
			_fsm.PerformTransition(MenuTransition.ViewMap);
			MultiplayerManager.Instance.Rematch();
		}
		else
		{
			GetComponent<MapViewManager>().CancelMoveToNextLevel();
			
			if (LiveManager.Instance.Lives > 0)
			{
				ReplayLevel();
			}
			else
			{
				ShowNoMoreLivesDialog(ReplayLevel);
			}
		}
	}
	
	/// <summary>
	/// Saves the last selected node so that, on entering the map, its level info is reopened.
	/// </summary>
	void ReplayLevel()
	{
		_mapNodeIndexToLaunchLevelInfo = _lastMapNodeIndex;
		_fsm.PerformTransition(MenuTransition.Replay);
	}
	
	public void OnRequestLivesButtonClickedMsg()
	{
		FacebookHelper.Instance.RequestLives(null);
	}
	
	public void OnBackButtonClickedMsg()
	{
		SceneFader.Instance.FadeToBlack(() =>
		{
			_fsm.PerformTransition(MenuTransition.Back);
			SceneFader.Instance.FadeToScene(null);
		});
	}

	public void OnExitToMainMenuButtonClickedMsg()
	{
		AbortGame(MenuTransition.ExitToMainMenu);
	}
	
	public void OnExitToMapClickedMsg()
	{
		AbortGame(MenuTransition.ExitToMap);
	}

	/// <summary>
	/// Ends the current level and clears the game graphics before the transition.
	/// </summary>
	private void AbortGame(MenuTransition transition)
	{
		NotificationCenter.Post(NotificationType.AbortedGame);
		NotificationCenter.Post(NotificationType.GameLost);
		KillLevel();
		gameGraphics.SetActive(false);
		
		// When exiting to the map, the fade-in waits for the RestoredAtlases notification. The
		// handler removes itself on its first call, which is why action is declared before the
		// lambda that refers to it.
		if (transition == MenuTransition.ExitToMap)
		{
			NotificationCenter.OnNotificationDelegate action = null;
			action = (Notification note) => {
				NotificationCenter.RemoveListener(action, NotificationType.RestoredAtlases);
				SceneFader.Instance.FadeToScene(null);
			};
			
			NotificationCenter.AddListener(action, NotificationType.RestoredAtlases);
		}
		else
		{
			SceneFader.Instance.FadeToScene(null);
		}
		
		_fsm.PerformTransition(transition);
	}

	void OnPlayLevelButtonClicked(Notification note)
	{
		PlayLevel();
	}
	
	void OnShowNoMoreLivesDialog(Notification note)
	{
		ShowNoMoreLivesDialog(PlayLevel);
	}	

	/// <summary>
	/// Legal from MainMenu and ViewingMap; from other states the Play transition is not registered.
	/// </summary>
	public void PlayLevel()
	{
		_fsm.PerformTransition(MenuTransition.Play);
	}

	public void OnPauseButtonClickedMsg()
	{
		_fsm.PerformTransition(MenuTransition.Pause);
	}
	
	public void OnRestartButtonClickedMsg()
	{
		Mixpanel.SendEvent("Restart Clicked");

		RestartLevel();
	}

	/// <summary>
	/// Runs after fade-to-black. Endless play or just-finished endless play rebuilds the endless
	/// run from the main menu. Other modes kill the level and return to the map with the last node
	/// queued, so its level info reopens.
	/// </summary>
	void RestartLevel()
	{
		SceneFader.Instance.FadeToBlack(() =>
		{
			if (EndlessModeManager.Instance.IsPlayingEndlessMode || EndlessModeManager.Instance.HasJustPlayedEndlessMode)
			{
				// for endless mode, we want to rebegin the endless sequence
				NotificationCenter.Post(NotificationType.GameLost);
				KillLevel();
				
				gameGraphics.SetActive(false);
				_fsm.PerformTransition(MenuTransition.RestartEndless);
				EndlessModeManager.Instance.DeInit();
				OnEndlessModeButtonClickedMsg();
			}
			else
			{
				_mapNodeIndexToLaunchLevelInfo = _lastMapNodeIndex;
				NotificationCenter.Post(NotificationType.GameLost);
				KillLevel();
				_fsm.PerformTransition(MenuTransition.Restart);
			}
			
			SceneFader.Instance.FadeToScene(null);
		});
	}
	
	public void OnContinueButtonClickedMsg()
	{
		_fsm.PerformTransition(MenuTransition.Continue);
	}
	
	/// <summary>
	/// A level index of -1 is passed when no level is chosen from this button.
	/// </summary>
	public void OnMultiplayerButtonClickedMsg()
	{
        HandleMultiplayerButton(-1);
    }
	
	/// <summary>
	/// When resuming, it selects the saved level's leaderboard node; otherwise it selects node 12.
	/// When endless mode is not enabled, a locked-mode dialog is shown instead.
	/// </summary>
	public void OnEndlessModeButtonClickedMsg()
	{
		if (EndlessModeManager.IsEndlessEnabled)
		{
			EndlessModeManager.Instance.Play();
			int puzzleIndex;
			
			int levelIndexToContinue = TilePuzzleController.GetLevelIndexToContinue();
			
			if (levelIndexToContinue == -1)
			{
				puzzleIndex = 12;
			}
			else
			{
				puzzleIndex = MapViewManager.GetLeaderBoardIdForLevelIndex(levelIndexToContinue);
			}
			
			NotificationCenter.Post(NotificationType.UI_SelectedMapNode, puzzleIndex);
		}
		else
		{
			ModalDialogInfo info = new ModalDialogInfo("playSubMenu.endless",
			                                           string.Format(Localization.Get("endlessMode.locked.text"),5));
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		}
	}
	
	public void OnSelectedLevelForMultiplayerMsg()
	{
		HandleMultiplayerButton(LevelLauncher.Instance.CurrentLevelIndex);
	}
	
	/// <summary>
	/// Stores the chosen level on MultiplayerManager before opening opponent selection, or shows a
	/// locked dialog when multiplayer is disabled.
	/// </summary>
	void HandleMultiplayerButton( int levelIndex)
	{
		if (MultiplayerManager.IsMultiplayerEnabled)
		{
			MultiplayerManager.Instance.selectedLevelIndex = levelIndex;
			selectOpponentDialog.Show();
		}
		else
		{
			ModalDialogInfo info = new ModalDialogInfo("multiplayer.menuButton",
			                                           string.Format(Localization.Get("multiplayer.locked.text"),5));
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
		}
	}
	
	/// <summary>
	/// Stores the action to run when lives are bought; a later call replaces any earlier action.
	/// </summary>
	void ShowNoMoreLivesDialog(Action onBoughtLivesAction)
	{
		_onBoughtLivesAction = onBoughtLivesAction;
		noMoreLivesDialog.Show();
	}
	
	/// <summary>
	/// Runs the stored action, such as PlayLevel or ReplayLevel; it does nothing if no action has
	/// been stored.
	/// </summary>
	void OnBoughtLives(Notification note)
	{
		if (_onBoughtLivesAction != null)
		{
			_onBoughtLivesAction();
		}
	}
	
	/// <summary>
	/// After the KillLevel notification, it forces a garbage collection and unloads unused assets
	/// to free the level's memory.
	/// </summary>
	void KillLevel()
	{
		NotificationCenter.Post(NotificationType.KillLevel);
		GC.Collect();
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Records each selected node so that replay and restart can queue it for the next map entry.
	/// </summary>
	void OnSelectedMapNode(Notification note)
	{
		_lastMapNodeIndex = (int)note.data;
	}
	
	void OnStoryBoardFinished(Notification note)
	{
		StartLevel();
	}
	
	void OnBoardDoorClosed(Notification note)
	{
		KillLevel();
	}
	
	/// <summary>
	/// Reports MainMenu before Start has created the FSM.
	/// </summary>
	public MenuState CurrentState
	{
		get{
			if (_fsm == null)
			{
				return MenuState.MainMenu;
			}
			
			return _fsm.CurrentStateID;
		}
	}
	
	/// <summary>
	/// Shows the SHD dialog only when no dialog is open and the main menu or map is showing.
	/// Otherwise it subscribes to ViewingMap to retry later, and removes that retry listener once
	/// it succeeds.
	/// </summary>
	void OnDownloadedSHDAtlases(Notification note)
	{
		if (Dialog.NumOfDialogs == 0 &&
		    (CurrentState == MenuState.MainMenu || CurrentState == MenuState.ViewingMap))
		{
			Mixpanel.SendEvent("SHD graphics downloaded");
			useSHDDialog.Show();
			NotificationCenter.RemoveListener(OnDownloadedSHDAtlases, NotificationType.ViewingMap);
		}
		else
		{
			NotificationCenter.AddListener(OnDownloadedSHDAtlases, NotificationType.ViewingMap);
		}
	}
	
	/// <summary>
	/// Tears down the persistent managers and pools, then loads the scene at sceneIndex.
	/// </summary>
	public static void RestartAndLoadScene(int sceneIndex)
	{
		Dialog.ResetStack();
		
		// Order is important:
		Destroy(Instance.gameObject);
		
		// Pooler should be stopped here to prevent any prepooling coroutine busy having Pool.GetFromPool() and spawn
		// an object before prepooling coroutine finishes its prepooling cycle.
		PrePooler.Instance.StopAllCoroutines();
		
		Destroy(TilePrefabsManager.Instance.gameObject);
		
		Pool.ClearAllPools();
		
		// This gets rid of Pool wrapper, i.e. name of one "Pools" gameObject.
		Destroy(GameObject.Find("Pools"));
		
		// Scene loading completes later, so the sound stop below still runs in the current frame.
		SceneManager.LoadScene(sceneIndex);
		SoundManager.Instance.StopAllSounds();
	}	
	
	/// <summary>
	/// Debug GUI drawn through the immediate-mode GUILayout calls.
	/// </summary>
	void OnDebugView()
	{
		if (GUILayout.Button("Reload Game"))
		{
			RestartAndLoadScene(1);
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label("Leave free space");
		string toLeaveFreeStr = GUILayout.TextField(_toLeaveFree.ToString());
		// The text field is re-parsed on every GUI pass; unparsable text such as "abc" sets
		// _toLeaveFree to 0.
		long.TryParse(toLeaveFreeStr, out _toLeaveFree);
		GUILayout.EndHorizontal();

		if (GUILayout.Button("Fill up Free Space " + _freeDiskSpace))
		{
			// Reads the current free space asynchronously, then starts filling from that value.
			FreeDiskSpaceFetcher.RetrieveFreeDiskSpace(
				(long diskSpace) =>
				{
					_freeDiskSpace = diskSpace;
					StartCoroutine(FillDiskCoroutine());
				});
		}
	}
	
	/// <summary>
	/// Fills persistent storage with 1 MiB (1048576-byte) blocks, one per frame, under a random
	/// file name so runs don't overwrite each other. It stops when a block no longer fits, when
	/// cached free space falls to _toLeaveFree or below, or when it falls to 3 MiB (3145728 bytes)
	/// or below.
	/// </summary>
	IEnumerator FillDiskCoroutine()
	{
		string directoryPath = Application.persistentDataPath;
		string filename = "dummy" + UnityEngine.Random.Range(0, int.MaxValue);
		
		System.IO.FileStream f = new System.IO.FileStream(string.Format("{0}/{1}", directoryPath, filename), System.IO.FileMode.Create, System.IO.FileAccess.Write);
		int writeBurst = 1024 * 1024;
		byte[] bytes = new byte[writeBurst];
		
		while (FreeDiskSpaceFetcher.HasEnoughDiskSpaceFor(writeBurst) && _freeDiskSpace > _toLeaveFree && _freeDiskSpace > 3 * writeBurst)
		{
			f.Write(bytes, 0, bytes.Length);

			// Refreshes the loop condition from the fetcher's cached value after each block is
			// written.
			_freeDiskSpace = FreeDiskSpaceFetcher.cachedFreeDiskSpace;

			yield return null;
		}

		f.Flush();
		f.Close();
	}
	
	/// <summary>
	/// The notification data must be a ModalDialogInfo.
	/// </summary>
	void OnDequeueModalDialog(Notification note)
	{
		StartCoroutine(DequeueModalDialogCoroutine((ModalDialogInfo)note.data));
	}
	
	/// <summary>
	/// Waits one frame before reposting the dialog as a show request.
	/// </summary>
	IEnumerator DequeueModalDialogCoroutine(ModalDialogInfo info)
	{
		yield return null;
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, info);
	}
}
