/*
 * Shows a sale dialog at most once per offer Id while in-app offers are running. It fills one
 * label with the largest discount among the coin products and another with a countdown that
 * refreshes every frame. A button handler posts a request for more virtual currency.
 */
using System;

public class IAPSaleDialog : DailyDialogBase
{
    public UILabel endsInLabel;

    public UILabel maxDiscountLabel;

    public override void ShowDailyDialog(int daysUnplayed)
    {
        IAPOffersData offers = LeanplumWrapper.Instance.IAPOffers;
        if (!offers.IsRunning || HasAlreadyShownDialog)
        {
            return;
        }
        GetComponent<ScreenBase>().Show();
        // The flag is saved right after showing, so later calls for the same offer Id return early
        // even if the dialog was never closed.
        HasAlreadyShownDialog = true;

        // Compute the maximum discount over all coin products.
        Array values = Enum.GetValues(typeof (TypocalyptoProduct));
        // Starting at 0 means the label shows 0 when no coin product has a positive discount.
        int maxDiscount = 0;
        foreach (object item in values)
        {
            // Only enum names that start with "coins" count, except bare "coins" and any
            // containing "discount".
            string itemString = item.ToString();

            // Filter out discounts and others. We just want products. 
            if (itemString.Contains("discount") || 
                !itemString.StartsWith("coins") || 
                itemString == "coins")
            {
                continue;
            }

            int currentDiscount = offers.GetDiscount((TypocalyptoProduct)item);
            if (currentDiscount > maxDiscount)
            {
                maxDiscount = currentDiscount;
            }
        }

        maxDiscountLabel.text = string.Format(Localization.Get("iapSaledialog.maxDiscount"), maxDiscount);
    }

    private static bool HasAlreadyShownDialog
    {
        get
        {
            // The offer Id is appended to the key, so each new Id starts with the dialog unseen.
            return (AVPrefs.GetInt(
                "HasAlreadySeenIAPSaleDialog"  + LeanplumWrapper.Instance.IAPOffers.Id, 0) == 1);
        }
        set
        {
            AVPrefs.SetInt(
                "HasAlreadySeenIAPSaleDialog"  + LeanplumWrapper.Instance.IAPOffers.Id, value ? 1 : 0);
            AVPrefs.Save();
        }
    }

    private void Update()
    {
        // SecondsLeft changes over time, so the countdown text is rebuilt every frame.
        endsInLabel.text = string.Format(Localization.Get("iapSaleDialog.text"), 
            UIUtils.FormatSecondsWithDays(LeanplumWrapper.Instance.IAPOffers.SecondsLeft, "iapOffers.days"));
    }

    public void OnOpenStoreMsg()
    {
        NeedsMoreVirtualCurrencyInfo currencyInfo = new NeedsMoreVirtualCurrencyInfo("IAPSaleDialog", 0, String.Empty);
        NotificationCenter.Post(NotificationType.NeedsMoreVirtualCurrency, currencyInfo);
    }
}
