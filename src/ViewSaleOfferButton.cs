/*
 * Drives the sale offer button. When enabled, it opens the sale dialog once per offer id while the
 * offer has time left. A click always opens it, and each frame shows the remaining time.
 */
using UnityEngine;

public class ViewSaleOfferButton : MonoBehaviour
{
    public UILabel label;

    #region Unity Lifecycle

    private void OnEnable()
    {
        var saleOfferData = LeanplumWrapper.Instance.SaleOffer;

        // Keyed by the offer id, so each distinct offer opens automatically at most once.
        var key = string.Format("SeenSale{0}", saleOfferData.Id);

        if (AVPrefs.GetInt(key, 0) == 0 && saleOfferData.SecondsLeft > 0)
        {
            AVPrefs.SetInt(key, 1);
            AVPrefs.Save();
            NotificationCenter.Post(NotificationType.ShowSaleOfferDialog);

            Mixpanel.SendEvent("Viewed Sale Offer", "sale", saleOfferData.Id);
        }
    }
    #endregion

    private void OnClick()
    {
        NotificationCenter.Post(NotificationType.ShowSaleOfferDialog);
        Mixpanel.SendEvent("Clicked on Sale Offer", "sale", LeanplumWrapper.Instance.SaleOffer.Id);
    }

    private void Update()
    {
        var secondsLeft = LeanplumWrapper.Instance.SaleOffer.SecondsLeft;

        if (secondsLeft > 0)
        {
            label.text = UIUtils.FormatSeconds(secondsLeft);
        }
        else
        {
            // Deactivating stops Update; OnEnable runs the check again when the button is
            // re-enabled.
            gameObject.SetActive(false);
        }
    }
}
