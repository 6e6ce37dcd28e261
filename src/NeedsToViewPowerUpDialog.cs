/*
 * Shows a dialog for a power-up, filling its icon, title and localized description from the item
 * id in a NeedsToViewPowerUp notification. Awake subscribes and hides the object, so the dialog
 * appears only when a notification arrives; OnDestroy unsubscribes unless the app is quitting.
 */
using UnityEngine;

public class NeedsToViewPowerUpDialog : MonoBehaviour
{
	public UILabel title;
	public UISprite icon;
	public UILabel descriptionLabel;
	
	private ScreenBase _screen;
	private Dialog _dialog;
	
	private void Awake()
	{
		_screen = GetComponent<ScreenBase>();
		_dialog = GetComponent<Dialog>();
		
		NotificationCenter.AddListener(OnNeedsToViewPowerUp, NotificationType.NeedsToViewPowerUp);
		
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (App.isQuitting) {
			return;
		}

		NotificationCenter.RemoveListener(OnNeedsToViewPowerUp, NotificationType.NeedsToViewPowerUp);
	}
	
	private void OnNeedsToViewPowerUp(Notification note)
	{
		// The payload arrives boxed as an int, so it must be unboxed to int before the cast to the
		// item enum.
		TypocalyptoInventoryItem powerUpToUnlockScreen = (TypocalyptoInventoryItem)(int)note.data;
		
		icon.spriteName = powerUpToUnlockScreen.GetSpriteName();
		
		_screen.Show();
		
		title.text = powerUpToUnlockScreen.GetLocalizedName();
		descriptionLabel.text = Localization.Get("needsToBuyPowerUpPack.description." + powerUpToUnlockScreen);
	}
	
	public void OnCloseClickedMsg()
	{ 
		_dialog.ClosedByPlayerMsg();
	}
}
