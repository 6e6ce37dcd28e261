/*
 * Slides the word confirm/cancel/send buttons between their scene position, recorded in Awake, and
 * offScreenPos in response to game notifications. UpdateState decides whether they are shown: they
 * appear when swiping is enabled and the word being built has at least three characters, using the
 * send variant when it is the local player's turn in multiplayer. Anagram display and powerup help
 * push the buttons away for a while and then re-run UpdateState. A powerup can also force a
 * confirm-only variant that stays until the word is processed.
 */
using UnityEngine;

public class ProcessWordButton : MonoBehaviour {

    public const float CANCEL_BUTTON_DISABLED_ALPHA = 0.35f;

    public Vector3 offScreenPos;
    public GameObject cancelOrConfirmOrSend;
    public GameObject cancelOrConfirm;
    public GameObject confirmOnly;
    public UISprite cancelSprite;
    public UISprite multiplayerConfirmSprite;
    public UISprite multiplayerCancelSprite;

    private Collider _cancelCollider;
    private Collider _multiplayerConfirmCollider;
    private Collider _multiplayerCancelCollider;
    private Vector3 _originalPos;
    /// <summary>
    /// Target chosen by UpdateState or OnEnable. When it equals _originalPos the buttons are meant
    /// to be on screen, which the anagram and help handlers test. AnimateTo does not change it.
    /// </summary>
    private Vector3 _destPos;
    private string _currentWord;
    /// <summary>
    /// Set only by the force notification and cleared when the word is processed; it lets the
    /// buttons act while swiping is off.
    /// </summary>
    private bool isForcedByPowerUp = false;
    private bool _showAfterDecipherdWord;
    private bool _showAfterHelpForPowerup;
    /// <summary>
    /// Id of the running move; it is stopped before another move starts so two moves never compete.
    /// </summary>
    private int _animId;

    void Awake()
    {
        // Cache the colliders
        _cancelCollider = cancelSprite.cachedTransform.parent.GetComponent<BoxCollider>();
        _multiplayerConfirmCollider = multiplayerConfirmSprite.cachedTransform.parent.GetComponent<BoxCollider>();
        _multiplayerCancelCollider = multiplayerCancelSprite.cachedTransform.parent.GetComponent<BoxCollider>();

        NotificationCenter.AddListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
        NotificationCenter.AddListener(OnWordCancelled, NotificationType.WordCancelled);
        NotificationCenter.AddListener(OnGameInputChanged, NotificationType.GameInputChange);
        NotificationCenter.AddListener(OnForceShowingProcessWordButton, NotificationType.ForceShowingProcessWordButton);
        NotificationCenter.AddListener(OnShowHelpForPowerUp, NotificationType.ShowHelpForPowerUp);
        NotificationCenter.AddListener(OnHideHelpForPowerUp, NotificationType.HideHelpForPowerUp);
        NotificationCenter.AddListener(OnMultiplayerPlayerTurnChanged, NotificationType.MultiplayerPlayerTurnChanged);
        NotificationCenter.AddListener(OnShowingAnagram, NotificationType.ShowingAnagram);
        NotificationCenter.AddListener(OnDecipherWord, NotificationType.DecipheredWord);

        _originalPos = transform.localPosition;
    }

    private void OnDestroy()
    {
        if (App.isQuitting)
        {
            return;
        }

        NotificationCenter.RemoveListener(OnWordBeingBuiltUpdate, NotificationType.WordBeingBuiltUpdate);
        NotificationCenter.RemoveListener(OnWordCancelled, NotificationType.WordCancelled);
        NotificationCenter.RemoveListener(OnGameInputChanged, NotificationType.GameInputChange);
        NotificationCenter.RemoveListener(OnForceShowingProcessWordButton, NotificationType.ForceShowingProcessWordButton);
        NotificationCenter.RemoveListener(OnShowHelpForPowerUp, NotificationType.ShowHelpForPowerUp);
        NotificationCenter.RemoveListener(OnHideHelpForPowerUp, NotificationType.HideHelpForPowerUp);
        NotificationCenter.RemoveListener(OnMultiplayerPlayerTurnChanged, NotificationType.MultiplayerPlayerTurnChanged);
        NotificationCenter.RemoveListener(OnShowingAnagram, NotificationType.ShowingAnagram);
        NotificationCenter.RemoveListener(OnDecipherWord, NotificationType.DecipheredWord);
    }

    void OnEnable()
    {
        // Each enable starts hidden, snapped off screen without animating.
        transform.localPosition = offScreenPos;
        _destPos = offScreenPos;
        _showAfterHelpForPowerup = false;
    }

    private void OnWordBeingBuiltUpdate(Notification note)
    {
        _currentWord = (string)note.data;
        UpdateState();
    }

    private void OnWordCancelled(Notification note)
    {
        _currentWord = null;
        UpdateState();
    }

    private void OnGameInputChanged(Notification note)
    {
        UpdateState();
    }

    private void OnMultiplayerPlayerTurnChanged(Notification note)
    {
        UpdateState();
    }

    private void OnShowingAnagram(Notification note)
    {
        // Hides only if UpdateState had shown the buttons, and remembers to bring them back when
        // DecipheredWord arrives.
        if (_destPos == _originalPos) {
            _showAfterDecipherdWord = true;
            AnimateTo(offScreenPos);
        } else {
            _showAfterDecipherdWord = false;
        }
    }

    private void OnDecipherWord(Notification note)
    {
        if (_showAfterDecipherdWord) {
            _showAfterDecipherdWord = false;
            UpdateState();
        }
    }

    private void OnForceShowingProcessWordButton(Notification note)
    {
        isForcedByPowerUp = true;
        cancelOrConfirmOrSend.SetActive(false);
        cancelOrConfirm.SetActive(false);
        // Forced mode shows only the confirm group; _destPos is left unchanged here.
        confirmOnly.SetActive(true);
        AnimateTo(_originalPos);
    }

    private void OnShowHelpForPowerUp(Notification note)
    {
        // Unlike the anagram case, the flag is left as it was when the buttons are already off
        // screen.
        if (_destPos == _originalPos) {
            _showAfterHelpForPowerup = true;
            AnimateTo(offScreenPos);
        }
    }

    private void OnHideHelpForPowerUp(Notification note)
    {
        if (_showAfterHelpForPowerup)
        {
            _showAfterHelpForPowerup = false;
            UpdateState();
        }
    }

    private void AnimateTo (Vector3 destPos)
    {
        MyTween.StopAnimation(this, _animId);

        // The groups are deactivated only after the move off screen ends, so they stay visible
        // while sliding out.
        _animId = MyTween.MoveTo(this, destPos, 0.15f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, () => {
            if (destPos == offScreenPos) {
                cancelOrConfirmOrSend.SetActive(false);
                cancelOrConfirm.SetActive(false);
                confirmOnly.SetActive(false);
            }
        });
    }

    private void UpdateState()
    {
        // We only care if process word is showing
        if (!gameObject.activeInHierarchy) {
            return;
        }
        // For example, "CAT" qualifies and "AT" does not; a null word counts as empty.
        bool result = GameInput.IsSwipingEnabled && !string.IsNullOrEmpty(_currentWord) && _currentWord.Length >= 3;

        if (result == true)
        {
            LevelTutorial levelTutorial = TutorialManager.Instance.GetTutorialForCurrentLevel();
            // Returns before AnimateTo, so the buttons keep their current position during such a
            // tutorial step.
            if (levelTutorial != null && levelTutorial.CurrentStep.doNotShowOkButton) {
                return;
            }
            _destPos = _originalPos;
            if (MultiplayerManager.Instance.IsPlayingAMultiplayerGame && MultiplayerManager.Instance.IsMyTurnToSendWord)
            {
                cancelOrConfirmOrSend.SetActive(true);
                cancelOrConfirm.SetActive(false);
            }
            else
            {
                cancelOrConfirmOrSend.SetActive(false);
                cancelOrConfirm.SetActive(true);
            }

            if (levelTutorial != null)
            {
                // Cancelling is blocked during any level tutorial, matching the early return in
                // OnCancelWordMsg.
                cancelSprite.alpha = CANCEL_BUTTON_DISABLED_ALPHA;
                _cancelCollider.enabled = false;
            }
            else
            {
                cancelSprite.alpha = 1;
                _cancelCollider.enabled = true;
            }

            // In the decipher tutorial, a valid word locks both multiplayer buttons.
            if (DecipherTutorial.Instance.IsInTutorial && WordMatcher.Instance.IsWordValid(_currentWord))
            {
                multiplayerCancelSprite.alpha = multiplayerConfirmSprite.alpha = CANCEL_BUTTON_DISABLED_ALPHA;
                _multiplayerConfirmCollider.enabled = _multiplayerCancelCollider.enabled = false;
            }
            else
            {
                multiplayerCancelSprite.alpha = multiplayerConfirmSprite.alpha = 1;
                _multiplayerConfirmCollider.enabled = _multiplayerCancelCollider.enabled = true;
            }

            // A normal show replaces any leftover forced confirm-only group.
            confirmOnly.SetActive(false);
        }
        else
        {
            // This branch leaves the group objects active until AnimateTo's completion turns them
            // off.
            _destPos = offScreenPos;
        }

        AnimateTo(_destPos);
    }

    public void OnProcessWordMsg()
    {
        // Accepted while swiping is enabled, or while forced even if swiping is off.
        if (GameInput.IsSwipingEnabled || isForcedByPowerUp) {
            // If the processword button was forced by a powerup, undo forcing
            if (isForcedByPowerUp) {
                GameInput.IsGameTimerPaused = false;
                isForcedByPowerUp = false;
            }

            GameInput.IsSwipingEnabled = false; // No need to check, the button would have been dismissed anyway
            NotificationCenter.Post(NotificationType.ProcessWordImmediately);
        }
    }

    public void OnSendWordMsg()
    {
        if (GameInput.IsSwipingEnabled || isForcedByPowerUp)
        {
            // The opponent is notified and the multiplayer manager told to wait, then the word is
            // processed through OnProcessWordMsg.
            NotificationCenter.Post(NotificationType.WordSentToOpponent);
            MultiplayerManager.Instance.WaitForWordToSend();

            OnProcessWordMsg();
        }
    }

    public void OnCancelWordMsg()
    {
        if (TutorialManager.Instance.GetTutorialForCurrentLevel() != null)
        {
            return;
        }

        // This object also hears the notification: OnWordCancelled clears the word, and
        // UpdateState slides the buttons off screen.
        NotificationCenter.Post(NotificationType.WordCancelled);
    }

}
