/*
 * Shows the letter-tile help dialog one second after the first score update, keeping swiping
 * disabled until the dialog finishes hiding.
 */
using UnityEngine;

public class ShowLetterTileHelp : MonoBehaviour
{
    public ScreenBase letterTileHelpDialog;

    private void Start()
    {
        NotificationCenter.AddListener(OnMatch3, NotificationType.UpdatedScore);
    }

    private void OnDestroy()
    {
        if (App.isQuitting)
            return;

        NotificationCenter.RemoveListener(OnMatch3, NotificationType.UpdatedScore);
    }

    private void OnMatch3(Notification note)
    {
        StartCoroutine(ShowLetterTileHelpCoroutine());
        // Unsubscribing after the first update makes the help appear only once per instance.
        NotificationCenter.RemoveListener(OnMatch3, NotificationType.UpdatedScore);
    }

    private System.Collections.IEnumerator ShowLetterTileHelpCoroutine()
    {
        yield return new WaitForSeconds(1.0f);

        GameInput.IsSwipingEnabled = false;
        letterTileHelpDialog.Show();
        // The handler clears itself so later hides of the dialog leave swiping alone.
        letterTileHelpDialog.OnHideComplete = () =>
        {
            letterTileHelpDialog.OnHideComplete = null;
            GameInput.IsSwipingEnabled = true;
        };
    }
}
