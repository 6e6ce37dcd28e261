/*
 * Runs a two-step rating prompt. A TriggerRateGamePopup notification opens the like-game dialog
 * unless the player has already rated. The public Msg methods send analytics events.
 * OnShowRateGameDialogMsg then opens the rating dialog, and OnRateClickedMsg records the rating
 * and opens the Play Store review page. The rated flag is persisted, so the prompt stops for good
 * once set.
 */
using UnityEngine;

public class RateGameManager : MonoBehaviour
{
    public ScreenBase likeGameDialog;
    public ScreenBase rateGameDialog;
    
    #region Unity Lifecycle
    
    // Use this for initialization
    private void Awake()
    {
        // Both subscriptions are removed in OnDestroy, except while App.isQuitting is set.
        NotificationCenter.AddListener(OnTriggerRateGamePopup, NotificationType.TriggerRateGamePopup);
        DebugViewManager.OnDebugView += OnDebugView;
    }

    private void OnDestroy()
    {
        if (App.isQuitting)
            return;

        NotificationCenter.RemoveListener(OnTriggerRateGamePopup, NotificationType.TriggerRateGamePopup);
        DebugViewManager.OnDebugView -= OnDebugView;
    }

    private void OnDebugView()
    {
        if (GUILayout.Button("Trigger Rate Dialog"))
        {
            // Goes through the same notification, so the already-rated check still applies.
            NotificationCenter.Post(NotificationType.TriggerRateGamePopup);
        }
    }
    #endregion
    
    private void OnTriggerRateGamePopup(Notification note)
    {
        // Once the flag is set, later triggers show nothing.
        if (!HasAlreadyRatedGame)
        {
            likeGameDialog.Show();
        }
    }

    public static bool HasAlreadyRatedGame
    {
        set 
        {
            // Stored as 1 or 0 and saved at once. The getter treats any stored value other than 1
            // as false.
            AVPrefs.SetInt("HasAlreadyRatedGame", value ? 1 : 0);
            AVPrefs.Save();
        }
        get 
        {
            return AVPrefs.GetInt("HasAlreadyRatedGame", 0) == 1;
        }
    }

    public void OnClosedLikeGameDialogMsg()
    {
        Mixpanel.SendEvent("Closed Like Game Dialog");
    }

    public void OnClosedRateGameDialogMsg()
    {
        Mixpanel.SendEvent("Closed Rate Game Dialog");
    }

    public void OnShowRateGameDialogMsg()
    {
        Mixpanel.SendEvent("Liked Game");
        rateGameDialog.Show();
    }

    public void OnRateClickedMsg()
    {
        // The flag is set before the store page opens, so the prompt stays off even if the player
        // leaves without rating.
        HasAlreadyRatedGame = true;

        Mixpanel.SendEvent("Rate button clicked");

        const bool thirdPartyApp = false;
        EtceteraAndroid.openReviewPageInPlayStore(thirdPartyApp);
    }
}
