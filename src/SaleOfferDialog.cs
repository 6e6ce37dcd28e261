/*
 * Drives the sale offer dialog. It hides itself on Awake and opens on ShowSaleOfferDialog with the
 * current offer's bundle. Each frame it shows or hides the countdown label from SecondsLeft.
 */
using UnityEngine;

public class SaleOfferDialog : MonoBehaviour
{
    public BuyBundleItem bundle;
    public UILabel secondsLeftLabel;

    private ScreenBase _screen;

    private void Awake()
    {
        _screen = GetComponent<ScreenBase>();

        // Registered before the object is deactivated, so the dialog can still be opened by
        // notification while hidden.
        NotificationCenter.AddListener(OnShowSaleOfferDialog, NotificationType.ShowSaleOfferDialog);
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        NotificationCenter.RemoveListener(OnShowSaleOfferDialog, NotificationType.ShowSaleOfferDialog);
    }

    private void OnShowSaleOfferDialog(Notification note)
    {
        _screen.Show();
        // Reads whatever offer LeanplumWrapper holds when the notification arrives.
        bundle.Set(LeanplumWrapper.Instance.SaleOffer.bundle);
    }

    public void OnClosedButtonMsg()
    {
        Mixpanel.SendEvent("Dismissed Sale Offer", "sale", LeanplumWrapper.Instance.SaleOffer.Id);
    }

    private void Update()
    {
        var secondsLeft = LeanplumWrapper.Instance.SaleOffer.SecondsLeft;

        // A non-positive value, including -1 for an expired id, hides the label.
        if (secondsLeft > 0)
        {
            secondsLeftLabel.enabled = true;
            secondsLeftLabel.text = string.Format(Localization.Get("saleOffer.expiresIn"), UIUtils.FormatSeconds(secondsLeft));
        }
        else
        {
            secondsLeftLabel.enabled = false;
        }
    }
}
