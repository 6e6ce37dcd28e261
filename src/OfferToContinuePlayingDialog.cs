/*
 * Offers the player a paid continue when an offer notification arrives, and reports the outcome
 * through notifications. Each offer pauses the timer, swiping and letter input, doubles a price
 * multiplier that a game start resets, and shows the dialog with a draining countdown sprite;
 * endless mode waits two seconds first. Accepting pays at once if affordable; otherwise it asks
 * for more currency and waits for the currency dialog to close. Accept and reject both restore
 * input and post the processed notification.
 */
using UnityEngine;

public class OfferToContinuePlayingDialog : MonoBehaviour
{
	public UILabel label;
    public UISprite timerSprite;
	
	private ScreenBase _screen;
	/// <summary>
	/// Price multiplier for the current game: 0 until the first offer, then 1, 2, 4, 8 on later
	/// offers; GetCost reads it.
	/// </summary>
	private int _multiplier = 0;

	#region MonoBehaviour

	void Awake()
	{
		_screen = GetComponent<ScreenBase>();

        NotificationCenter.AddListener(OnGameStart, NotificationType.GameStart);
		NotificationCenter.AddListener(OnOfferToContinuePlaying, NotificationType.OfferToContinuePlaying);
		// The object starts hidden and is only shown through _screen.Show in DisplayOffer.
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (App.isQuitting)
		{
			return;
		}

        NotificationCenter.RemoveListener(OnGameStart, NotificationType.GameStart);
        NotificationCenter.RemoveListener(OnOfferToContinuePlaying, NotificationType.OfferToContinuePlaying);
	}
	#endregion
	
	private void OnGameStart(Notification note)
	{
		_multiplier = 0;
	}

	private void OnOfferToContinuePlaying(Notification note)
	{
		GameInput.IsGameTimerPaused = true;
        GameInput.IsSwipingEnabled = false;
        GameInput.isLetterSelectingEnabled = false;

        // The first offer of a game sets 1 and each later one doubles, so successive offers cost
        // 1x, 2x, 4x the base price before the cap in GetCost.
        if(_multiplier == 0)
            _multiplier = 1;
        else
            _multiplier *= 2;
		
		if(EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			// Invoke finds the method by its name string, so renaming DisplayOffer breaks this
			// delayed call.
			Invoke("DisplayOffer", 2);
		}
		else
		{
			DisplayOffer();
		}
    }
    
    private void DisplayOffer()
    {
        label.text = GetLocalizedOfferText();

        NotificationCenter.Post(NotificationType.ShowInfoBar);
		_screen.Show();

		MusicManager.Instance.FadeOutCurrentSource(1);

        SoundManager.Play(SoundEvent.ExtraMovesOfferIn, 0.0f);

		SoundManager.Play(SoundEvent.ExtraMovesCountDown, 0.5f);

        timerSprite.fillAmount = 1.0f;
        // The countdown's completion callback rejects the offer, so letting the timer run out
        // counts as declining.
        System.Action callback = () => {
            RejectedOffer();
        };
        // The fill runs from 1 to 0 over timeToExpireContinueOffer.
        MyTween.ValueTo(timerSprite, 1f, 0f, GameplaySettings.Instance.timeToExpireContinueOffer, (float t) => {
            timerSprite.fillAmount = t;
        }, 0.5f, MyTween.Ease.linear, callback, MyTween.Loop.none, 0, true);
    }
    
    private string GetLocalizedOfferText(bool isForPurchaseReminder = false)
    {
        // The key is suffix + prefix + ".text", e.g. offerExtraMoves + Dialog.text gives
        // offerExtraMovesDialog.text; the localized text receives the extra amount as {0} and the
        // cost as {1}.
        string path = ".text";
        
        if(isForPurchaseReminder)
            path = "PurchaseReminder" + path;
        else
            path = "Dialog" + path;

		string suffix;
		int extra;
		
		if(EndlessModeManager.Instance.IsPlayingEndlessMode)
		{
			suffix = "offerExtraEnergyForEndless";
			extra = 3;
		}
		else
		{
			suffix = "offerExtraMoves";
        	extra = GameplaySettings.Instance.continueGameExtraMoves;
		}
        
        return string.Format(Localization.Get(suffix + path), extra, GetCost());
    }
    
    private int GetCost()
    {
        // The price is the base price times the multiplier, capped at the last coinPacks entry;
        // e.g. price 20, multiplier 4, last pack 50 gives min(50, 80) = 50.
        int index = GameplaySettings.Instance.coinPacks.Length-1;
        int maxCoinPack = GameplaySettings.Instance.coinPacks[index];
        
        return Mathf.Min(maxCoinPack, GameplaySettings.Instance.continueGameOfferPrice * _multiplier);
    }

	public void OnAcceptedOfferMsg()
	{
		SoundManager.Stop(SoundEvent.ExtraMovesCountDown, 0f);
		MusicManager.Instance.FadeInCurrentSource(1);

		timerSprite.StopAllCoroutines();

		int cost = GetCost();
		// With enough currency the offer is paid now; otherwise the currency flow starts and the
		// decision waits for OnClosedVirtualCurrencyPacksDialog. The dialog hides in both cases.
		if(VirtualCurrency.Amount >= cost)
		{
			AcceptedOffer();
		}
		else 
		{
			NeedsMoreVirtualCurrencyInfo message = new NeedsMoreVirtualCurrencyInfo("BuyingExtraMovesOrTime", cost, "extraMovesOrTime");

			NotificationCenter.Post(NotificationType.NeedsMoreVirtualCurrency, message);
			NotificationCenter.AddListener(OnClosedVirtualCurrencyPacksDialog, NotificationType.ClosedVirtualCurrencyPacksDialog);
		}

		_screen.Hide();
	}

    private void AcceptedOffer()
    {
		Mixpanel.SendEvent("VP: Used Extra Moves or Time", "multiplier", _multiplier);
		// GetCost is evaluated again here; the multiplier has not changed since the offer, so the
		// charged and posted amounts equal the price shown.
		VirtualCurrency.IncrementBy(-GetCost());

		SoundManager.Play(SoundEvent.ExtraMovesOfferOut, 0.0f);

        NotificationCenter.Post(NotificationType.UserProcessedOfferToContinuePlayingDialog, GetCost());
		NotificationCenter.Post(NotificationType.HideInfoBar);
        GameInput.IsGameTimerPaused = false;
        GameInput.IsSwipingEnabled = true;
        GameInput.isLetterSelectingEnabled = true;
    }

	private void RejectedOffer()
	{
		SoundManager.Play(SoundEvent.ExtraMovesOfferOut, 0.0f);

		// -1 tells listeners the offer was declined, where an accept posts the cost.
		NotificationCenter.Post(NotificationType.UserProcessedOfferToContinuePlayingDialog, -1);
		NotificationCenter.Post(NotificationType.HideInfoBar);

		_screen.Hide();

		GameInput.IsGameTimerPaused = false;
        GameInput.IsSwipingEnabled = true;
        GameInput.isLetterSelectingEnabled = true;
    }

	private void OnClosedVirtualCurrencyPacksDialog(Notification note)
	{
		// The listener is one-shot: it is removed on the first call, so a later close of the
		// currency dialog does not run this again.
		NotificationCenter.RemoveListener(OnClosedVirtualCurrencyPacksDialog, NotificationType.ClosedVirtualCurrencyPacksDialog);
        if(VirtualCurrency.Amount >= GetCost())
        {
			System.Action yes = () => {
				AcceptedOffer();
			};
			System.Action no = () => {
				RejectedOffer();
			};
			
			// After buying coins the player confirms in a modal; OK pays through AcceptedOffer,
			// Cancel declines through RejectedOffer.
			ModalDialogInfo message = new ModalDialogInfo
			(
				"purchasingCoinsSuccessful.title", 
				string.Format(Localization.Get("buyItemAfterPurchasingCoinsPrompt.text"), VirtualCurrency.lastIncrement, GetLocalizedOfferText(true), GetCost()), 
				"button.ok",
				"button.cancel",
				yes, 
				no
			);

			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, message);
			// lastIncrement is cleared only after it has been formatted into the message.
			VirtualCurrency.lastIncrement = 0;
        }
        else
        {
			RejectedOffer();
        }
    }
}
