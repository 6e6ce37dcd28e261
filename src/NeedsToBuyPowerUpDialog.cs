using UnityEngine;
using System.Collections;

/// <summary>
/// This is the default power up shopping experience when the user has no free power ups.
/// </summary>
public class NeedsToBuyPowerUpDialog : MonoBehaviour {
	public UILabel title;
	public UISprite icon;
	/// <summary>
	/// Describes to the user how the power up works.
	/// </summary>
	public UILabel descriptionLabel;
	/// <summary>
	/// Gives the stack size and cost. E.g. "5 for only 20 Coins". We don't use the stack size label here because we don't want to confuse with the free version.
	/// </summary>
	public UILabel infoLabel;
	/// <summary>
	/// Shows the stack size of the power up attached to the PowerUpDisplay.
	/// </summary>
	public UILabel stackSizeLabel;
	/// <summary>
	/// We also show a recharge time label here because users can still buy if they have no lives or rechargable power ups.
	/// </summary>
	public UILabel rechargeTimeLeftLabel;
	/// <summary>
	/// This gameobject is activated if the watch ad button is showable. This shows showing two buttons -- watch ad and exchange coins.
	/// </summary>
	public GameObject buttonAreaWithOptInVideoButton;
	/// <summary>
	/// This gameobject is activated if the watch ad button is not showable. This shows only one button -- exchange coins.
	/// </summary>
	public GameObject buttonAreaWithoutOptInVideoButton;
	
	public WatchAdForInGamePowerUpButton wathcAdButton;

	private ScreenBase _screen;
	private Dialog _dialog;
	private TypocalyptoInventoryItem _powerUp;
	private PowerUpSetting _powerUpSetting;

	/// <summary>
	/// The listeners stay registered after the object is deactivated. That lets
	/// OnNeedsToBuyPowerUpPack reopen the dialog later through _screen.Show.
	/// </summary>
	void Start () {
		_screen = GetComponent<ScreenBase>();
		_dialog = GetComponent<Dialog>();
		
		NotificationCenter.AddListener(OnNeedsToBuyPowerUpPack, NotificationType.NeedsToBuyPowerUpPack);
		
		NotificationCenter.AddListener(OnRewardedPowerUpForOptInVideo, NotificationType.RewardedPowerUpForOptInVideo);
		
		gameObject.SetActive(false);
	}
	
	void OnDestroy () {
		if (App.isQuitting) {
			return;
		}

		NotificationCenter.RemoveListener(OnNeedsToBuyPowerUpPack, NotificationType.NeedsToBuyPowerUpPack);
		
		NotificationCenter.RemoveListener(OnRewardedPowerUpForOptInVideo, NotificationType.RewardedPowerUpForOptInVideo);
	}
	
	private void OnNeedsToBuyPowerUpPack (Notification note) {
		// Every exit path (Buy, close button, rewarded video) sets IsGamePaused back to false.
		GameInput.IsGamePaused = true;
		
		_powerUp = (TypocalyptoInventoryItem) note.data;
		
		Mixpanel.SendEvent("Attempted to Purchase Power Up", "power_up", _powerUp.ToString());
		icon.spriteName = _powerUp.GetSpriteName();
		_powerUpSetting = GameplaySettings.Instance.GetPowerUpSetting(_powerUp);
		
		_screen.Show();

		title.text = _powerUp.GetLocalizedName();

		descriptionLabel.text = Localization.Get("needsToBuyPowerUpPack.description."+_powerUp);
		
		int stackSize = LeanplumWrapper.Instance.PowerUpStackSize;
		infoLabel.text = string.Format(Localization.Get("needsToBuyPowerUpPack.info"), StackPrice, stackSize );
		stackSizeLabel.text = "x" + stackSize;
		// A stack of one needs no "x1" label.
		stackSizeLabel.cachedGameObject.SetActive( stackSize > 1 );
		
		bool isPowerUpRechargeable = GenericInventoryManager<TypocalyptoInventoryItem>.Instance.IsItemRechargeable(_powerUp);
		// Rechargeable power-ups show the recharge countdown in place of the stack size.
		stackSizeLabel.enabled = !isPowerUpRechargeable;
		rechargeTimeLeftLabel.cachedGameObject.SetActive(isPowerUpRechargeable);
		if (isPowerUpRechargeable) {
			StartCoroutine(UpdateRechargeTimeLeftLabelCoroutine());
		}
		
		bool adAvailable = AdsManager.CanViewOptInAdForInGamePowerUp && LeanplumWrapper.Instance.HasOptInVideoEnabledForPowerup(_powerUp);
		// Exactly one of the two button areas is active.
		buttonAreaWithOptInVideoButton.SetActive(adAvailable);
		buttonAreaWithoutOptInVideoButton.SetActive(!adAvailable);
		wathcAdButton.SetPowerUp(_powerUp);
	}
	
	public void OnBuyClickedMsg() {

        // With enough coins the purchase happens at once. Otherwise the coin shop is requested,
        // and this dialog waits for it to close.
        if (VirtualCurrency.Amount >= StackPrice) {
            Buy();
        }
        else {
		    var needsMoreVirtualCurrencyInfo = new NeedsMoreVirtualCurrencyInfo("BuyingPowerup", StackPrice, _powerUp.ToString());
		    NotificationCenter.Post(NotificationType.NeedsMoreVirtualCurrency, needsMoreVirtualCurrencyInfo);
		    // This is a one-shot listener: the handler removes itself.
		    NotificationCenter.AddListener(OnClosedVirtualCurrencyPacksDialog, NotificationType.ClosedVirtualCurrencyPacksDialog);
        }
	}

    public void OnViewOptInVideo () {
        AdsManager.Instance.WatchAdForInGamePowerup(_powerUp);
    }
    
    /// <summary>
    /// This only unpauses and closes the dialog.
    /// </summary>
    private void OnRewardedPowerUpForOptInVideo (Notification note) {
		GameInput.IsGamePaused = false;
		_dialog.ClosedByPlayerMsg();
	}

	public void OnCloseClickedMsg() {
		GameInput.IsGamePaused = false;
		_dialog.ClosedByPlayerMsg();
		
		// CancelledBuyingPowerUp is posted only by the close button, not after a purchase or a
		// rewarded video.
		NotificationCenter.Post(NotificationType.CancelledBuyingPowerUp, _powerUp);
	}
	
	private void Buy() {
		// No balance check here; callers compare VirtualCurrency.Amount with StackPrice first.
		GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(_powerUp, LeanplumWrapper.Instance.PowerUpStackSize);
        VirtualCurrency.IncrementBy(-StackPrice);

        GameInput.IsGamePaused = false;
        _dialog.ClosedByPlayerMsg();

		string powerUpKey = _powerUp.ToString();
		Mixpanel.SendEvent("VP: Purchased Power Up", "power_up", powerUpKey);
        MatchableWrapper.Instance.ConversionAction("purchase_" + powerUpKey);
	}
	
	private void OnClosedVirtualCurrencyPacksDialog (Notification note) {
		NotificationCenter.RemoveListener(OnClosedVirtualCurrencyPacksDialog, NotificationType.ClosedVirtualCurrencyPacksDialog);
		// The balance is checked again after the shop closes. If it is still short, no prompt
		// appears.
		if (VirtualCurrency.Amount >= StackPrice) {
			var modalInfo = new ModalDialogInfo("purchasingCoinsSuccessful.title", string.Format(Localization.Get("buyItemAfterPurchasingCoinsPrompt.text"), VirtualCurrency.lastIncrement, LeanplumWrapper.Instance.PowerUpStackSize+"X "+_powerUp.GetLocalizedName(), StackPrice), "button.ok", "button.cancel", () => {Buy();});
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalInfo);
			// lastIncrement has already been formatted into the prompt, so it is cleared to keep
			// it from being announced twice.
			VirtualCurrency.lastIncrement = 0;
		}
	}
	
	private IEnumerator UpdateRechargeTimeLeftLabelCoroutine() {
		while(true) {
			bool fullyCharged = GenericInventoryManager<TypocalyptoInventoryItem>.Instance.IsFullyCharged(_powerUp);
			if (fullyCharged) {
				rechargeTimeLeftLabel.cachedGameObject.SetActive(false);
				yield break;
			}
			
			int secondsLeft = GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetSecondsToReplenish(_powerUp);
			rechargeTimeLeftLabel.text = string.Format(Localization.Get("needsToBuyPowerUp.rechargesIn"), UIUtils.FormatSeconds(secondsLeft));
			
			// Real time is used, so the one-second refresh does not depend on Time.timeScale.
			float nextUpdateTime = Time.realtimeSinceStartup + 1;
			while (Time.realtimeSinceStartup < nextUpdateTime) {
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Price of a whole stack: for example, cost 4 with stack size 5 gives 20 coins.
	/// </summary>
	int StackPrice {
		get {
			return _powerUpSetting.cost * LeanplumWrapper.Instance.PowerUpStackSize;
		}
	}
}
