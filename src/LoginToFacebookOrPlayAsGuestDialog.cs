/*
 * Shows a localized prompt offering a coin incentive for logging in to Facebook, unless the player
 * connected to Facebook last session or has already dismissed it. Pressing the guest button or
 * receiving a Facebook login notification hides it and sets a saved flag, so it stays hidden in
 * later sessions.
 */
using UnityEngine;

public class LoginToFacebookOrPlayAsGuestDialog : MonoBehaviour {
	public UILabel label;

	private bool HasAlreadyDismissedDialog {
		get {
			// Any stored value other than 1 counts as not dismissed.
			return AVPrefs.GetInt("HasAlreadySeenDialogLoginOrPlayAsGuest", 0) == 1;
		}
		set {
			AVPrefs.SetInt("HasAlreadySeenDialogLoginOrPlayAsGuest", ((value) ? 1 : 0));
		    AVPrefs.Save();
		}
	}
	
	// Use this for initialization
	void Start () {
		if (FacebookHelper.HasConnectedToFacebookInLastSession || HasAlreadyDismissedDialog) {
			gameObject.SetActive(false);
		} else {
			OnLocalize();
			NotificationCenter.AddListener(OnFacebookLoggedIn, NotificationType.FB_LoggedIn);
		}
	}

	private void OnLocalize() {
		// The coin incentive fills any {0} placeholder in the localized template.
		label.text = string.Format(Localization.Get("loginToFacebookOrPlayAsGuestDialog.text"),
		                     LeanplumWrapper.Instance.SocialLoginCoinIncentive);
	}

	private void OnDestroy() {
		NotificationCenter.RemoveListener(OnFacebookLoggedIn, NotificationType.FB_LoggedIn);
	}

	private void OnFacebookLoggedIn(Notification note) {
		gameObject.SetActive(false);
		HasAlreadyDismissedDialog = true;
	}

	public void OnPlayAsGuestButtonClickedMsg() {
		gameObject.SetActive(false);
		HasAlreadyDismissedDialog = true;
	}
}
