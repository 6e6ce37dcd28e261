/*
 * Shows a skip button while tutorial steps are displayed and hides it when the tutorial finishes
 * or the map is viewed. Listeners are added in Awake before the object deactivates itself, so it
 * still reacts while hidden.
 */
using UnityEngine;

public class SkipTutorialButton : MonoBehaviour
{
    private void Awake()
    {
        NotificationCenter.AddListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
        NotificationCenter.AddListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
        NotificationCenter.AddListener(OnViewingMap, NotificationType.ViewingMap);
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // During application quit the listeners are left in place.
        if (App.isQuitting)
        {
            return;
        }
        NotificationCenter.RemoveListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
        NotificationCenter.RemoveListener(OnFinishedTutorial, NotificationType.FinishedTutorial);
        NotificationCenter.RemoveListener(OnViewingMap, NotificationType.ViewingMap);
    }

    /// <summary>
    /// Skipping ends the tutorial and restores swiping, which DelayedShowNextTutorialStep would
    /// otherwise enable.
    /// </summary>
    private void OnClick()
    {
        Mixpanel.SendEvent("Skipped Tutorial");
        TutorialManager.Instance.FinishTutorial();
        GameInput.IsSwipingEnabled = true;
    }
    
    private void OnViewingMap(Notification note)
    {
        gameObject.SetActive(false);
    }
    
    private void OnFinishedTutorial(Notification note)
    {
        gameObject.SetActive(false);
    }
    private void OnShowNextTutorialStep(Notification note)
    {
        // The button appears only when TutorialManager allows it for the current step.
        if (TutorialManager.Instance.ShouldShowSkipButton())
        {
            gameObject.SetActive(true);
        }
    }
}
