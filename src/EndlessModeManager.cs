/*
 * Runs an endless mode in which the player and a computer opponent called the phoenix take turns
 * forming words on the same tile board, while a lives counter and a moving bridge sprite track the
 * player's progress. A five-state machine, advanced by notifications for matched words and idle
 * boards, alternates the turns and turns input on and off. Round wins raise a consecutive-win
 * counter that eventually grants a life. Every tenth round reached with a win loads a random
 * level. Lives, rounds and streak are saved and restored through a two-part binary serialization.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

public class EndlessModeManager : MonoBehaviour 
{
	public const int LEVEL_INDEX_FOR_ENDLESS_MODE = 12;
	public const int ENDLESS_LEADERBOARD_ID = -99999;
	public const int LEVEL_NUMBER_WHEN_TO_ENABLE = 5;
	/// <summary>
	/// Local X the phoenix sprite slides in from and back out to on each of its turns.
	/// </summary>
	const float OFFSCREEN_PHOENIX_POS_X = 700;
	/// <summary>
	/// Used both as the number of consecutive wins that earns a life and as the spacing in rounds
	/// between level changes.
	/// </summary>
	const int CHANGE_LEVEL_THRESHOLD = 10;

	enum EndlessModeState
	{
		NULL,
		PlayerFormingWord,
		PhoenixWaitingForIdleBoard,
		PhoenixThinking,
		PhoenixFormingWord
	}
	
	enum EndlessModeTransition
	{
		NULL,
		WordSubmitted,
		NoWordFound,
		BoardIdled,
		PhoenixFoundWord
	}
	
	static EndlessModeManager _instance;
	
	/// <summary>
	/// Lazily finds the component in the scene on first access and logs an error if none exists, so
	/// callers may receive null.
	/// </summary>
	public static EndlessModeManager Instance 
	{
		get 
		{
			if (_instance == null) 
			{
				_instance = FindObjectOfType(typeof(EndlessModeManager)) as EndlessModeManager;

				if (_instance == null) 
				{
					Debug.LogError("No gameObject with EndlessModeManager component exists. Make sure to create a gameObject with EndlessModeManager component");
				} 
			}
			return _instance;
		}
	}

	void Awake()
	{
		// Keeps a single instance alive across scene loads by destroying any later duplicate.
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning("EndlessModeManager instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			Destroy(gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	public UISprite phoenixGodThinking; 
	public Transform playersLettersAnchor;
	public Transform phoenixCompareLettersAnchor;
	public Transform playerCompareLettersAnchor;

	public Transform[] bridgePositionMarkers;
	public UISprite[] livesSprites;
	/// <summary>
	/// Alpha captured in Start so the life sprites can be restored after blinking or dimming.
	/// </summary>
	float _originalLifeAlpha;

	public UISprite bridge;
	public BoardDoor boardDoor;

	public UIPanel boardPanel;

	public LevelBackgroundSelector backgroundSelector;

	int _livesLeft;
	int _consecutiveWonRounds;
	int _playerWordScore;
	int _phoenixWordScore;
	float _originalPhoenixPosX;
	int _nextLevelChange;
	Vector3 _originalBridgePos;

	FSMSystem<EndlessModeTransition, EndlessModeState> _fsm;

	// Debug only members
	int _forcedNextLevelNumber;

	/// <summary>
	/// Life slot i is drawn at full alpha when i &lt; lives and at half alpha otherwise. The bridge
	/// sits on the marker at index lives, so there are MaxLives + 1 markers.
	/// </summary>
	public int LivesLeft
	{
		get { return _livesLeft; }

		set
		{
			int previousValue = _livesLeft;

			// Clamped only from above: with MaxLives 3, setting 5 stores 3, and if 3 was already
			// stored nothing else changes.
			_livesLeft = Mathf.Min(MaxLives, value);

			if (previousValue != _livesLeft)
			{
				// Stop coroutines if one was running for lives cells (life gain or move animations).
				for (int i = 0; i < MaxLives; ++i)
				{
					livesSprites[i].StopAllCoroutines();
					livesSprites[i].alpha = _originalLifeAlpha;
				}

				for (int i = _livesLeft; i < MaxLives; ++i)
				{
					livesSprites[i].alpha = _originalLifeAlpha / 2;
				}

				if (_livesLeft < previousValue)
				{
					NotificationCenter.Post(NotificationType.EndlessLifeLost, previousValue);

					// Losing a life also discards the win streak that was building toward the next
					// life.
					ConsecutiveWonRounds = 0;
				}
				else
				{
					StartCoroutine(DelayedPostEndlessLifeGainedCoroutine(previousValue));
				}

				// Save game after a life is gained or a life is lost.
				if (TilePuzzleController.Instance != null)
				{
					TilePuzzleController.Instance.BackupGameState();
				}

				float bridgeMoveDelay = (previousValue == 0) ? 3 : 1; // If game was lost before, wait for game lost animation to finish
				MyTween.Ease bridgeMoveEase = (previousValue == 0) ? MyTween.Ease.linear : MyTween.Ease.easeOutCubic;

				// While a saved game is being restored, the bridge is placed on its marker at once
				// instead of being animated.
				if (IsInitialisingResumedLevel)
				{
					bridge.transform.position = bridgePositionMarkers[_livesLeft].position;
				}
				else
				{
					bridge.MoveTo(bridgePositionMarkers[_livesLeft].position, bridgeMoveDelay, 0, MyTween.CoordinateSystem.Global, bridgeMoveEase);
					SoundManager.Play(SoundEvent.BridgeMoving);
				}
			}

			// Checked even when the value did not change, so assigning 0 again posts the continue
			// offer again.
			if (_livesLeft == 0)
			{
				NotificationCenter.Post(NotificationType.OfferToContinuePlaying);
			}
		}
	}

	/// <summary>
	/// Announces each gained life one second apart. Going from 1 to 3 lives pulses slots 1 and 2
	/// and posts 2, then 3.
	/// </summary>
	IEnumerator DelayedPostEndlessLifeGainedCoroutine(int previousValue)
	{
		int i = previousValue + 1;

		while (i <= _livesLeft)
		{
			(livesSprites[i-1]).ScaleTo(Vector3.one * 2, 0.5f, 0, MyTween.Ease.easeOutCubic, null, MyTween.Loop.pingPong, 1);
			NotificationCenter.Post(NotificationType.EndlessLifeGained, i);

			yield return new WaitForSeconds(1);

			++i;
		}
	}
	
	int ConsecutiveWonRounds
	{
		get { return _consecutiveWonRounds; }

		set 
		{
			// The new streak is stored only while a puzzle controller exists; otherwise the old
			// value stays and the checks below still run on it.
			if (TilePuzzleController.Instance != null && value != _consecutiveWonRounds)
			{
				_consecutiveWonRounds = value;
			}

			// At 10 wins the streak becomes a life and restarts at 0. At full lives the increment
			// is clamped away and the streak is still reset.
			if (_consecutiveWonRounds >= CHANGE_LEVEL_THRESHOLD)
			{
				LivesLeft += 1;
				_consecutiveWonRounds = 0;
			}
			else if (LivesLeft < MaxLives)
			{
				// From the seventh win the next life slot blinks faster as the streak grows: the
				// period is 1s at 7, 0.5s at 8 and about 0.33s at 9.
				if (_consecutiveWonRounds >= (CHANGE_LEVEL_THRESHOLD - 3))
				{
					float blinkingSpeed = 1.0f / (_consecutiveWonRounds - (CHANGE_LEVEL_THRESHOLD - 3) + 1);
					livesSprites[_livesLeft].StopAllCoroutines();
					livesSprites[_livesLeft].alpha = 1;

					livesSprites[_livesLeft].FadeTo(0.0f, blinkingSpeed, 0,null,MyTween.Loop.pingPong);
				}

				// Moves the bridge part of the way toward the next life's marker. With 5 wins it
				// sits halfway between the markers for the current and next life count.
				float percent = _consecutiveWonRounds / (float)CHANGE_LEVEL_THRESHOLD; 

				// Indexing at _livesLeft + 1 stays in range because this branch runs only below
				// MaxLives.
				Vector3 delta = bridgePositionMarkers[_livesLeft + 1].position - bridgePositionMarkers[_livesLeft].position;
				bridge.MoveTo(bridgePositionMarkers[_livesLeft].position + (delta * percent), 1, 0, MyTween.CoordinateSystem.Global, MyTween.Ease.easeOutCubic);

				SoundManager.Play(SoundEvent.BridgeMoving);
			}
		}
	}

	int MaxLives
	{ 
		// One fewer than the markers, because marker 0 is the position for zero lives.
		get { return bridgePositionMarkers.Length - 1; }
	}

	public int RoundNumber
	{
		private set;
		get;
	}

	public bool IsPlayingEndlessMode
	{
		private set;
		get;
	}

	public bool HasJustPlayedEndlessMode
	{
		private set;
		get;
	}

	public int PlayerWordScore
	{
		get { return _playerWordScore; }
	}

	public int PhoenixWordScore
	{
		get { return _phoenixWordScore; }
	}

	public static bool IsEndlessEnabled
	{
		// The condition tests the number of levels the player completed instead of the highest level he completed.
		get { return StatsManager.NumOfLevelsCompleted >= LEVEL_NUMBER_WHEN_TO_ENABLE; }
	}

	/// <summary>
	/// True in every state other than the player's own turn.
	/// </summary>
	public bool IsPhoenixTurn
	{
		get 
		{ 
			return _fsm.CurrentStateID != EndlessModeState.PlayerFormingWord;
		}
	}
	
	/// <summary>
	/// Records the starting alpha and positions that OnGameStart and the phoenix animations return
	/// to.
	/// </summary>
	void Start()
	{
		_originalLifeAlpha = livesSprites[0].alpha;
		_originalPhoenixPosX = phoenixGodThinking.transform.localPosition.x;
		_originalBridgePos = bridge.transform.localPosition;

		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		DebugViewManager.OnDebugView += OnDebugView;		
	}

	void OnDestroy()
	{
		// Skips teardown during application quit.
		if (App.isQuitting)
			return;

		DeInit();

		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		DebugViewManager.OnDebugView -= OnDebugView;		
	}

	void OnDebugView()
	{
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("- Endless Life"))
		{
			LivesLeft -= 1;
		}
		if (GUILayout.Button("+ Endless Life"))
		{
			LivesLeft += 1;
		}
		if (GUILayout.Button("Win Round"))
		{
			NextRound(true);
		}
		if (GUILayout.Button("Loose Round"))
		{
			NextRound(false);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// The typed value is a 1-based level number, which is converted to an index when the jump
		// is requested.
		int.TryParse(GUILayout.TextField(_forcedNextLevelNumber.ToString()), out _forcedNextLevelNumber);
		if (GUILayout.Button("Jump to Endless Forced Level"))
		{
			StartCoroutine(LoadNextLevelCoroutine(_forcedNextLevelNumber - 1));
			DebugViewManager.isShowingDebug = false;
		}
		GUILayout.EndHorizontal();
		if (GUILayout.Button("Next Endless Level"))
		{
			LoadNextRandomLevel();
			DebugViewManager.isShowingDebug = false;
		}
	}

	void Update()
	{
		if (IsPlayingEndlessMode && _fsm != null)
			_fsm.Update();
	}

	/// <summary>
	/// Life sprites are visible only in endless mode. The first endless round starts as a round
	/// that was not won, so it does not add to the streak.
	/// </summary>
	void OnGameStart(Notification note)
	{
		for (int i = 0; i < livesSprites.Length; ++i)
		{
			livesSprites[i].gameObject.SetActive(IsPlayingEndlessMode);
		}

		boardPanel.alpha = 1;
		
		bridge.transform.localPosition = _originalBridgePos;

		if (!IsPlayingEndlessMode) 
		{
			HasJustPlayedEndlessMode = false;
		}
		else
		{
			NextRound(false);
		}
	}

	/// <summary>
	/// Lives are refilled before the listeners and the state machine are set up. When the stored
	/// count differs from the maximum, the LivesLeft setter runs its life-gain path, including a
	/// game backup and a bridge move.
	/// </summary>
	void Init()
	{
		RoundNumber = 0;
		_nextLevelChange = CHANGE_LEVEL_THRESHOLD;
		LivesLeft = MaxLives;
		IsPlayingEndlessMode = true;
		HasJustPlayedEndlessMode = true;

		NotificationCenter.AddListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.AddListener(OnLeftGameOverScreen, NotificationType.LeftGameOverScreen);
		NotificationCenter.AddListener(OnAbortedGame, NotificationType.AbortedGame);
		NotificationCenter.AddListener(OnUserProcessedOfferToContinuePlayingDialog, NotificationType.UserProcessedOfferToContinuePlayingDialog);

		InitFSM();
	}
	
	/// <summary>
	/// Removes every listener this class may have registered, including those added by state hooks.
	/// Clearing _fsm stops Update from driving the machine.
	/// </summary>
	public void DeInit()
	{
		phoenixGodThinking.gameObject.SetActive(false);
		IsPlayingEndlessMode = false;

		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
		NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnLeftGameOverScreen, NotificationType.LeftGameOverScreen);
		NotificationCenter.RemoveListener(OnAbortedGame, NotificationType.AbortedGame);
		NotificationCenter.RemoveListener(OnUserProcessedOfferToContinuePlayingDialog, NotificationType.UserProcessedOfferToContinuePlayingDialog);
		NotificationCenter.RemoveListener(OnPlayerWordMatched, NotificationType.WordMatched);
		NotificationCenter.RemoveListener(OnBoardIdled, NotificationType.PuzzleIdleState);
		NotificationCenter.RemoveListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);

		_fsm = null;
	}

	void OnUserProcessedOfferToContinuePlayingDialog(Notification note)
	{
		// A value of -1 means the offer was declined and the game is lost. Any other value refills
		// all lives.
		int life = (int)note.data;

		if (life == -1)
		{
			TilePuzzleController.Instance.ShowEndOfGameAnimations(TilePuzzleTransition.LoseGame);
		}
		else
		{
			LivesLeft = MaxLives;
		}
	}

	void OnGameOver(Notification note)
	{
		StartCoroutine(Mixpanel.SendMeedEngagementEventCoroutine(RoundNumber));
		// Marks the level as resumed when the game ends.
		TilePuzzleController.alreadyResumedLevel = true;
	}

	void OnLeftGameOverScreen(Notification note)
	{	
		DeInit();
	}

	void OnAbortedGame(Notification note)
	{
		DeInit();
	}

	/// <summary>
	/// Turns form a cycle. The player's submitted word leads to waiting for the board to settle,
	/// then the phoenix thinks. It either finds a word, forms it and hands back after the next idle
	/// board, or finds none and returns control to the player directly.
	/// </summary>
	void InitFSM()
	{
		_fsm = new FSMSystem<EndlessModeTransition, EndlessModeState>("endlessModeFSM", null);

		// Player forming word
		var state = new FSMState<EndlessModeTransition, EndlessModeState>(EndlessModeState.PlayerFormingWord);
		state.AddTransition(EndlessModeTransition.WordSubmitted, EndlessModeState.PhoenixWaitingForIdleBoard);
		state.DoBeforeEntering = delegate()  
		{
			EnableInput();
			NotificationCenter.AddListener(OnPlayerWordMatched, NotificationType.WordMatched);
			// Game-state backups on idle boards are listened for only during the player's turn and
			// are removed on leaving it.
			NotificationCenter.AddListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
		};
		state.DoBeforeLeaving = delegate()
		{
			NotificationCenter.RemoveListener(OnPuzzleIdleState, NotificationType.PuzzleIdleState);
		};
		_fsm.AddState(state);
			
		// Waiting for idle board
		state = new FSMState<EndlessModeTransition, EndlessModeState>(EndlessModeState.PhoenixWaitingForIdleBoard);
		state.AddTransition(EndlessModeTransition.BoardIdled, EndlessModeState.PhoenixThinking);
		state.DoBeforeEntering = delegate()
		{
			NotificationCenter.AddListener(OnBoardIdled, NotificationType.PuzzleIdleState);
		};
		// Input is disabled on every update in each phoenix state, not just once.
		state.Update += DisableInput;
		_fsm.AddState(state);
		
		// Phoenix thinking
		state = new FSMState<EndlessModeTransition, EndlessModeState>(EndlessModeState.PhoenixThinking);
		state.AddTransition(EndlessModeTransition.PhoenixFoundWord, EndlessModeState.PhoenixFormingWord);
		state.AddTransition(EndlessModeTransition.NoWordFound, EndlessModeState.PlayerFormingWord);
		state.DoBeforeEntering += OnEnteringPhoenixThinkingState;
		state.Update += DisableInput;
		_fsm.AddState(state);

		// Phoenix forming word
		state = new FSMState<EndlessModeTransition, EndlessModeState>(EndlessModeState.PhoenixFormingWord);
		state.AddTransition(EndlessModeTransition.BoardIdled, EndlessModeState.PlayerFormingWord);
		state.DoBeforeEntering = delegate() 
		{
			NotificationCenter.AddListener(OnBoardIdled, NotificationType.PuzzleIdleState);
		};
		state.Update += DisableInput;
		_fsm.AddState(state);
	}

	public void Play()
	{
		Init();
	}

	void OnPuzzleIdleState(Notification note)
	{
		// Save current state of the puzzle
		TilePuzzleController.Instance.BackupGameState();
	}

	/// <summary>
	/// Unsubscribes itself so a single submitted word causes only one transition.
	/// </summary>
	void OnPlayerWordMatched(Notification note)
	{
		string word = (string)note.data;
		_playerWordScore = StatsManager.GetScoreForWord(word);

		NotificationCenter.RemoveListener(OnPlayerWordMatched, NotificationType.WordMatched);

		_fsm.PerformTransition(EndlessModeTransition.WordSubmitted);
	}

	/// <summary>
	/// One-shot handler; each state that needs it registers it again on entry.
	/// </summary>
	void OnBoardIdled(Notification note)
	{
		NotificationCenter.RemoveListener(OnBoardIdled, NotificationType.PuzzleIdleState);
		_fsm.PerformTransition(EndlessModeTransition.BoardIdled);
	}

	void DisableInput()
	{
		GameInput.IsSwipingEnabled = false;
		GameInput.isLetterSelectingEnabled = false;
		NotificationCenter.Post(NotificationType.EnableLetterSelection, false);
	}

	void EnableInput()
	{
		GameInput.IsSwipingEnabled = true;
		GameInput.isLetterSelectingEnabled = true;
		NotificationCenter.Post(NotificationType.EnableLetterSelection, true);
	}

	void OnEnteringPhoenixThinkingState()
	{
		phoenixGodThinking.gameObject.SetActive(true);
		Vector3 localPos = phoenixGodThinking.transform.localPosition;
		localPos.x = OFFSCREEN_PHOENIX_POS_X;
		phoenixGodThinking.transform.localPosition = localPos;
		phoenixGodThinking.MoveXTo(_originalPhoenixPosX, 0.25f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);

		NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);

		Tile[] letters = TilePuzzleController.Instance.FindAllLetterTiles(true);

		char[] allLetters = new char[letters.Length];
		for (int i = 0; i < letters.Length; ++i)
		{
			allLetters[i] = letters[i].Letter;
		}

		// The result is cleared before the lookup so the coroutine below waits for this lookup's
		// callback. If the callback runs synchronously, the list is already set when the coroutine
		// starts.
		_foundWords = null;
		WordMatcher.Instance.GetWordsSameLengthAsLastWordWithLetters(allLetters, delegate(List<string> longestWords)
		{	
			_foundWords = longestWords;
		});

		StartCoroutine(SelectLettersAndSubmitCoroutine(letters));
	}

	List<string> _foundWords;
	IEnumerator SelectLettersAndSubmitCoroutine(Tile[] letterTiles)
	{
        // Started by name so that StopCoroutine with the same string can end it later.
        StartCoroutine("ListenForTapToFastForwardCoroutine");

		NotificationCenter.Post(NotificationType.EnableLetterSelection, false);

		// Polls once per frame until the word lookup reports back.
		while (_foundWords == null)
		{
			yield return null;
		}

		NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);

		// With no candidate words the phoenix scores 0, the round counts as a player win, and
		// fast-forward speed is reset.
		if (_foundWords.Count == 0)
		{
			_fsm.PerformTransition(EndlessModeTransition.NoWordFound);

			_phoenixWordScore = 0;
			NotificationCenter.Post(NotificationType.EncouragePlayer, "endlessMode.noWordFoundByPhoenix");
			NotificationCenter.Post(NotificationType.CompareWordScoresForEndlessModeRound, false);

			yield return new WaitForSeconds(1);
			NotificationCenter.Post(NotificationType.EncouragePlayer, "endlessMode.turnResult.win");

			yield return new WaitForSeconds(1);
			NextRound(true);

			phoenixGodThinking.MoveXTo(OFFSCREEN_PHOENIX_POS_X, 0.25f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);

			StopCoroutine("ListenForTapToFastForwardCoroutine");

			if (Time.timeScale > 1)
			{
				Time.timeScale = 1;
			}
		}
		else
		{
			_fsm.PerformTransition(EndlessModeTransition.PhoenixFoundWord);

			string word = null;
			_phoenixWordScore = 0;

			// Before any endless game has been recorded and during rounds 1 to 5, the phoenix
			// picks a random candidate. Otherwise it picks the highest-scoring one, keeping the
			// first on ties, since only a strictly greater score replaces it.
			bool shouldUseRandomWord = (StatsManager.TimesPlayedEndless == 0) || (RoundNumber <= 5);

			if (shouldUseRandomWord)
			{
				int randomIndex = UnityEngine.Random.Range(0, _foundWords.Count);
				
				word = _foundWords[randomIndex];
				_phoenixWordScore = StatsManager.GetScoreForWord(word);
			}
			else
			{
				for (int i = 0; i < _foundWords.Count; ++i)
				{
					int score = StatsManager.GetScoreForWord(_foundWords[i]);
					
					if (score > _phoenixWordScore)
					{
						_phoenixWordScore = score;
						word = _foundWords[i];
					}
				}
			}

			// For each character, the first unselected tile with that letter is selected, so a
			// word with a repeated letter uses different tiles for each copy. A character with no
			// matching tile is passed over with no delay.
			for (int i = 0; i < word.Length; ++i)
			{
				foreach (Tile tile in letterTiles)
				{
					if (word[i] == tile.Letter && !tile.IsLetterSelected)
					{
						tile.SelectedLetter();
						NotificationCenter.Post(NotificationType.LetterSelected, tile);
						NotificationCenter.Post(NotificationType.EnableLetterSelection, false);

						yield return new WaitForSeconds(0.25f);

						break;
					}
				}
			}

			yield return new WaitForSeconds(1);
			StopCoroutine("ListenForTapToFastForwardCoroutine");

			phoenixGodThinking.MoveXTo(OFFSCREEN_PHOENIX_POS_X, 0.25f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
			NotificationCenter.Post(NotificationType.ShowEndlessModeComparePanel);

			yield return new WaitForSeconds(0.5f);

			NotificationCenter.Post(NotificationType.CompareWordScoresForEndlessModeRound, true);
			NotificationCenter.Post(NotificationType.ProcessWordImmediately);

			// Dims the board to half alpha while scores are compared. NextRound fades it back to
			// full.
			boardPanel.ValueTo(boardPanel.alpha, 0.5f, 0.5f, (val) => boardPanel.alpha = val);
		}
	}

	IEnumerator ListenForTapToFastForwardCoroutine()
	{
		while (true)
		{
			if (Input.GetMouseButtonDown(0))
			{
				// A tap triples the game speed, which also shortens the WaitForSeconds delays in
				// the phoenix coroutine.
				Time.timeScale = 3;
			}

			yield return null;
		}
	}

	public void NextRound(bool wasLastRoundWon)
	{
		if (wasLastRoundWon)
		{
			ConsecutiveWonRounds++;
		}
		
		RoundNumber++;

		// The first round is not backed up here.
		if (RoundNumber > 1) 
		{
			// After the first round, save game after each round was played.
			TilePuzzleController.Instance.BackupGameState();
		}

		boardPanel.ValueTo(boardPanel.alpha, 1, 0.5f, (val) => boardPanel.alpha = val);

		StartCoroutine(DelayedAnnouncementOfNextRound(wasLastRoundWon));
	}
	
	IEnumerator DelayedAnnouncementOfNextRound(bool wasLastRoundWon)
	{
		yield return new WaitForSeconds(0.5f);

		string roundText = String.Format(Localization.Get("endlessMode.roundNumber"), RoundNumber);
		
		NotificationCenter.Post(NotificationType.EncouragePlayerFromLeftOfScreen, roundText);

		// The level changes only on a won round at or past the scheduled round. If round 10 is
		// lost but round 12 is won, the level changes at 12 and the next change is scheduled for
		// 22.
		if (wasLastRoundWon && RoundNumber >= _nextLevelChange)
		{
			yield return new WaitForSeconds(1);

			_nextLevelChange = RoundNumber + CHANGE_LEVEL_THRESHOLD;

			LoadNextRandomLevel();
		}
	}

	void LoadNextRandomLevel()
	{
		// ignore levels 0 - 4 : we prefer to replay 5 - event.
		int nextLevelIndex = UnityEngine.Random.Range(5, GameConstants.NUM_OF_LEVELS);
		StartCoroutine(LoadNextLevelCoroutine(nextLevelIndex));
	}

	IEnumerator LoadNextLevelCoroutine(int levelIndex)
	{
		TilePuzzleController.alreadyResumedLevel = true;
		
		boardDoor.Close();
		EndlessModeTutorial.Instance.ShowRandomPhoenixForNextLevel();
		yield return new WaitForSeconds(2);

		// The backup of the previous level is discarded before that level is killed and the new
		// one launched.
		TilePuzzleController.DestroyGameStateBackup();

		backgroundSelector.ChangeBackgroundRandomly();

		NotificationCenter.Post(NotificationType.KillLevel);

		LevelLauncher levelLauncher = GetComponent<LevelLauncher>();

		// Every fifth level is a bonus level.
		// As long as we don't have bonus levels for endless mode, skip this levele and replace it by the previous level.
		if ((levelIndex + 1) % 5 == 0)
		{
			levelIndex--;
		}

		levelLauncher.LaunchLevelForEndless(MapViewManager.GetLeaderBoardIdForLevelIndex(levelIndex));
		
		boardDoor.Open();
	}

	public void SerializePart1(BinaryWriter b)
	{
		b.Write(IsPlayingEndlessMode);
	}

	/// <summary>
	/// Written in the same order DeserializePart2 reads it back. Lives are stored as a single byte.
	/// </summary>
	public void SerializePart2(BinaryWriter b)
	{
		if (IsPlayingEndlessMode)
		{
			b.Write(RoundNumber);
			b.Write((byte)LivesLeft);
			b.Write(ConsecutiveWonRounds);

			backgroundSelector.Serialize(b);
		}
	}

	public bool IsInitialisingResumedLevel
	{
		private set;
		get;
	}

	public void DeserializePart1(BinaryReader b)
	{
		// A resumed endless game sets the flag so the LivesLeft setter snaps the bridge instead of
		// animating it until part 2 finishes.
		IsPlayingEndlessMode = b.ReadBoolean();
		if (IsPlayingEndlessMode)
		{
			IsInitialisingResumedLevel = true;
		}
	}

	public void DeserializePart2(BinaryReader b)
	{
		if (IsPlayingEndlessMode)
		{
			// Restored one lower because NextRound increments RoundNumber before announcing it, so
			// the next round started brings back the saved number.
			RoundNumber = b.ReadInt32() - 1;
			LivesLeft = b.ReadByte();
			// Restoring the streak goes through its setter, so it is ignored without a puzzle
			// controller, and it may blink a life slot and move the bridge toward the next marker.
			ConsecutiveWonRounds = b.ReadInt32();

			backgroundSelector.Deserialize(b);

			IsInitialisingResumedLevel = false;
		}
	}
}
