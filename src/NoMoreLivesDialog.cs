/*
 * Offers a stack of lives for coins while the player is out of lives. Awake caches the dialog and
 * the lives pricing setting, OnEnable writes the price text each time the dialog appears, and
 * Update refreshes the countdown every frame. When the player is short of coins, the purchase goes
 * to the coin shop and resumes in OnClosedVirtualCurrencyPacksDialog.
 */
using UnityEngine;

public class NoMoreLivesDialog : MonoBehaviour {
	public UILabel timeLeftLabel;
	/// <summary>
	/// Gives the stack size and cost. E.g. "5 for only 20 Coins". We don't use the stack size label here because we don't want to confuse with the free version.
	/// </summary>
	public UILabel infoLabel;

	private PowerUpSetting _livesSettings;
	private Dialog _dialog;

	void Awake () {
		_dialog = GetComponent<Dialog>();
		_livesSettings = GameplaySettings.Instance.GetPowerUpSetting(TypocalyptoInventoryItem.lives);
	}

	void OnEnable () {
		int stackSize = LeanplumWrapper.Instance.LivesStackSize;
		infoLabel.text = string.Format(Localization.Get("needsToBuyPowerUpPack.info"), StackPrice, stackSize );	
	}

	void Update () {
        bool isFull = LiveManager.Instance.IsFull;
		// Hidden while lives are full, since there is then no countdown to show.
		timeLeftLabel.enabled = !isFull;
		
		if (!isFull) {
            int secondsLeft = LiveManager.Instance.SecondsLeftToReplenishALife;
			timeLeftLabel.text = string.Format(Localization.Get("needsToBuyPowerUp.rechargesIn"), UIUtils.FormatSeconds(secondsLeft));
		}
	}
	
	public void OnBuyClickedMsg() {
        if (VirtualCurrency.Amount >= StackPrice) {
            Buy();
        }
        else {
		    var needsMoreVirtualCurrencyInfo = new NeedsMoreVirtualCurrencyInfo("BuyingLives", StackPrice, "lives");
		    NotificationCenter.Post(NotificationType.NeedsMoreVirtualCurrency, needsMoreVirtualCurrencyInfo);
		    // Subscribes only for this shortfall; the handler removes itself on its first call.
		    NotificationCenter.AddListener(OnClosedVirtualCurrencyPacksDialog, NotificationType.ClosedVirtualCurrencyPacksDialog);
        }
	}

	public void OnRequestFacebookLivesMsg () {
		if (FacebookHelper.Instance.IsLoggedIn()) {
			if (_dialog != null) {
				_dialog.ClosedByPlayerMsg();
			}
			NotificationCenter.Post(NotificationType.ShowFacebookRequestLivesDialog);
		} 
	    else {
			FacebookHelper.Instance.ShowFacebookLoginRequired();
		}
	}

	private void OnClosedVirtualCurrencyPacksDialog (Notification note) {
		// Unsubscribing first makes this run once per trip to the coin shop. If the coins now
		// cover the price, the player must confirm before Buy runs, and lastIncrement is cleared
		// once it has filled the prompt.
		NotificationCenter.RemoveListener(OnClosedVirtualCurrencyPacksDialog, NotificationType.ClosedVirtualCurrencyPacksDialog);
		if (VirtualCurrency.Amount >= StackPrice) {
			var modalInfo = new ModalDialogInfo("purchasingCoinsSuccessful.title", string.Format(Localization.Get("buyItemAfterPurchasingCoinsPrompt.text"), VirtualCurrency.lastIncrement, LeanplumWrapper.Instance.LivesStackSize+"X "+Localization.Get("needsToBuyPowerUpPack.title.lives"), StackPrice), "button.ok", "button.cancel", () => {Buy();});
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalInfo);
			VirtualCurrency.lastIncrement = 0;
		}
	}
	
	private void Buy() {
		GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(TypocalyptoInventoryItem.lives, LeanplumWrapper.Instance.LivesStackSize);
        VirtualCurrency.IncrementBy(-StackPrice);
		_dialog.ClosedByPlayerMsg();

		Mixpanel.SendEvent("VP: Purchased Lives");
	}
	
	int StackPrice {
		get {
			// E.g. a cost of 4 per life and a stack size of 5 give a price of 20 coins.
			return _livesSettings.cost * LeanplumWrapper.Instance.LivesStackSize;
		}
	}
}
