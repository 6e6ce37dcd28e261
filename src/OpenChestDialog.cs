/*
 * Opens the chest dialog for a chest type. It hides the buttons, picks a localized title and a
 * material by type, applies the material to every chest part, then shows the screen and starts the
 * prize scroll on the same object. The buttons come back only when ChestPrizeSelected is posted at
 * the end of the scroll. OnChestClosedMsg posts ChestDialogClosed.
 */
using UnityEngine;

public class OpenChestDialog : MonoBehaviour {
	public Renderer[] chestParts;
	public Material bronzeMaterial;
	public Material silverMaterial;
	public Material goldMaterial;
	public UILabel title;
	public GameObject[] buttons;

	void OnEnable () {
		NotificationCenter.AddListener (OnChestPrizeSelected, NotificationType.ChestPrizeSelected);
	}
	
	void OnDisable () {
		// NotificationCenter may already be removed when quitting.
		if (App.isQuitting) {
			return;
		}
		
		NotificationCenter.RemoveListener (OnChestPrizeSelected, NotificationType.ChestPrizeSelected);
	}

	void OnChestPrizeSelected (Notification note) {
		SetButtonsEnabled (true);
	}

	void SetButtonsEnabled (bool isEnabled) {
		for (int i = 0; i < buttons.Length; i++) {
			buttons[i].SetActive (isEnabled);
		}
	}

	public void Show (ChestType chestType) {
		SetButtonsEnabled (false);

		if (chestType == ChestType.forCollectingAllStars) {
			title.text = Localization.Get ("openChestDialog.title.collectedAllIslandStars");
		} else if (chestType == ChestType.forWinningMultiplayerLevel) {
			title.text = Localization.Get("multiplayer.chest.title");
		} else {
			// Other types use a key built from the enum name, so silver gives
			// openChestDialog.title.silver.
			title.text = Localization.Get ("openChestDialog.title." + chestType);
		}

		Material material = null;
		switch (chestType) {
		case ChestType.silver:
			material = silverMaterial;
			break;
		case ChestType.gold:
		case ChestType.weeklyChallenge:
			material = goldMaterial;
			break;
		// Every type not listed above, including the star and multiplayer chests, gets bronze.
		default:
			// bronze
			material = bronzeMaterial;
			break;
		}

		for (int i = 0; i < chestParts.Length; i++) {
			chestParts [i].material = material;
		}
		
		GetComponent<ScreenBase> ().Show ();
		GetComponent<ChestPrizesScrollAnimation> ().Show (chestType);
	}

	public void OnChestClosedMsg () {
		NotificationCenter.Post (NotificationType.ChestDialogClosed);
	}
}
