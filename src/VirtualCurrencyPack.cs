/*
 * A shop button for one coin pack, showing its coin amount, store price, optional bundled item and
 * offer badge. OnEnable refreshes the display and fills in the price once the store has
 * initialized. RegisterListeners must be called for late price updates and purchase completion to
 * reach the pack; OnDestroy removes both listeners. A click starts a store purchase behind a
 * blocking throbber, and OnPurchaseSuccessful grants the coins and any bundled item, then closes
 * the dialog.
 */
using System;
using UnityEngine;
using Facebook.Unity;

public class VirtualCurrencyPack : MonoBehaviour {
	public enum OfferComment { none, needed, popular, bestValue };
	
	public OfferComment offerComment;
	public TypocalyptoProduct product;
	public UILabel coinsLabel;
	public UILabel priceLabel;
	public Collider buttonCollider;
	public DisableButtonOnClick disableButtonOnClick;
	public UILabel commentLabel;
	public UISprite commentBg;
	public Dialog dialog;
	public UILabel prevPrice;
	public GameObject bundle;
	public UISprite bundledItemSprite;
	public UILabel bundledItemCount;
	
	/// <summary>
	/// Shown until OnEnable reads the pack's real coin amount.
	/// </summary>
	private int _coins = 50;
	
	/// <summary>
	/// Shared by all packs and filled once by the first Awake. It is indexed by OfferComment value,
	/// so it needs one slot per enum member.
	/// </summary>
	private static Color[] _commentBackgrounds;
	
	public int Coins {
		get {
			return _coins;
		}
	}

	void Awake () {
		if (_commentBackgrounds == null) {
			_commentBackgrounds = new Color[4];
			_commentBackgrounds[(int) OfferComment.none] = Color.clear;
			_commentBackgrounds[(int) OfferComment.needed] = new Color(255f / 255f, 6f / 255f, 188f / 255f);
			_commentBackgrounds[(int) OfferComment.popular] = new Color(255f / 255f, 240f / 255f, 3f / 255f);
			_commentBackgrounds[(int) OfferComment.bestValue] = new Color(16f / 255f, 255f / 255f, 157f / 255f);
		}
	}

	public void RegisterListeners() {
		NotificationCenter.AddListener(OnPurchaseSuccessful, NotificationType.PurchaseSuccessful);
		NotificationCenter.AddListener(OnReceivedStoreProducts, NotificationType.ReceivedStoreProducts);
	}
	
	void OnDestroy () {
		if (App.isQuitting) {
			return;
		}
		NotificationCenter.RemoveListener(OnPurchaseSuccessful, NotificationType.PurchaseSuccessful);
		NotificationCenter.RemoveListener(OnReceivedStoreProducts, NotificationType.ReceivedStoreProducts);
	}
	
	void OnEnable () {
		UpdateCoinsLabel();
		SetEnabled(true);
		
		// Before the store is initialized the label keeps its old text; OnReceivedStoreProducts
		// sets it later.
		if (GenericStoreManager<TypocalyptoProduct>.Instance.IsInitialized()) {
			SetUpPrice();
		}
		
		int amount;
		TypocalyptoInventoryItem item;
		if (LeanplumWrapper.Instance.IAPOffers.IsIAPBundled(product, out amount, out item)) {
			bundle.SetActive(true);
			bundledItemCount.text = string.Format("x{0}", amount);
			bundledItemSprite.spriteName = item.GetSpriteName();
		} else {
			bundle.SetActive(false);
		}
	}

	private void UpdateCoinsLabel() {
		_coins = GameplaySettings.Instance.GetCoinsForCoinPack(product);
		coinsLabel.text = _coins.ToString();
	}
	
	private void OnReceivedStoreProducts (Notification note) {
		SetUpPrice();
	}
	
	private void SetUpPrice() {
		// The local variable shadows the field; this.product is the pack's own product. A missing
		// mapping leaves the old price label.
		IAPProduct product = LeanplumWrapper.Instance.IAPOffers.GetMappedIAPProduct(this.product);
		if (product != null) {
			priceLabel.text = product.price;
		}
	}

	public void OnBuyClickedMsg() {
		if (!ConnectivityPollManager.HasInternetWithErrorDisplay()) {
			return;
		}
		IAPProduct product = LeanplumWrapper.Instance.IAPOffers.GetMappedIAPProduct(this.product);
		TypocalyptoProduct mappedProduct = LeanplumWrapper.Instance.IAPOffers.GetMappedItem(this.product);
		if (product != null) {
			// The event is logged only when the converted price is not -1; the purchase goes ahead
			// either way.
			double priceFloat = CurrencyConverter.Instance.ConvertToCurrencyUSD(product,product.currencyCode);
			if(priceFloat != -1){
				FB.LogAppEvent("fb_mobile_add_to_cart",(float)priceFloat, null);
			}
		}
		NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);
		// Buys the mapped product, which can differ from this pack's own product.
		GenericStoreManager<TypocalyptoProduct>.Instance.Purchase(mappedProduct);
	}
	
	public void SetEnabled(bool isEnabled) {
		// A disabled pack is drawn at half alpha with its collider off. The badge is reset to the
		// offerComment field, which undoes SetAsNeeded.
		SetAlpha(isEnabled ? 1.0f : 0.5f);
		buttonCollider.enabled = isEnabled;
		disableButtonOnClick.enabled = isEnabled;

		UpdateComment(offerComment);
	}

	private void SetAlpha(float newAlpha) {
		// Covers widgets on this object and on active children only.
		UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; i++) {
			widgets[i].alpha = newAlpha;
		}
	}
	
	private void UpdateComment(OfferComment offerComment) {
		var iapOffers = LeanplumWrapper.Instance.IAPOffers;

		int discount = iapOffers.GetDiscount(this.product);
		IAPProduct product = GenericStoreManager<TypocalyptoProduct>.Instance.GetProduct(this.product);
		
		// A running discount takes priority over the configured comment: the badge shows the
		// percentage, and the store price is shown as the previous price.
		if (iapOffers.IsRunning && discount > 0 && product != null) {
			SetCommentEnabled(true);
			commentLabel.text = string.Format(Localization.Get("iapOffers.percentOff"), discount);
			commentBg.color = Color.red;
			prevPrice.gameObject.SetActive(true);
			prevPrice.text = product.price;
		} else {
			prevPrice.gameObject.SetActive(false);
			if (offerComment == OfferComment.none) {
				SetCommentEnabled(false);
			} else {
				SetCommentEnabled(true);
				commentLabel.text = Localization.Get("needsMoreVirtualCurrency."+offerComment);
				commentBg.color = _commentBackgrounds[(int) offerComment];
			}
		}
	}

	private void SetCommentEnabled(bool isEnabled) {
		commentLabel.cachedGameObject.SetActive(isEnabled);
	}

	public void SetAsNeeded() {
		// Changes only the badge, not offerComment, so the next SetEnabled restores the configured
		// comment.
		UpdateComment(OfferComment.needed);
	}
	
	private void OnPurchaseSuccessful (Notification note) {
		string productKey = (string)note.data;
		if (productKey == "coins") {
			return;
		}

		TypocalyptoProduct productType = GenericStoreManager<TypocalyptoProduct>.Instance.GetProductType(productKey);

		// Matches by name prefix, so a purchased type whose name extends this pack's name also
		// counts as this pack.
		bool isPurchasedProduct = productType.ToString().StartsWith(product.ToString());
		if (isPurchasedProduct) {
			IAPProduct iapProduct = LeanplumWrapper.Instance.IAPOffers.GetMappedIAPProduct(this.product);
			if (iapProduct !=null && iapProduct.priceDecimal > 0) {
				FB.LogPurchase((float)iapProduct.priceDecimal, iapProduct.currencyCode);
			}

			int amount;
			TypocalyptoInventoryItem item;
			if (LeanplumWrapper.Instance.IAPOffers.IsIAPBundled(this.product, out amount, out item)) {
				GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(item, amount);
			}

			NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);

			// The coin amount comes from the purchased type, not from this pack's own product.
			int coinsAmount = GameplaySettings.Instance.GetCoinsForCoinPack(productType);
			
			VirtualCurrency.IncrementBy(coinsAmount);

			AnalyticsHelper.Instance.PurchaseSuccessful(iapProduct);

			// If the dialog is already hidden, a modal reports the coins and lastIncrement is
			// cleared. Otherwise the pack's position is recorded as the source of the coins.
			if (!dialog.gameObject.activeInHierarchy) {
				var modalInfo = new ModalDialogInfo("purchasingCoinsSuccessful.title", string.Format(Localization.Get("purchasingCoinsSuccessful.text"), VirtualCurrency.lastIncrement), "button.ok");
				NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalInfo);
				VirtualCurrency.lastIncrement = 0;
				InfoBar.sourceOfCoins = Vector3.zero;
			}
			else {
				InfoBar.sourceOfCoins = transform.position;
			}
			
			
			dialog.ClosedByPlayerMsg();
		}
	}
}
