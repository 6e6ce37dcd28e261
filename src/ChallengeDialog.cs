/*
 * A challenge prompt that fills its text and avatar from a ShowChallenge notification and then
 * shows itself; a Facebook logout removes it from the dialog stack. Listeners are added in Awake
 * before the object is deactivated, and they are removed on destroy unless the app is quitting.
 */
using UnityEngine;

public class ChallengeDialog : MonoBehaviour {
	public UITexture avatar;
	public UILabel label;
	public GameObject reminder;
	
	private ScreenBase _screen;
	
	private void Awake() {
		_screen = GetComponent<ScreenBase>();
		NotificationCenter.AddListener(OnShowChallenge, NotificationType.ShowChallenge);
		NotificationCenter.AddListener(OnFacebookLoggedOut, NotificationType.FB_LoggedOut);
		gameObject.SetActive(false);
	}
	
	private void OnDestroy() {
		if (App.isQuitting) {
			return;
		}

		NotificationCenter.RemoveListener(OnShowChallenge, NotificationType.ShowChallenge);
		NotificationCenter.RemoveListener(OnFacebookLoggedOut, NotificationType.FB_LoggedOut);
	}
	
	private void OnShowChallenge(Notification note) {
		// note.data must be a string array with the friend name at index 0 and the Facebook id at
		// index 1.
		var data = (string[])(note.data);
		Show(data[0], data[1]);
	}
	
	private void OnFacebookLoggedOut(Notification note) {
		// reject invite from multiplayer screen
		GetComponent<Dialog>().RemoveFromStack();
	}
	
	private void Show(string friendName, string fbid) {
		// Once today's prize limit is reached, the prompt leaves out the prize amount.
		if (GameplaySettings.HasReachedTodaysLimitForMultiplayerPrizes()) {
			label.text = string.Format(Localization.Get("multiplayer.challengePrompt.text"), friendName);
		} else {
			label.text = string.Format(Localization.Get("multiplayer.challengePromptAndWinPrize.text"), friendName, GameplaySettings.Instance.MaxMultiplayerWinPrize);
		}
		// The reminder is only shown while the menu state is Playing.
		reminder.SetActive(MenuManager.Instance.CurrentState == MenuManager.MenuState.Playing);
		// The avatar changes only if the picture fetch succeeds; otherwise the previous texture
		// stays.
		SocialManager.Instance.GetFacebookProfilePicture(fbid, delegate(bool isSuccessful, Texture2D textureObject) {
			if (isSuccessful) {
				avatar.mainTexture = textureObject;
			}
		});
		_screen.Show();
	}
}
