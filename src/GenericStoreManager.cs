using System;
using System.Collections.Generic;
using Billing;
using Facebook.MiniJSON;
using UnityEngine;

/// <summary>
/// The in-app store for products named by the enum T (each value's name is its SKU). It opens the
/// billing service, reads the products' prices, and buys them; the billing service decides
/// whether a purchase is paid. Posts StoreOpened, ReceivedStoreProducts, PurchaseSuccessful or
/// PurchaseFailed (the SKU) and PurchaseFailedVerification (an error code).
/// </summary>
public class GenericStoreManager<T> : MonoBehaviour where T : struct, IComparable, IConvertible, IFormattable
{
	private const int VERIFICATION_NO_RECEIPT = 1;
	private const int VERIFICATION_WRONG_PRODUCT = 2;

	private static GenericStoreManager<T> _instance;

	private T[] _productIds;
	// Null until the billing service has answered the product query.
	private Dictionary<string, IAPProduct> _products;

	public static string lastTransactionReceipt { get; set; }
	public static string lastTransactionId { get; set; }
	public static string lastGoogleTransactionSignature { get; private set; }

	public static GenericStoreManager<T> Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(GenericStoreManager<T>)) as GenericStoreManager<T>;
			}
			return _instance;
		}
	}

	public T[] ProductIds
	{
		get
		{
			if (_productIds == null)
			{
				_productIds = (T[])Enum.GetValues(typeof(T));
			}
			return _productIds;
		}
	}

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		NotificationCenter.Post(NotificationType.StoreOpened);
		Store.QueryProducts(Array.ConvertAll(ProductIds, id => id.ToString()), OnReceivedProducts);
	}

	private void OnReceivedProducts(Product[] products)
	{
		_products = new Dictionary<string, IAPProduct>();
		foreach (Product p in products)
		{
			_products[p.productId] = new IAPProduct(p.productId, p.title, p.price, p.priceDecimal, p.description, p.currencyCode);
		}
		NotificationCenter.Post(NotificationType.ReceivedStoreProducts);
	}

	public bool IsInitialized()
	{
		return _products != null;
	}

	public IAPProduct GetProduct(T productId)
	{
		return GetProduct(productId.ToString());
	}

	/// <summary>
	/// The product's price record, or null when the store does not list it.
	/// </summary>
	public IAPProduct GetProduct(string productId)
	{
		IAPProduct product;
		if (_products != null && productId != null && _products.TryGetValue(productId, out product))
		{
			return product;
		}
		return null;
	}

	/// <summary>
	/// The product named productId, or the first product when no product has that name.
	/// </summary>
	public T GetProductType(string productId)
	{
		T product;
		Enum.TryParse(productId, out product);
		return product;
	}

	public void Purchase(T productId)
	{
		string sku = productId.ToString();
		if (!IsInitialized())
		{
			OnPurchaseFailed(sku);
			return;
		}
		Store.Purchase(sku, result => {
			if (!result.paid)
			{
				Debug.Log("Purchase of " + sku + " failed: " + result.error);
				OnPurchaseFailed(sku);
				return;
			}
			int verificationError = Verify(sku, result);
			if (verificationError != 0)
			{
				NotificationCenter.Post(NotificationType.PurchaseFailedVerification, verificationError);
				OnPurchaseFailed(sku);
				return;
			}
			lastTransactionReceipt = result.receipt;
			lastTransactionId = result.orderId;
			lastGoogleTransactionSignature = result.signature;
			NotificationCenter.Post(NotificationType.PurchaseSuccessful, sku);
		});
	}

	/// <summary>
	/// 0 when the purchase carries a signed receipt for the product bought, else the error code.
	/// </summary>
	private static int Verify(string sku, PurchaseResult result)
	{
		if (string.IsNullOrEmpty(result.receipt) || string.IsNullOrEmpty(result.signature))
		{
			return VERIFICATION_NO_RECEIPT;
		}
		Dictionary<string, object> receipt = Json.Deserialize(result.receipt) as Dictionary<string, object>;
		if (receipt == null || !receipt.ContainsKey("productId") || (string)receipt["productId"] != sku || !receipt.ContainsKey("orderId") || (string)receipt["orderId"] != result.orderId)
		{
			return VERIFICATION_WRONG_PRODUCT;
		}
		return 0;
	}

	/// <summary>
	/// The buyer put up the blocking throbber before buying; a failure takes it down.
	/// </summary>
	private void OnPurchaseFailed(string sku)
	{
		NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);
		NotificationCenter.Post(NotificationType.PurchaseFailed, sku);
	}
}
