/*
 * Runs the scripted endless-mode tutorial as a single persistent object. On GameStart in endless
 * mode, unless a saved flag marks the tutorial as seen, it waits four seconds and then advances
 * through numbered steps. Each step is posted as ShowNextTutorialStep, and a ContinueTutorial
 * notification moves to the next step. Step 7 sets the flag, slides the phoenix off screen and
 * posts FinishedTutorial. ShowRandomPhoenixForNextLevel reuses the same path: it jumps to step 6
 * and clears the flag.
 */
using System;
using System.Collections;
using UnityEngine;

public class EndlessModeTutorial : MonoBehaviour
{
    private const float OFFSCREEN_PHOENIX_POS_X = -900;
    private const int NUM_OF_TUTORIAL_STEPS = 6;

    private static EndlessModeTutorial _instance;

    public UISprite phoenixGodSprite;
    public Transform livesTransform;

    private int _stepNumber;
    private float _originalPhoenixGodXPosition;

    /// <summary>
    /// Looks up the instance lazily in the scene; if none exists it logs an error and returns null.
    /// </summary>
    public static EndlessModeTutorial Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(EndlessModeTutorial)) as EndlessModeTutorial;
                if (_instance == null) Debug.LogError("No gameObject with EndlessModeTutorial component exists. Make sure to create a gameObject with EndlessModeTutorial component");
            }
            return _instance;
        }
    }

    private void Awake()
    {
        // The first instance wins and persists across scenes; later duplicates destroy their own
        // game object.
        if (_instance != null && _instance != this)
        {
            Debug.LogWarning("EndlessModeTutorial instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // Records the resting x before any tween moves the sprite; ShowPhoenix slides back to this
        // value.
        _originalPhoenixGodXPosition = phoenixGodSprite.transform.localPosition.x;

        NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
        NotificationCenter.AddListener(OnGameLost, NotificationType.GameLost);
        NotificationCenter.AddListener(OnContinueTutorial, NotificationType.ContinueTutorial);

        DebugViewManager.OnDebugView += OnDebugView;
    }

    private void OnDestroy()
    {
        // Listeners are not removed while the app is quitting.
        if (App.isQuitting) return;

        NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
        NotificationCenter.RemoveListener(OnGameLost, NotificationType.GameLost);
        NotificationCenter.RemoveListener(OnContinueTutorial, NotificationType.ContinueTutorial);

        DebugViewManager.OnDebugView -= OnDebugView;
    }

    private void OnDebugView()
    {
        if (GUILayout.Button("Reset Endless Mode Tutorial"))
        {
            // Clears the saved flag so the next endless game start runs the tutorial again.
            HasAlreadySeenAllTutorial = false;
        }
    }

    private void OnGameStart(Notification note)
    {
        if (EndlessModeManager.Instance.IsPlayingEndlessMode && !HasAlreadySeenAllTutorial)
        {
            // NextStep increments before use, so the first step shown is 1.
            _stepNumber = 0;
            StartCoroutine(DelayedStartTutorialCoroutine());
        }
    }

    private void OnGameLost(Notification note)
    {
        // Only hides the sprite; _stepNumber is kept.
        phoenixGodSprite.gameObject.SetActive(false);
    }

    private void OnContinueTutorial(Notification note)
    {
        if (IsInTutorial) NextStep();
    }

    private IEnumerator DelayedStartTutorialCoroutine()
    {
        yield return new WaitForSeconds(4f);

        NextStep();
    }

    private void NextStep()
    {
        StartCoroutine(NextStepCoroutine());
    }

    private IEnumerator NextStepCoroutine()
    {
        // The increment and post happen at the end of the frame in which NextStep was called.
        yield return new WaitForEndOfFrame();

        _stepNumber++;
        var tutorialStep = new TutorialStep();
        tutorialStep.highlightTiles = new GridVector[0];
        tutorialStep.actionType = TutorialStep.ActionType.MessageOnly;
        // Steps 1 to 6 use text keys ending in "1" to "6". Steps 2 and 5 have no case below, so
        // they keep the sprite from the previous step.
        tutorialStep.textKey = "endlessMode.tutorial.text" + _stepNumber;

        switch (_stepNumber)
        {
            case 1:
                ShowPhoenix("Phoenix-God-Pointing");
                break;
            case 3:
                ShowPhoenix("Phoenix-God-Sad");
                break;
            case 4:
                ShowPhoenix("Phoenix-God-Happy");
                tutorialStep.actionType = TutorialStep.ActionType.PointToGameObject;
                tutorialStep.toBePointedOffset = new Vector2(-50, -50);
                tutorialStep.toBePointed = livesTransform;
                tutorialStep.handPosition = TutorialStep.HandPosition.FromBottomLeft;
                tutorialStep.enableContinueButton = true;
                break;
            case 6:
                ShowPhoenix("Phoenix-God-Pointing");
                break;
            // Step 7 is the end: it saves the flag, hides the sprite after the slide-out, and
            // yields break so that no ShowNextTutorialStep is posted.
            case 7:
                HasAlreadySeenAllTutorial = true;
                Action onComplete = () => phoenixGodSprite.gameObject.SetActive(false);
                MyTween.MoveXTo(phoenixGodSprite, OFFSCREEN_PHOENIX_POS_X, 0.25f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, onComplete);
                NotificationCenter.Post(NotificationType.FinishedTutorial);
                yield break;
        }

        NotificationCenter.Post(NotificationType.ShowNextTutorialStep, tutorialStep);
    }

    public void ShowRandomPhoenixForNextLevel()
    {
        // Setting the counter to 6 makes the next ContinueTutorial reach step 7, the finishing
        // step. That works because the flag is cleared below, which makes IsInTutorial true while
        // in endless mode.
        _stepNumber = NUM_OF_TUTORIAL_STEPS;
        var random = UnityEngine.Random.Range(0, 3);
        switch (random)
        {
            case 0:
                ShowPhoenix("Phoenix-God-Pointing");
                break;
            case 1:
                ShowPhoenix("Phoenix-God-Sad");
                break;
            case 2:
                ShowPhoenix("Phoenix-God-Happy");
                break;
        }

        var tutorialStep = new TutorialStep();
        tutorialStep.highlightTiles = new GridVector[0];
        tutorialStep.actionType = TutorialStep.ActionType.MessageOnly;
        // Range is max-exclusive for ints, so this yields 0 to 10, giving keys
        // "endlessMode.changeLevel1" through "endlessMode.changeLevel11".
        var chatIndex = UnityEngine.Random.Range(0, 11) + 1;
        tutorialStep.textKey = "endlessMode.changeLevel" + chatIndex;

        HasAlreadySeenAllTutorial = false;

        NotificationCenter.Post(NotificationType.ShowNextTutorialStep, tutorialStep);
    }

    private void ShowPhoenix(string spriteName)
    {
        phoenixGodSprite.gameObject.SetActive(true);
        phoenixGodSprite.spriteName = spriteName;
        phoenixGodSprite.MakePixelPerfect();

        if (!ResolutionSwitchController.IsSHD)
        {
            // The sprite is shown at twice its pixel-perfect size unless SHD is active.
            phoenixGodSprite.width *= 2;
            phoenixGodSprite.height *= 2;
        }
        
        // Each appearance starts at x = -900 and eases in to the recorded x over 0.25 s.
        var position = phoenixGodSprite.transform.localPosition;
        position.x = OFFSCREEN_PHOENIX_POS_X;
        phoenixGodSprite.transform.localPosition = position;

        MyTween.MoveXTo(phoenixGodSprite, _originalPhoenixGodXPosition, 0.25f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
    }

    private bool HasAlreadySeenAllTutorial
    {
        get
        {
            // The flag is stored as an int, 1 for true and 0 otherwise, and every set saves
            // immediately.
            return AVPrefs.GetInt("HasAlreadySeenEndlessModeTutorial", 0) == 1;
        }
        set
        {
            AVPrefs.SetInt("HasAlreadySeenEndlessModeTutorial", value ? 1 : 0);
            AVPrefs.Save();
        }
    }

    public bool IsInTutorial
    {
        // Uses the same condition OnGameStart checks before starting the tutorial.
        get { return EndlessModeManager.Instance.IsPlayingEndlessMode && !HasAlreadySeenAllTutorial; }
    }
}
