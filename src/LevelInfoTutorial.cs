/*
 * Runs a one-time, three-step tutorial for a game-start powerup when the player opens the info
 * panel of a single-player level where that powerup applies. A map-node selection picks the
 * powerup and starts a coroutine that waits for the panel, locks every powerup, shows the
 * highlighter and enters step 1. The continue button advances to step 2, and toggling the powerup
 * then reaches step 3, which stores the seen flag in AVPrefs and closes. Opening a challenge
 * during step 1 or 2 closes the tutorial without storing the flag, so it can run again on a later
 * selection.
 */
using System.Collections;
using UnityEngine;

public class LevelInfoTutorial : MonoBehaviour {

    public GameObject levelInfo;
    public UISprite handPointer;
    public LevelInfoTutorialSpeechBubble speechBubble;
    public UIElementTransition highlighter;
    public GameStartPowerUp[] powerUps;
    public GameStartPowerUp beginWithGemPowerUp;
    public GameStartPowerUp beginWithBombPowerUp;
    public GameStartPowerUp beginWithRemoveBlockersOrExtraMovesPowerUp;

    /// <summary>
    /// Powerup the running tutorial is about; step 2 enables its collider and adds one unit if the
    /// inventory holds none.
    /// </summary>
    private GameStartPowerUp _tutorialForPowerup;
    /// <summary>
    /// 0 before the first step, 1 and 2 while the bubble is shown, and 3 after closing. It stays at
    /// 3 until the next tutorial resets it, so later toggles and challenges are ignored.
    /// </summary>
    private int _currentStep;
    private Vector3 _handPointerOriginalPos;
    private float _startTutorialTime;
    private float _lastStepTime;

    void Start () {
        NotificationCenter.AddListener (OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
        NotificationCenter.AddListener (OnToggledGameStartPowerup, NotificationType.ToggledGameStartPowerup);
        NotificationCenter.AddListener (OnShowChallenge, NotificationType.ShowChallenge);
        gameObject.SetActive (false);
        _handPointerOriginalPos = handPointer.cachedTransform.localPosition;
	}

	void OnDestroy () {
        if (App.isQuitting)
        {
            return;
        }

        NotificationCenter.RemoveListener (OnSelectedMapNode, NotificationType.UI_SelectedMapNode);
        NotificationCenter.RemoveListener (OnToggledGameStartPowerup, NotificationType.ToggledGameStartPowerup);
        NotificationCenter.RemoveListener (OnShowChallenge, NotificationType.ShowChallenge);
    }
	
	private void OnSelectedMapNode(Notification note)
    {
        int mapNodeIndex = (int)note.data;

        // Skipped for multiplayer games and for nodes that are not levels.
        if (MultiplayerManager.Instance.IsPlayingAMultiplayerGame || LevelInfo.Instance.IsForMultiplayerGame || !MapViewManager.IsMapNodeALevel(mapNodeIndex)) {
            return;
        }

        int levelNumber = MapViewManager.GetLevelNumberForMapNodeIndex(mapNodeIndex);

        bool startTutorial = false;

        // The checks run in order and a later match replaces _tutorialForPowerup, so the bomb
        // tutorial wins over the gem one, and the blockers/extra-moves one wins over both.
        if (levelNumber == beginWithGemPowerUp.unlockAtLevelNumber && !HasAlreadySeenLevelInfoTutorial(beginWithGemPowerUp.InventoryItem))
        {
            _tutorialForPowerup = beginWithGemPowerUp;
            startTutorial = true;
        }

        if (levelNumber == beginWithBombPowerUp.unlockAtLevelNumber && !HasAlreadySeenLevelInfoTutorial(beginWithBombPowerUp.InventoryItem))
        {
            _tutorialForPowerup = beginWithBombPowerUp;
            startTutorial = true;
        }

        // Unlike the checks above, this one uses >=, so it can fire on any level from its unlock
        // level onward until the matching flag is stored. Whether the level starts with blockers
        // decides which seen flag is checked.
        if (levelNumber >= beginWithRemoveBlockersOrExtraMovesPowerUp.unlockAtLevelNumber)
        {
            LevelTemplate level = LevelLauncher.Instance.CurrentLevel;
            bool startWithBlockers = level.StartsWithBlockers();
            if (startWithBlockers && !HasAlreadySeenLevelInfoTutorial(TypocalyptoInventoryItem.beginWithRemoveAllBlockers))
            {
                _tutorialForPowerup = beginWithRemoveBlockersOrExtraMovesPowerUp;
                startTutorial = true;
            }
            else if (!startWithBlockers && !HasAlreadySeenLevelInfoTutorial(TypocalyptoInventoryItem.beginWithAdditionalMoves))
            {
                _tutorialForPowerup = beginWithRemoveBlockersOrExtraMovesPowerUp;
                startTutorial = true;
            }
        }
        
        if (startTutorial) {
            // Started on MenuManager because this object is normally inactive at this point, and
            // an inactive GameObject cannot run coroutines.
            MenuManager.Instance.StartCoroutine (DelayedStartTutorialCoroutine());
        }
    }

    private IEnumerator DelayedStartTutorialCoroutine ()
    {
        // Wait for level info to be effectively opened
        while (!levelInfo.activeInHierarchy) {
            yield return null;
        }

        // Reset so that NextStep moves to step 1.
        _currentStep = 0;
        gameObject.SetActive (true);

        for (int i = 0; i < powerUps.Length; i++)
        {
            // Every powerup is made unclickable here; step 2 re-enables only the tutorial's own
            // powerup, and CloseTutorial re-enables the unlocked ones.
            powerUps[i].GetComponent<Collider>().enabled = false;
        }

        highlighter.Show(null);
        NextStep();
    }

    private void OnToggledGameStartPowerup (Notification note)
    {
        // Only toggles made during step 2 count, and they move the tutorial on to step 3.
        if (_currentStep == 2) {
            NextStep ();
        }
    }

    private void OnShowChallenge (Notification note)
    {
        // If we are on step 1 or 2, close tutorial
        if (_currentStep > 0 && _currentStep < 3) {
            CloseTutorial ();
        }
    }

    public void OnClickedContinueButtonMsg()
    {
        NextStep();
    }

    private void NextStep ()
    {
        _currentStep++;

        switch (_currentStep)
        {
            case 1:
                // Animate the pointer to the side, it indicates the powerup
                handPointer.cachedTransform.localPosition = _handPointerOriginalPos;
                // Loops back and forth between the original position and local x -120.
                handPointer.MoveXTo (-120, 1, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeInOutCubic, null, MyTween.Loop.pingPong);
                _startTutorialTime = Time.realtimeSinceStartup;
                break;
            case 2:
                // Add one of the powerup if there is none
                if (GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetItemCount(_tutorialForPowerup.InventoryItem) == 0)
                {
                    GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(_tutorialForPowerup.InventoryItem, 1);
                }
                _tutorialForPowerup.GetComponent<Collider>().enabled = true;
                //Animate the pointer on top of the powerup and keep animating a little bit in place
                handPointer.StopAllCoroutines();
                handPointer.MoveTo(_tutorialForPowerup.transform.position, 0.25f, 0, MyTween.CoordinateSystem.Global,
                                   MyTween.Ease.easeInOutCubic, () =>
                                   {
                                       // Converts 50 local units to world units, because the move
                                       // targets are world positions.
                                       float offset = 50 * handPointer.cachedTransform.lossyScale.x;
                                       handPointer.MoveTo (_tutorialForPowerup.transform.position + new Vector3 (-offset, -offset), 0.5f,
                                                           0, MyTween.CoordinateSystem.Global, MyTween.Ease.easeInOutCubic, null, MyTween.Loop.pingPong);
                                   });

                _lastStepTime = Time.realtimeSinceStartup;
                // Step 1 time runs from the tutorial start to the continue click: a start at 10.0
                // and a click at 14.0 give 4.0 for both values.
                float duration = _lastStepTime - _startTutorialTime;
                Mixpanel.SendEvent("Game Start Powerups Tutorial For " + _tutorialForPowerup.InventoryItem + " [Step 1]", "step_duration", duration, "cumulative_duration", duration);
                break;
            case 3:
                SetAlreadySeenLevelInfoTutorial(_tutorialForPowerup.InventoryItem, true);
                CloseTutorial();

                // Continuing that example, a toggle at 20.0 reports 6.0 for step 2 and 10.0 as the
                // cumulative time.
                duration = Time.realtimeSinceStartup - _lastStepTime;
                _lastStepTime = Time.realtimeSinceStartup;
                float cumulativeDuration = _lastStepTime - _startTutorialTime;
                Mixpanel.SendEvent("Game Start Powerups Tutorial For " + _tutorialForPowerup.InventoryItem + " [Step 2]", "step_duration", duration, "cumulative_duration", cumulativeDuration);
                // Returns so that step 3 does not reopen the bubble below.
                return;
        }

        // grow
        bool firstStep = _currentStep == 1;
        speechBubble.ScaleTo(Vector3.one);
        // The text key is levelInfoTutorial.<item>.step<n>. The continue button appears only in
        // step 1, because step 2 advances on a toggle instead.
        speechBubble.SetText(Localization.Get("levelInfoTutorial." + _tutorialForPowerup.InventoryItem + ".step" + _currentStep), firstStep);
    }

    private void CloseTutorial()
    {
        for (int i = 0; i < powerUps.Length; i++) {
            // Locked powerups keep their colliders off.
            if (!powerUps [i].IsLocked) {
                powerUps [i].GetComponent<Collider> ().enabled = true;
            }
        }
        // The object is deactivated only once the highlighter has finished hiding.
        highlighter.Hide(() => gameObject.SetActive(false));
        handPointer.MoveXTo(-2000, 0.5f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
        speechBubble.ScaleTo(Vector3.zero);
    }

    private bool HasAlreadySeenLevelInfoTutorial (TypocalyptoInventoryItem item)
    {
        // The flag is stored as 1 for seen; a missing key reads as 0, meaning not seen.
        return AVPrefs.GetInt("AlreadySeenLevelInfoTutorialFor" + item, 0) == 1;
    }

    private void SetAlreadySeenLevelInfoTutorial (TypocalyptoInventoryItem item, bool value)
    {
        AVPrefs.SetInt("AlreadySeenLevelInfoTutorialFor" + item, value ? 1 : 0);
        AVPrefs.Save();
    }
}
