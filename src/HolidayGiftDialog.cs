/*
 * Offers a holiday coin gift on its give date; collecting credits the coins, shows a confirmation
 * and logs an event, and preferences keyed by gift id stop the screen from reappearing.
 */
using UnityEngine;

public class HolidayGiftDialog : DailyDialogBase
{		
	public override void ShowDailyDialog (int daysUnplayed)
	{
		if (LeanplumWrapper.Instance.HolidayGift.IsForToday() && !HasAlreadyShownDialog)
		{
			GetComponent<ScreenBase>().Show();	
		}
	}

	public void OnCollectGiftMsg()
	{
		// The flag is set only on collect, so the screen keeps showing each daily check until the
		// gift is claimed.
		HasAlreadyShownDialog = true;
		int amount = LeanplumWrapper.Instance.HolidayGift.Amount;
		VirtualCurrency.IncrementBy(amount);
		// The localized text receives the amount as its first format argument.
		ModalDialogInfo infoDialog = new ModalDialogInfo("coinsRefund.title", string.Format(Localization.Get("coinsRefund.text"), amount), "button.ok", null, null, null);
		NotificationCenter.Post(NotificationType.UI_ShowModalDialog, infoDialog);
		Mixpanel.SendEvent("Claim Gift", "coins", amount);
	}

	private static bool HasAlreadyShownDialog
	{
		get
		{
			// Keyed by gift id, so each new give date shows the dialog again.
			return AVPrefs.GetInt("HasAlreadySeenHolidayGiftDialog" + LeanplumWrapper.Instance.HolidayGift.Id, 0) == 1;
		}
		set
		{
			AVPrefs.SetInt("HasAlreadySeenHolidayGiftDialog" + LeanplumWrapper.Instance.HolidayGift.Id, value ? 1 : 0);
			AVPrefs.Save();
		}
	}
}
