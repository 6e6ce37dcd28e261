/*
 * Keeps a pause button hidden and unclickable until play starts and after the game ends, and
 * presses it automatically when the application is paused. Notifications toggle the sprite and
 * collider and track two flags, a blocking throbber and the coin pack dialog. While either flag is
 * set, an application pause does not trigger the button.
 */
using UnityEngine;

public class PauseButton : MonoBehaviour
{
    /// <summary>
    /// Neither flag is reset in OnEnable, so each keeps the value it had when listeners were last
    /// removed.
    /// </summary>
    private bool _isShowingBlockingThrobbler;
    private bool _isViewingCoinPacks;

    private UISprite _sprite;

    private void Awake()
    {
        // May be null; every use is guarded, unlike the Collider, which must be on this
        // GameObject.
        _sprite = GetComponentInChildren<UISprite>();
    }

    private void OnEnable()
    {
        NotificationCenter.AddListener(OnShowBlockingThrobbler, NotificationType.UI_ShowBlockingThrobbler);
        NotificationCenter.AddListener(OnHideBlockingThrobbler, NotificationType.UI_HideBlockingThrobbler);
        NotificationCenter.AddListener(OnPlayerStartedPlaying, NotificationType.PlayerStartedPlaying);
        NotificationCenter.AddListener(OnGameOver, NotificationType.GameWon);
        NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
        NotificationCenter.AddListener(OnNeedsMoreVirtualCurrency, NotificationType.NeedsMoreVirtualCurrency);
        NotificationCenter.AddListener(OnClosedVirtualCurrencyPacksDialog, NotificationType.ClosedVirtualCurrencyPacksDialog);

        // Starts hidden and unclickable on every enable; only PlayerStartedPlaying turns it back
        // on.
        if (_sprite != null)
        {
            _sprite.enabled = false;
        }
        GetComponent<Collider>().enabled = false;
    }

    private void OnDisable()
    {
        if (App.isQuitting)
        {
            return;
        }

        // Listeners exist only while enabled, so notifications posted while disabled are missed.
        NotificationCenter.RemoveListener(OnShowBlockingThrobbler, NotificationType.UI_ShowBlockingThrobbler);
        NotificationCenter.RemoveListener(OnHideBlockingThrobbler, NotificationType.UI_HideBlockingThrobbler);
        NotificationCenter.RemoveListener(OnPlayerStartedPlaying, NotificationType.PlayerStartedPlaying);
        NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
        NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
        NotificationCenter.RemoveListener(OnNeedsMoreVirtualCurrency, NotificationType.NeedsMoreVirtualCurrency);
        NotificationCenter.RemoveListener(OnClosedVirtualCurrencyPacksDialog, NotificationType.ClosedVirtualCurrencyPacksDialog);
    }

    private void OnPlayerStartedPlaying(Notification note)
    {
        if (_sprite != null)
        {
            _sprite.enabled = true;
        }
        GetComponent<Collider>().enabled = true;
    }

    private void OnGameOver(Notification note)
    {
        if (_sprite != null)
        {
            _sprite.enabled = false;
        }
        GetComponent<Collider>().enabled = false;
    }

    private void OnShowBlockingThrobbler(Notification note)
    {
        _isShowingBlockingThrobbler = true;
    }

    private void OnHideBlockingThrobbler(Notification note)
    {
        _isShowingBlockingThrobbler = false;
    }

    private void OnNeedsMoreVirtualCurrency(Notification note)
    {
        _isViewingCoinPacks = true;
    }

    private void OnClosedVirtualCurrencyPacksDialog(Notification note)
    {
        _isViewingCoinPacks = false;
    }


    private void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            if (_isShowingBlockingThrobbler || _isViewingCoinPacks)
            {
                return;
            }

            // SendMessage calls OnClick on every component of this GameObject, which is how NGUI
            // delivers a tap; it runs even when the button is hidden or its collider disabled.
            SendMessage("OnClick");
        }
    }
}
