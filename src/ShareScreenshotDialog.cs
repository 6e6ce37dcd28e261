/*
 * Receives the ShareScreenshot notification and shows the captured image with a localized title.
 * The player can fill the caption from the prefill value, and the share button sends the image as
 * JPEG with the caption through FacebookHelper. Both buttons read the info stored by the last
 * notification.
 */
using UnityEngine;

public class ShareScreenshotDialog : MonoBehaviour {
    public UITexture texture;
    public UIInput input;
    public UILabel title;

    private ShareScreenShotInfo info;

    private void Awake () {
        NotificationCenter.AddListener (OnShareScreenshot, NotificationType.ShareScreenshot);
        gameObject.SetActive (false);
    }

    private void OnDestroy () {
        NotificationCenter.RemoveListener (OnShareScreenshot, NotificationType.ShareScreenshot);
    }

    private void OnShareScreenshot (Notification note) {
        info = (ShareScreenShotInfo)note.data;
        texture.mainTexture = info.texture;
        // The texture height stays fixed and the width follows the image's aspect; a 1080×540
        // image at height 300 gives width 600.
        texture.width = (int)(texture.height * ((float)info.texture.width / (float)info.texture.height));
        title.text = Localization.Get (info.titleKey);
        GetComponent<ScreenBase> ().Show ();
    }

    public void OnPrefillButtonClickedMsg () {
        // The stored prefill value goes through Localization.Get and replaces any text the player
        // typed.
        input.value = Localization.Get (info.prefillTextKey);
    }

    public void OnShareButtonClickedMsg () {
        // The image is encoded to JPEG only at share time, and the result goes to the callback
        // carried in the info.
        FacebookHelper.Instance.ShareScreenshot (info.texture.EncodeToJPG (), input.value, info.onComplete);
    }
}
