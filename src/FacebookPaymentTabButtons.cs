/*
 * Switches the coin store between the normal packs and mobile price-point packs, storing which tab
 * is chosen only in the tab sprite colors. Each time the object is enabled or a tab is clicked,
 * the mobile pack list is rebuilt from the store manager's price points. It also handles a
 * successful mobile purchase: it logs the purchase, credits the coins, reports it to analytics,
 * and either shows a success modal or leaves the coins for the surrounding dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

public class FacebookPaymentTabButtons : MonoBehaviour
{
	private const int VIRTUAL_CURRENCY_PACK_0_LOCAL_Y = 293;
	private const int VIRTUAL_CURRENCY_PACK_VERTICAL_PADDING = 138;

	public UISprite currencyTabBgSprite = null;
	public UISprite mobileTabBgSprite = null;
	public UISprite currencyTabHighlightSprite = null;
	public UISprite mobileTabHighlightSprite = null;
	public Color enabledTabBgColor;
	public Color disabledTabBgColor;
	public Color enabledTabHighlightColor;
	public Color disabledTabHighlightColor;
	public Dialog needsMoreVirtualCurrencyDialog;
	public ScreenBase selectCountryDialog;
	public VirtualCurrencyMobilePack mobilePackPrefab;
	public Transform anchorForMobilePacks;
	public GameObject normalPacks;

	private List<VirtualCurrencyMobilePack> mobilePacks = new List<VirtualCurrencyMobilePack>();

	void Awake()
	{
		// Starts hidden; OnEnable rebuilds the contents once it is shown.
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		NotificationCenter.RemoveListener(OnPurchaseMobilePricePointSuccessful, NotificationType.PurchaseMobilePricePointSuccessful);
	}

	private void OnPurchaseMobilePricePointSuccessful(Notification note)
	{
		// The notification payload must be a boxed int coin count, and the price is derived from
		// it, e.g. 100 coins times CoinPrice.
		int numCoins = (int)note.data;
		float dollarPrice = numCoins * VirtualCurrencyMobilePack.CoinPrice;
		// See: https://developers.facebook.com/docs/appevents/purchases
		FB.LogPurchase(dollarPrice, FacebookStoreManager.Instance.mobileUserCurrency, null);
		NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);
		VirtualCurrency.IncrementBy(numCoins);

		// Report purchase to analytics
		IAPProduct product = new IAPProduct("coins", "Coins", dollarPrice.ToString(), (decimal)dollarPrice, "Coins", FacebookStoreManager.Instance.mobileUserCurrency);
		product.quantity = numCoins;
		AnalyticsHelper.Instance.PurchaseSuccessful(product);

		// A success modal is shown only when the needs-more-currency dialog is not open; in that
		// case the pending increment and coin source are reset to zero.
		if (!needsMoreVirtualCurrencyDialog.gameObject.activeInHierarchy)
		{
			// Show purchase success notification
			ModalDialogInfo modalDialogInfo = new ModalDialogInfo(
				"purchasingCoinsSuccessful.title",
				string.Format(Localization.Get("purchasingCoinsSuccessful.text"), VirtualCurrency.lastIncrement),
				"button.ok", null, null, null);
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalDialogInfo);
			VirtualCurrency.lastIncrement = 0;
			InfoBar.sourceOfCoins = Vector3.zero;
		}
		else
		{
			// When that dialog is open, the coin source is set to this object's position and
			// lastIncrement is left as it is.
			InfoBar.sourceOfCoins = transform.position;
		}

		needsMoreVirtualCurrencyDialog.ClosedByPlayerMsg();
	}

	void OnEnable()
	{
		UpdateTabContents();
	}

	private void UpdateTabContents()
	{
		NeedsMoreVirtualCurrencyDialog needsMoreVirtualCurrencyDialog_d = needsMoreVirtualCurrencyDialog.GetComponent<NeedsMoreVirtualCurrencyDialog>();
		// Resets the shared scroll panel before switching contents, so the new list starts from
		// its top.
		needsMoreVirtualCurrencyDialog_d.ResetScrollPanel();
		// Tab state is read back from the background color that SetSelectedTab or SetUnselectedTab
		// last applied.
		bool isMobileTabEnabled = mobileTabBgSprite.color == enabledTabBgColor;
		if (isMobileTabEnabled)
		{
			// Old packs are destroyed before rebuilding, so repeated tab clicks don't stack
			// duplicates.
			for (int i = 0; i < mobilePacks.Count; i++)
			{
				Destroy(mobilePacks[i].gameObject);
			}
			mobilePacks.Clear();
			normalPacks.SetActive(false);
			anchorForMobilePacks.gameObject.SetActive(true);
			List<IAPProduct> iapProducts = FacebookStoreManager.Instance.GetIAPProductsFromPricePoints();
			for (int i = 0; i < iapProducts.Count; i++)
			{
				VirtualCurrencyMobilePack pack = (VirtualCurrencyMobilePack)Instantiate(mobilePackPrefab);
				pack.SetIAPProduct(iapProducts[i]);
				mobilePacks.Add(pack);
				pack.transform.parent = anchorForMobilePacks;
				pack.transform.localScale = Vector3.one;
				// The last pack sits at 293 and earlier ones step down by 138; with 3 products, i
				// = 0, 1, 2 land at 17, 155 and 293.
				pack.transform.localPosition = new Vector3(0, VIRTUAL_CURRENCY_PACK_0_LOCAL_Y - VIRTUAL_CURRENCY_PACK_VERTICAL_PADDING * (iapProducts.Count - 1 - i));
			}
		}
		else
		{
			normalPacks.SetActive(true);
			anchorForMobilePacks.gameObject.SetActive(false);
		}
	}

	public void OnSelectedCurrencyTabButtonMsg()
	{
		SetSelectedTab(currencyTabBgSprite, currencyTabHighlightSprite);
		SetUnselectedTab(mobileTabBgSprite, mobileTabHighlightSprite);
		UpdateTabContents();
	}

	public void OnSelectedMobileTabButtonMsg()
	{
		SetSelectedTab(mobileTabBgSprite, mobileTabHighlightSprite);
		SetUnselectedTab(currencyTabBgSprite, currencyTabHighlightSprite);

		// Country selection is shown only when more than one mobile country is possible; the pack
		// list is rebuilt right away in either case.
		if (FacebookStoreManager.Instance.possibleMobileCountries.Count > 1)
		{
			selectCountryDialog.Show();
		}
		UpdateTabContents();
	}

	private void SetSelectedTab(UISprite bg, UISprite highlight)
	{
		bg.color = enabledTabBgColor;
		highlight.color = enabledTabHighlightColor;
	}

	private void SetUnselectedTab(UISprite bg, UISprite highlight)
	{
		bg.color = disabledTabBgColor;
		highlight.color = disabledTabHighlightColor;
	}
}
