/*
 * Drives one coin-pack button: from a store product it shows the price and a coin count derived
 * from the pack's price, and a click starts a purchase of that many coins. SetIAPProduct must run
 * before a click, since the buy path reads the stored product.
 */
using UnityEngine;

public class VirtualCurrencyMobilePack : MonoBehaviour
{
	private IAPProduct iapProduct;
	
	private int _coins = 50;
	public int Coins { get { return _coins; } }
	
	private static float _coinPrice;
	public static float CoinPrice { get {
		// Zero means not yet loaded, so the lookup repeats on every read until a nonzero price is
		// parsed.
		if (_coinPrice == 0) {
			IAPProduct coinProduct = FacebookStoreManager.Instance.GetProduct("coins");
			
			LeanplumWrapper.GetFloat(coinProduct.price, out _coinPrice);
		}
		
		return _coinPrice;
	} }
	
	public UILabel coinsLabel;
	public UILabel priceLabel;
	public Collider buttonCollider;
	public DisableButtonOnClick disableButtonOnClick;
	
	public void SetIAPProduct(IAPProduct p)
	{
		iapProduct = p;
		priceLabel.text = p.price;
		
		UpdateCoinsLabel();
	}
	
	private void OnEnable()
	{
		SetEnabled(true);
	}
	
	private void UpdateCoinsLabel()
	{
		float priceUSD = 0;
		LeanplumWrapper.GetFloat(iapProduct.price, out priceUSD);
		
		// The cast truncates, so a pack price of 4.99 at a coin price of 0.10 gives 49 coins.
		_coins = (int)(priceUSD / CoinPrice);
		coinsLabel.text = _coins.ToString();
	}
	
	public void OnBuyClickedMsg()
	{
		if (!ConnectivityPollManager.HasInternetWithErrorDisplay()) {
			return;
		}
		
		// Log the Add To Cart event.
		double usdValue = CurrencyConverter.Instance.ConvertToCurrencyUSD(iapProduct, iapProduct.currencyCode);
		// A result of -1 marks a failed conversion, so no event is logged.
		if (usdValue != -1) {
			Facebook.Unity.FB.LogAppEvent("fb_mobile_add_to_cart", (float)usdValue);
		}
		
		NotificationCenter.Post(NotificationType.UI_ShowBlockingThrobbler);
		FacebookStoreManager.Instance.Purchase("coins", _coins, null, null, iapProduct.productId);
	}
	
	public void SetEnabled(bool isEnabled)
	{
		SetAlpha(isEnabled ? 1 : 0.5f);
		
		buttonCollider.enabled = isEnabled;
		disableButtonOnClick.enabled = isEnabled;
	}
	
	private void SetAlpha(float newAlpha)
	{
		UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; ++i) {
			widgets[i].alpha = newAlpha;
		}
	}
}
