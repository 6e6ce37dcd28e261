/*
 * Runs a one-time, two-part tutorial in multiplayer games: a normal-gameplay part (six steps) and
 * a deciphering part (five steps), each a step counter that advances on notifications and posts a
 * TutorialStep to be shown. GameStart, ContinueTutorial, ReceivedAnagram, DecipheredWord,
 * word-building and word-sent notifications all funnel into NextStep, which waits one frame and
 * then runs whichever part _isDecipheringWord selects. An incoming anagram interrupts the normal
 * part, switches to the deciphering part, and returns to the interrupted step when that part ends.
 * Completion of each part is saved in AVPrefs, and DecipherBot reads the same two flags to hold
 * back its actions until the tutorial has been seen.
 */
using UnityEngine;
using System.Collections;

public class DecipherTutorial : MonoBehaviour
{
	// Components and Objects
	public Transform sendButton;
	public Transform objectiveScore;
	public Transform decipherWordPowerup;
	
	// Variables
	private static DecipherTutorial _instance;
	/// <summary>
	/// Index of the last normal-gameplay step shown; 0 means none yet, and NextStepNormalGameplay
	/// increments it before choosing the step.
	/// </summary>
	private int _stepNumberNormalGameplay;
	/// <summary>
	/// Index of the last deciphering step shown, counted the same way as the normal-gameplay step.
	/// </summary>
	private int _stepNumberDecipheringWord;
	
	/// <summary>
	/// Selects which step counter NextStep advances.
	/// </summary>
	private bool _isDecipheringWord; // otherwise in normal gameplay part
	
	//--------------------------------------------
    // Instance Property
	//--------------------------------------------
	public static DecipherTutorial Instance
	{
		get
		{
			if (_instance == null)
			{
				// Lazily finds a scene object on first access, so callers such as DecipherBot can
				// reach the tutorial before its Awake has run.
				_instance = FindObjectOfType(typeof(DecipherTutorial)) as DecipherTutorial;
				
				// Object not found
				if (_instance == null)
				{
					Debug.LogError("No gameObject with DecipherTutorial component exists. Make sure to create a gameObject with DecipherTutorial component");
				}
			}
			
			return _instance;
		}
	}
	
	//--------------------------------------------
    // Awake Callback
	// Ensures that the instance is set correctly and the singleton is preserved on new scene loads
	//--------------------------------------------
	void Awake()
	{
		// Keeps exactly one tutorial across scene loads: a later copy destroys its own GameObject
		// and leaves the first instance registered.
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning("DecipherTutorial instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	//--------------------------------------------
    // StepNumberDecipheringWord Property
	//--------------------------------------------
	public int StepNumberDecipheringWord
	{
		get
		{
			return _stepNumberDecipheringWord;
		}
	}
	
	//--------------------------------------------
    // Start Callback
	//--------------------------------------------
	void Start()
	{
		// These four listeners live for the component's lifetime; the word-building and word-sent
		// listeners are added only by specific steps.
		NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnContinueTutorial, NotificationType.ContinueTutorial);
		NotificationCenter.AddListener(OnReceivedAnagram, NotificationType.ReceivedAnagram);
		NotificationCenter.AddListener(OnDecipheredWord, NotificationType.DecipheredWord);
		
		DebugViewManager.OnDebugView += OnDebugView;
	}

    //--------------------------------------------
    // OnDestroy Callback
	//--------------------------------------------
	void OnDestroy()
	{
		// Skips unregistering while the application quits.
		if (App.isQuitting)
			return;
		
		NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.RemoveListener(OnContinueTutorial, NotificationType.ContinueTutorial);
		NotificationCenter.RemoveListener(OnReceivedAnagram, NotificationType.ReceivedAnagram);
		NotificationCenter.RemoveListener(OnDecipheredWord, NotificationType.DecipheredWord);
		// Removed here too because a step may still be waiting on these notifications when the
		// object is destroyed.
		NotificationCenter.RemoveListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
		NotificationCenter.RemoveListener(OnWordSentToOpponent, NotificationType.WordSentToOpponent);	
		
		DebugViewManager.OnDebugView -= OnDebugView;
	}
	
	//--------------------------------------------
    // OnDebugView Callback
	//--------------------------------------------
	void OnDebugView()
	{
		if (GUILayout.Button("Reset Multiplayer Tutorial"))
		{
			HasAlreadySeenNormalGameplayPart = false;
			HasAlreadySeenDecipherWordPart = false;
		}
	}
	
	//--------------------------------------------
    // OnGameStart Callback
	//--------------------------------------------
	void OnGameStart(Notification note)
	{
		// Both parts are reset to unseen whenever either is incomplete, so a partly seen tutorial
		// replays from the start.
		if (MultiplayerManager.Instance.IsPlayingAMultiplayerGame && !HasAlreadySeenAllTutorial)
		{
			_stepNumberNormalGameplay = 0;
			_stepNumberDecipheringWord = 0;
			_isDecipheringWord = false;
			
			StartCoroutine(DelayedStartTutorialCoroutine());
	
			HasAlreadySeenNormalGameplayPart = false;
			HasAlreadySeenDecipherWordPart = false;
		}
	}

	
	//--------------------------------------------
    // OnReceivedAnagram Callback
	//--------------------------------------------
	void OnReceivedAnagram(Notification note)
	{
		// The counter is decremented so the interrupted normal step is shown again afterwards: at
		// step 3 it drops to 2, and when deciphering step 5 calls NextStep the increment brings it
		// back to 3.
		if (IsInTutorial)
		{
			// Finishing normal gameplay tutorial (if not already finished)
			if (!HasAlreadySeenNormalGameplayPart) 
				NotificationCenter.Post(NotificationType.FinishedTutorial);

			// Start deciphering gameplay part of tutorial
			_stepNumberNormalGameplay--; // you actually don't want to count this step, as this is instead of taken by the between gameplay step, that is not needed
			// If the deciphering part was already seen, only the normal step counter is adjusted
			// and no deciphering step starts.
			if (!HasAlreadySeenDecipherWordPart)
			{
				_isDecipheringWord = true;
				NextStep();
			}
		}
	}
	
	//--------------------------------------------
    // OnDecipheredWord Callback
	//--------------------------------------------
	void OnDecipheredWord(Notification note)
	{
		if (IsInTutorial)
			NextStep();
	}
	
	//--------------------------------------------
    // OnContinueTutorial Callback
	//--------------------------------------------
	void OnContinueTutorial(Notification note)
	{
		if (IsInTutorial)
			NextStep();
	}


	//--------------------------------------------
    // DelayedStartTutorialCoroutine Coroutine
	//--------------------------------------------
	IEnumerator DelayedStartTutorialCoroutine()
	{
		// The first NextStep call raises the normal-gameplay counter from 0 to 1.
		yield return new WaitForSeconds(4f); // delay the tutorial a bit 
		NextStep(); // start step number 1 of the tutorial
	}
	
	//--------------------------------------------
    // NextStep Method
	//--------------------------------------------
	void NextStep()
	{
		// Every step change goes through the coroutine, so callers never show a step within the
		// same frame as the notification that triggered it.
		StartCoroutine(NextStepCoroutine());
	}
	
	//--------------------------------------------
    // NextStepCoroutine Coroutine
	//--------------------------------------------
	IEnumerator NextStepCoroutine()
	{
		// wait until the end of the frame, so that the proper step of the tutorial is shown
		yield return new WaitForEndOfFrame();
		
		// Only one part advances per call, decided by the flag at the time the frame ends.
		if (_isDecipheringWord) NextStepDecipherWord(); // otherwise in normal gameplay part
		else NextStepNormalGameplay();
	}
	
	//--------------------------------------------
    // NextStepNormalGameplay Method
	//--------------------------------------------
	void NextStepNormalGameplay()
	{
		_stepNumberNormalGameplay++;
		
		TutorialStep step = new TutorialStep();
		step.highlightTiles = new GridVector[0];
		bool isLetterSelectionEnabled = true;
		
		switch (_stepNumberNormalGameplay)
		{
		case 1:
			step.actionType = TutorialStep.ActionType.MessageOnly;
			step.textKey = "multiplayer.decipherTutorial.text1";
			break;
			
		case 2: // wait until the player builds a valid word
			step.actionType = TutorialStep.ActionType.WaitForNotification;
			step.waitOnNotification = NotificationType.GameStart;
			// Removing before adding keeps one subscription even if this step is shown again after
			// an anagram interruption.
			NotificationCenter.RemoveListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
			// The step stays until OnWordBeingBuiltUpdate sees a valid word and advances;
			// GameStart is set as the awaited notification.
			NotificationCenter.AddListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
			break;
			
		case 3: // point at the send button
			step.actionType = TutorialStep.ActionType.PointToGameObject;
			step.textKey = "multiplayer.decipherTutorial.text2";
			step.toBePointedOffset = new Vector2(-50f, 50f);
			step.toBePointed = sendButton;
			step.handPosition = TutorialStep.HandPosition.FromTopLeft;
			NotificationCenter.RemoveListener(OnWordSentToOpponent, NotificationType.WordSentToOpponent);
			NotificationCenter.AddListener(OnWordSentToOpponent, NotificationType.WordSentToOpponent);
			// Letter selection is turned off for this step, leaving the send button as the way
			// forward; OnWordSentToOpponent then advances.
			isLetterSelectionEnabled = false;
			break;
			
		case 4:
			step.actionType = TutorialStep.ActionType.MessageOnly;
			step.textKey = "multiplayer.decipherTutorial.text3";
			break;
			
		case 5: // point at the objective score
			step.actionType = TutorialStep.ActionType.PointToGameObject;
			step.textKey = "multiplayer.decipherTutorial.text4";
			step.toBePointed = objectiveScore;
			step.toBePointedAnimEase = MyTween.Ease.easeInOutCubic;
			step.toBePointedAnimDuration = 2f;
			step.handPosition = TutorialStep.HandPosition.FromTopLeft;
			step.toBePointedOffset = new Vector2(-400f, 0f);
			// Enables the continue button on this step; OnContinueTutorial advances the tutorial
			// when a ContinueTutorial notification arrives.
			step.enableContinueButton = true;
			break;
			
		case 6: // normal gameplay part finished
			HasAlreadySeenNormalGameplayPart = true;
			NotificationCenter.Post(NotificationType.FinishedTutorial);
			// Returns before posting, so no step is shown for the end of the part.
			return;
		}
		
		NotificationCenter.Post(NotificationType.ShowNextTutorialStep, step);
		NotificationCenter.Post(NotificationType.EnableLetterSelection, isLetterSelectionEnabled);
		// Swiping is re-enabled after every shown normal step.
		GameInput.IsSwipingEnabled = true;
	}

	//--------------------------------------------
    // NextStepDecipherWord Method
	//--------------------------------------------
	void NextStepDecipherWord()
	{
		_stepNumberDecipheringWord++;
		
		TutorialStep step = new TutorialStep();
		step.highlightTiles = new GridVector[0];
		// Shifts the speech bubble down for every deciphering step.
		step.speechBubbleOffset = new Vector3(0f, -120f);
		
		switch (_stepNumberDecipheringWord)
		{
		case 1:
			step.actionType = TutorialStep.ActionType.MessageOnly;
			step.textKey = "multiplayer.decipherTutorial.decipherOpponentWord.text1";
			break;
			
		case 2:
			step.actionType = TutorialStep.ActionType.MessageOnly;
			step.textKey = "multiplayer.decipherTutorial.decipherOpponentWord.text2";
			break;
			
		case 3: // give the player a decipher powerup and point at it
			// Adds one decipher power-up to the inventory so the player has one to use while the
			// hand points at it.
			GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(TypocalyptoInventoryItem.unlockAnagram, 1);
			step.actionType = TutorialStep.ActionType.PointToGameObject;
			step.textKey = "multiplayer.decipherTutorial.decipherOpponentWord.text3";
			step.toBePointedOffset = new Vector2(-50f, -50f);
			step.toBePointed = decipherWordPowerup;
			step.handPosition = TutorialStep.HandPosition.FromBottomLeft;
			break;
			
		case 4:
			step.actionType = TutorialStep.ActionType.MessageOnly;
			step.textKey = "multiplayer.decipherTutorial.decipherOpponentWord.text4";
			break;
			
		case 5: // deciphering part finished, back to the normal gameplay part
			// Clearing the flag before NextStep makes the follow-up call resume the
			// normal-gameplay counter rather than the deciphering one.
			_isDecipheringWord = false;
			HasAlreadySeenDecipherWordPart = true;
			NotificationCenter.Post(NotificationType.FinishedTutorial);
			NextStep();
			return;
		}
		
		NotificationCenter.Post(NotificationType.ShowNextTutorialStep, step);
	}
	
	//--------------------------------------------
    // OnWordBeingBuiltUpdate Callback
	//--------------------------------------------
	void OnWordBeingBuiltUpdate(Notification note)
	{
		// Words built while the longest-word power-up is in progress do not count for this step.
		if (InGamePowerUp.IsLongestWordInProgress)
			return;
		
		string word = (string)note.data;
		// A word counts only when it has at least three letters and WordMatcher accepts it; the
		// listener is then removed so the step advances once.
		if (word != null && word.Length >= 3 && WordMatcher.Instance.IsWordValid(word))
		{
			NotificationCenter.RemoveListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
			NextStep();
		}
	}
	
	//--------------------------------------------
    // OnWordSentToOpponent Callback
	//--------------------------------------------
	void OnWordSentToOpponent(Notification note)
	{
		// Unsubscribes first so the step advances only once, however many words are sent.
		NotificationCenter.RemoveListener(OnWordSentToOpponent, NotificationType.WordSentToOpponent);
		NextStep();
	}
	
	//--------------------------------------------
    // HasAlreadySeenAllTutorial Property
	//--------------------------------------------
	private bool HasAlreadySeenAllTutorial
	{
		get
		{
			// False while either part is unseen, which keeps IsInTutorial true and the tutorial's
			// callbacks active.
			return HasAlreadySeenNormalGameplayPart && HasAlreadySeenDecipherWordPart;
		}
	}
	
	//--------------------------------------------
    // HasAlreadySeenNormalGameplayPart Property
	//--------------------------------------------
	public bool HasAlreadySeenNormalGameplayPart
	{
		get
		{
			// Stored as an int, 1 meaning seen; an absent key reads as 0, so a fresh install
			// starts unseen.
			return AVPrefs.GetInt("HasAlreadySeenDecipherTutorial", 0) == 1;
		}
		set
		{
			AVPrefs.SetInt("HasAlreadySeenDecipherTutorial", value ? 1 : 0);
			// Saved at once so the flag persists even if the app closes before its next save.
			AVPrefs.Save();
		}
	}
	
	//--------------------------------------------
    // HasAlreadySeenDecipherWordPart Property
	//--------------------------------------------
	public bool HasAlreadySeenDecipherWordPart
	{
		get
		{
			return AVPrefs.GetInt("HasAlreadySeenDecipherWordPartTutorial", 0) == 1;
		}
		set
		{
			AVPrefs.SetInt("HasAlreadySeenDecipherWordPartTutorial", value ? 1 : 0);
			AVPrefs.Save();
		}
	}
	
	//--------------------------------------------
    // IsInTutorial Property
	//--------------------------------------------
	public bool IsInTutorial
	{
		get
		{
			// True only during a multiplayer game while at least one part is unseen; the anagram,
			// deciphered-word and continue callbacks do nothing otherwise.
			return MultiplayerManager.Instance.IsPlayingAMultiplayerGame && !HasAlreadySeenAllTutorial;
		}
	}
}
