/*
 * When the player-reporting feature is enabled, shows how many unaccepted words are stored and
 * posts the notification that opens the report dialog on click. The count is read on enable and
 * again on each InvalidWordsModified notification.
 */
using UnityEngine;

public class ReviewInvalidWordsButton : MonoBehaviour {
    public LabelWithScalingBackground count;

    private void OnEnable () {
        if (LeanplumWrapper.Instance.IsPlayerReportingInvalidWordsEnabled) {
            UpdateCount ();
            NotificationCenter.AddListener (OnInvalidWordsModified, NotificationType.InvalidWordsModified);
        } else {
            // With the feature off, the button hides itself and adds no listener.
            gameObject.SetActive (false);
        }
    }

    private void OnDisable () {
        NotificationCenter.RemoveListener (OnInvalidWordsModified, NotificationType.InvalidWordsModified);
    }

    private void OnClick () {
        NotificationCenter.Post (NotificationType.ShowReportInvalidWordsDialog);
    }

    private void OnInvalidWordsModified (Notification note) {
        UpdateCount ();
    }

    private void UpdateCount () {
        int invalids = InvalidWordsManager.Instance.GetNumOfInvalidWords ();
        // The badge is hidden at zero, but its text is still updated.
        count.gameObject.SetActive (invalids != 0);
        count.SetText (invalids.ToString ());
    }
}
