/*
 * Runs one level's scripted tutorial as a step counter driven by game notifications. StartTutorial
 * picks the language's letter override, announces step zero and subscribes to game events. Each
 * advance goes through NextStep, which fires the finishing step's message, bumps the index and
 * calls NotifyNextStep to log analytics and start the coroutine that shows the next step. Steps of
 * the WaitForNotification kind advance only through OnNotification, with one such listener at a
 * time tracked in _lastWaitForNotification. Game over or a finished tutorial removes all listeners
 * and resets the index and letter override.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class LevelTutorial
{
	/// <summary>
	/// Supplies tutorial letters in fixed order for one language; _index is the read position and
	/// is not serialized, so it starts at zero and Reset rewinds it.
	/// </summary>
	[System.Serializable]
	public class CharactersBufferOverride
    {
        public string language;
        public string buffer;
        [System.NonSerialized, HideInInspector] public int _index = 0;

        public void Reset()
        {
            _index = 0;
            // The buffer is lowercased here so letters match the lowercase comparisons used for
            // expected words.
            buffer = buffer.ToLower();
        }

        public bool HasMoreLetters()
        {
            return _index < buffer.Length;
        }

        public char GetNextLetter()
        {
            char ch = buffer[_index];
            _index++;
            return ch;
        }
    }

    public int levelIndex;
    public TutorialStep[] steps;
    public TilePositionAndType[] startWithTiles;
    public int canUsePowerUpsAfterStep;
    public TypocalyptoInventoryItem[] mustHavePowerUps;
    public CharactersBufferOverride[] characterBufferOverrides;
    private CharactersBufferOverride _characterBufferOverride;

    private NotificationType _lastWaitForNotification = NotificationType.NULL;
    private int _stepIndex = 0;
    public int CurrentStepIndex { get { return _stepIndex; } }

    private float _lastStepTime = 0f;

    /// <summary>
    /// Starts at -1 so the first read of CurrentStep always resolves the step.
    /// </summary>
    private int _lastStepIndexWhenCachingCurrentStep = -1;
    private TutorialStep _cachedCurrentStep;
    /// <summary>
    /// Resolves the language-specific step only when _stepIndex has changed since the last read;
    /// otherwise the cached step is returned.
    /// </summary>
    public TutorialStep CurrentStep 
    { 
        get 
        {
            if (_lastStepIndexWhenCachingCurrentStep != _stepIndex)
            {
                _lastStepIndexWhenCachingCurrentStep = _stepIndex;
                _cachedCurrentStep = steps[_stepIndex].GetStepAccordingToLanguage();
            }
            return _cachedCurrentStep;
        } 
    }

    public bool IsWaitingForNotification
    {
        get
        {
            return CurrentStep.actionType == TutorialStep.ActionType.WaitForNotification;
        }
    }


	#region Public Methods
	
    /// <summary>
    /// The cache index is cleared so the first step is resolved again rather than reusing a step
    /// cached from an earlier run.
    /// </summary>
    public void StartTutorial()
    {
        _lastStepIndexWhenCachingCurrentStep = -1;
        _lastStepTime = 0f;
        if (_characterBufferOverride == null)
        {
            InitializeCharacterBufferOverride();
        }
        
        // _lastStepTime is zero here, so the first step reports a step duration of 0.
        NotifyNextStep();
        
        NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
        NotificationCenter.AddListener(OnGameOver, NotificationType.GameWon);
        NotificationCenter.AddListener(OnGameOver, NotificationType.FinishedTutorial);
        NotificationCenter.AddListener(OnSuccessfulTileSwapOrWordMatched, NotificationType.SuccessfulTileSwap);
        NotificationCenter.AddListener(OnSuccessfulTileSwapOrWordMatched, NotificationType.WordMatched);
        NotificationCenter.AddListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
    }

    /// <summary>
    /// Every entry is checked, so if several share the current language the last one becomes the
    /// override; with no match the override stays null and letters come from the distributor.
    /// </summary>
    private void InitializeCharacterBufferOverride()
    {
        for (int i = 0; i < characterBufferOverrides.Length; ++i)
        {
            if (Localization.language == characterBufferOverrides[i].language)
            {
                _characterBufferOverride = characterBufferOverrides[i];
                _characterBufferOverride.Reset();
            }
        }
    }

    private void OnGameOver(Notification note)
    {
        _characterBufferOverride = null;
        _stepIndex = 0;
        NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
        NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
        NotificationCenter.RemoveListener(OnGameOver, NotificationType.FinishedTutorial);
        NotificationCenter.RemoveListener(OnSuccessfulTileSwapOrWordMatched, NotificationType.SuccessfulTileSwap);
        NotificationCenter.RemoveListener(OnSuccessfulTileSwapOrWordMatched, NotificationType.WordMatched);
        NotificationCenter.RemoveListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
        // Also drops any pending wait listener so a later run starts with none.
        NotificationCenter.RemoveListener(OnNotification, _lastWaitForNotification);
        _lastWaitForNotification = NotificationType.NULL;
    }

    /// <summary>
    /// Steps that wait for a specific notification ignore swaps and matches; they advance through
    /// OnNotification instead.
    /// </summary>
    private void OnSuccessfulTileSwapOrWordMatched(Notification note)
    {
        if (!IsWaitingForNotification)
        {
            NextStep();
        }
    }

    private void OnWordBeingBuiltUpdate(Notification note)
    {
        string word = (string)note.data;
        // Advances only when the word being built equals the step's word lowercased; an empty or
        // null word never matches.
        if (!string.IsNullOrEmpty(word) && word == (CurrentStep.exactWord.ToLower())) 
        {
            NextStep();
        }
    }

    public void NextStep()
    {
        // The finish message must be sent before _stepIndex is incremented, because CurrentStep
        // reads the step at the current index.
        TutorialStep step = CurrentStep;
        if (step.OnFinishTarget != null)
        {
            if (string.IsNullOrEmpty(step.OnFinishParam))
            {
                step.OnFinishTarget.SendMessage(step.OnFinishMessage);
            }
            else
            {
                step.OnFinishTarget.SendMessage(step.OnFinishMessage, step.OnFinishParam);
            }
        }
        _stepIndex++;
        NotifyNextStep();
    }
    
    private void NotifyNextStep()
    {
        // Durations are truncated to whole seconds, so a step lasting 3.9 seconds reports 3;
        // cumulative_duration counts seconds since application start.
        int elapsedStepDuration = 0;
        if (_lastStepTime != 0f)
        {
            elapsedStepDuration = (int)(Time.realtimeSinceStartup - _lastStepTime);
        }
        _lastStepTime = Time.realtimeSinceStartup;
        int elapsedTotalDuration = (int)Time.realtimeSinceStartup;
        
        int levelNumber = LevelLauncher.Instance.CurrentLevelIndex+1;
        // The completion event is sent only when the steps are exhausted on level 5; every other
        // case logs a step event.
        if (_stepIndex < steps.Length || levelNumber != 5)
        {
            // For levels 2 to 5, steps of all earlier tutorials are added to give a running count:
            // on level 3 at index 2, with 4 and 3 steps in the first two tutorials, the reported
            // step is 9.
            int totalSteps = _stepIndex;
            if (levelNumber > 1 && levelNumber <= 5)
            {
                for (int i = 0; i < levelNumber - 1; ++i)
                {
                    totalSteps += TutorialManager.Instance.tutorials[i].steps.Length;
                }
            }

            // Level numbers not listed in the switch keep the Tutorial event name.
            string eventName = "Tutorial";
            switch (levelNumber)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5: eventName = "Tutorial"; break;
                case 7: eventName = "Bomb Instruction"; break;
                case 16: eventName = "Timed Letter Instruction"; break;
                case 31: eventName = "Blockers Instruction"; break;
                case 32: eventName = "Multi-Lightning Instruction"; break;
                case 46: eventName = "Timed Levels Instruction"; break;
                case 61: eventName = "Timed Levels Become Blockers Instruction"; break;
                case 76: eventName = "Stream Tile Instruction"; break;
            }
            Mixpanel.SendEvent(eventName, "step", totalSteps, "step_duration", elapsedStepDuration, "cumulative_duration", elapsedTotalDuration);
        }
        else
        {
            Mixpanel.SendEvent("Tutorial Completion Event", "step_duration", elapsedStepDuration, "cumulative_duration", elapsedTotalDuration);
        }
        
        if (_stepIndex < steps.Length)
        {
            // The coroutine runs on TilePuzzleController because this class is not a MonoBehaviour
            // and cannot start coroutines itself.
            TilePuzzleController.Instance.StartCoroutine(DelayedShowNextTutorialStep());
        }
        else
        {
            // our tutorial is now over
            TutorialManager.Instance.FinishTutorial();
        }
    }

    IEnumerator DelayedShowNextTutorialStep()
    {
        // The step is captured before the delay so the same step is shown even if the index
        // changes while waiting.
        TutorialStep step = CurrentStep;
        if (step.OnStartTarget != null)
        {
            step.OnStartTarget.SetActive(true);
            if (string.IsNullOrEmpty(step.OnStartParam))
            {
                step.OnStartTarget.SendMessage(step.OnStartMessage);
            }
            else
            {
                step.OnStartTarget.SendMessage(step.OnStartMessage, step.OnStartParam);
            }
        }

        if (step.actionType == TutorialStep.ActionType.WaitForNotification
        || step.alsoWaitForNotification)
        {
            // The listener is registered before the delay, so a matching notification posted
            // during the wait still advances the tutorial.
            RegisterWaitForNotification(step);
        }
        
        yield return new WaitForSeconds(step.delay);
        if (TutorialManager.Instance.GetTutorialForCurrentLevel() == null)
        {
            // tutorial must have been disabled while we were waiting
            NotificationCenter.RemoveListener(OnNotification, _lastWaitForNotification);
            _lastWaitForNotification = NotificationType.NULL;
            yield break;
        }

        // Swiping is enabled once the first step is shown after its delay.
        if (_stepIndex == 0)
        {
            GameInput.IsSwipingEnabled = true;
        }

        if (step.actionType == TutorialStep.ActionType.WaitForNotification)
        {
            TilePuzzleController.Instance.ShowHint();
            NotificationCenter.Post(NotificationType.ShowNextTutorialStep, step);
            NotificationCenter.Post(NotificationType.TutorialWaitingForNotification);
        }
        else
        {
            NotificationCenter.Post(NotificationType.ShowNextTutorialStep, step);
            if (step.actionType == TutorialStep.ActionType.PointToGameObject)
            {
                // Steps that point at an object turn off letter selection for their duration.
                NotificationCenter.Post(NotificationType.EnableLetterSelection, false);
            }
        }
    }

    private void RegisterWaitForNotification(TutorialStep step)
    {
        // Only one wait listener is kept; the previous one is removed before the new type is
        // recorded.
        if (_lastWaitForNotification != NotificationType.NULL)
        {
            NotificationCenter.RemoveListener(OnNotification, _lastWaitForNotification);
        }
        NotificationCenter.AddListener(OnNotification, step.waitOnNotification);
        _lastWaitForNotification = step.waitOnNotification;
    }

    private void OnNotification(Notification note)
    {
        // Removal must come before NextStep: NextStep starts the coroutine, which runs up to its
        // first yield at once and may register a new wait listener, and removing afterwards would
        // drop that new one.
        NotificationCenter.RemoveListener(OnNotification, _lastWaitForNotification);
        _lastWaitForNotification = NotificationType.NULL;
        NextStep();
    }
	
    public bool IsWaitingForASpecificWord()
    {
        return CurrentStep.actionType == TutorialStep.ActionType.SelectLetters;
    }
    
    public bool IsWordWhatIsBeingExpected(string word)
    {
        return word == CurrentStep.exactWord.ToLower();
    }
    
    public bool IsTileInHighlightedTiles(Tile tile)
    {
        // On the first step, and for tiles used only for animation, every tile counts as
        // highlighted.
        if (CurrentStepIndex > 0 && !tile.IsForAnimationOnly)
        {
            return CurrentStep.IsTileInHighlightedTiles(tile);
        }
        return true;
    }

    public bool IsItemAMustHaveForTutorial(TypocalyptoInventoryItem item)
    {
        // A null or empty list means no item is required.
        if (mustHavePowerUps != null && mustHavePowerUps.Length > 0)
        {
            for (int i = 0; i < mustHavePowerUps.Length; ++i)
            {
                if (mustHavePowerUps[i] == item)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public char GetNextLetterAccordingToLanguage()
    {
        if (_characterBufferOverride != null && _characterBufferOverride.HasMoreLetters())
        {
            // we didn't add these letters when the tutorial began, so we need to increase the count of letters in the bag
            // by the number that were present in the override buffer to keep the math correct in LetterBag.GetRandomElementWithBias
            LanguinisLetterDistributor.Instance.GetNextLetter();
            // The distributor's letter drawn above is discarded; only the override letter reaches
            // the caller.
            return _characterBufferOverride.GetNextLetter();
        }
        else return LanguinisLetterDistributor.Instance.GetNextLetter();
    }
	
	#endregion Public Methods
}
