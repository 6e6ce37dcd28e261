using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Facebook;
using Facebook.Unity;
using MiniJSON = Facebook.MiniJSON.Json;

public class FacebookStoreManager : MonoBehaviour {

	void Awake(){
		// Keeps a single instance across scene loads. A duplicate destroys its own GameObject.
		if(instance != null && instance != this){
			Debug.LogError("An instance of FacebookStoreManager already exists. Current instance will be destroyed.");
			Destroy(gameObject);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// An instance of FacebookStoreManager.
	/// </summary>
	static FacebookStoreManager instance;

	/// <summary>
	/// Gets an instance of FacebookStoreManager. Try and use this `Instance` property instead of `FindObjectOfType(typeof(FacebookStoreManager))` whenever possible because results are cached.
	/// </summary>
	/// <value>An instance of FacebookStoreManager.</value>
	public static FacebookStoreManager Instance {
		get {
			// The lookup result is cached. If nothing is found it returns null, and it searches
			// again on the next call.
			if(instance == null){
 				instance = FindObjectOfType(typeof(FacebookStoreManager)) as FacebookStoreManager;

				if(instance == null){
					Debug.LogError("No instance of type FacebookStoreManager was found. Make sure you have one instance of type FacebookStoreManager in the scene.");
				}
			}
			
			return instance;
		}
	}

	/// <summary>
	/// The URL of the Facebook payments server.
	/// </summary>
	const string SERVER_URL = "https://payments.example/SocialPlatform/FacebookPayments_1_0/";
	
	/// <summary>
	/// The URL for the server's GetProducts service. Queries Facebook for the list of products.
	/// </summary>
	const string QUERY_FOR_PRODUCTS_URL = SERVER_URL + "GetProducts.php";
	
	/// <summary>
	/// The URL for the server's VerifyPayment service. Verifies a payment (according to Facebook) is legitimate.
	/// </summary>
	const string VERIFY_PAYMENT_URL = SERVER_URL + "VerifyPayment.php";
	
	/// <summary>
	/// The URL for the server's CreatePayment service. Gets the url to start a payment with.
	/// </summary>
	const string CREATE_PAYMENT_URL = SERVER_URL + "CreatePayment.php";
	
	/// <summary>
	/// The URL for the server's ProcessPayment service. Confirm the service and retrieves the purchased products.
	/// </summary>
	const string PROCESS_PAYMENT_URL = SERVER_URL + "ProcessPayment.php";
	
	/// <summary>
	/// The URL for the server's GetPendingPayments service. Retrieves all pending payments.
	/// </summary>
	const string GET_PENDING_PAYMENTS_URL = SERVER_URL + "GetPendingPayments.php";
	
	/// <summary>
	/// The URL for the server's GetNonConsumablePayments service. Retrieves all non-consumable payments.
	/// </summary>
	const string GET_NON_CONSUMABLE_PAYMENTS_URL = SERVER_URL + "GetNonConsumablePayments.php";

	/// <summary>
	/// Determines whether we are currently restoring payments.
	/// </summary>
	/// <c>true</c> if we are currently restoring payments; otherwise, <c>false</c>.
	bool _isRestoringPayments = false;

	/// <summary>
	/// The number of payments we are currently waiting on.
	/// </summary>
	int _pendingPayments = 0;

	/// <summary>
	/// The list of products to query for.
	/// </summary>
	IAPProduct[] _products;

	/// <summary>
	/// The currency that the user has requested.
	/// </summary>
	string _userCurrency;

	/// <summary>
	/// The USD exchange rate.
	/// </summary>
	double _usdExchangeRate = 0.0;

	/// <summary>
	/// The currency offset (e.g., 100 pennies on $1).
	/// </summary>
	long _currencyOffset = 100;

	/// <summary>
	/// The last product the user tried to purchase.
	/// </summary>
	string _lastProductUserTriedToPurchase;

	public void Purchase(string productId, int quantity = 1, int? minQuantity = null, int? maxQuantity = null, string pricePointId = null){
		// Only one purchase is tracked. Starting a second purchase before the first one returns
		// changes which product the failure notifications name.
		_lastProductUserTriedToPurchase = productId;

		// If payment creation fails, the callback does nothing, so no failure notification is
		// posted for this attempt.
		CreatePayment(productId, (success, paymentId, productUrl) => {
			if(success){
				FB.Canvas.Pay(productUrl, "purchaseitem", quantity, minQuantity, maxQuantity, paymentId, pricePointId, null, PurchaseCallback);
			}
		});
	}

	/// <summary>
	/// Restores payments that are non-consumable (e.g., premium packs).
	/// </summary>
	public void RestorePayments(){
		// Repeated calls are ignored only while a restore is running. The flag is set only once
		// the list comes back non-empty, so calls made while the list is still loading can start
		// overlapping restores.
		if(_isRestoringPayments){
			return;
		}
		
		GetNonConsumablePayments((nonConsumablePayments) => {
			if(nonConsumablePayments != null && nonConsumablePayments.Count > 0){
				_isRestoringPayments = true;
				// The count is set before any payment is processed. ProcessPaymentCallback counts
				// it down once per call, and the restored notification is posted when the count
				// reaches 0.
				_pendingPayments = nonConsumablePayments.Count; //we wait for each payment to be processed before we say we're done restoring
				
				for(int p = 0; p < nonConsumablePayments.Count; p++){
					var nonConsumablePayment = nonConsumablePayments[p] as Dictionary<string, object>;
					ProcessPayment(nonConsumablePayment, ProcessPaymentCallback);
				}
			}
		});
	}

	/// <summary>
	/// Processes pending payments.
	/// </summary>
	public void ProcessPendingPayments(){
		GetPendingPayments((fbPayments) => {
			if(fbPayments != null && fbPayments.Count > 0){
				for(int p = 0; p < fbPayments.Count; p++){
					var fbPayment = fbPayments[p] as Dictionary<string, object>;
					ProcessPayment(fbPayment, ProcessPaymentCallback);
				}
			}
		});
	}

	/// <summary>
	/// Errors, error codes and cancellations are all reported as a failure of the last attempted
	/// product. Only a clean result is sent to the backend for verification.
	/// </summary>
	void PurchaseCallback(IPayResult result){
		if(result.Error != null){
			NotificationCenter.Post(NotificationType.PurchaseFailed, _lastProductUserTriedToPurchase); //assume it failed or was cancelled here
		} else{
			IDictionary<string, object> resultDictionary = result.ResultDictionary;
			
			if(resultDictionary.ContainsKey("error_code")){
				NotificationCenter.Post(NotificationType.PurchaseFailed, _lastProductUserTriedToPurchase); //assume it failed or was cancelled here
			} else if(resultDictionary.ContainsKey("cancelled")){
				NotificationCenter.Post(NotificationType.PurchaseFailed, _lastProductUserTriedToPurchase); //assume it failed or was cancelled here
			} else{
				VerifyPayment(result.RawResult, (isValid, fbPayment) => {
					if(isValid){
						string paymentId = fbPayment["request_id"] as string;
						ProcessPayment(fbPayment, ProcessPaymentCallback);
					} else{
						NotificationCenter.Post(NotificationType.PurchaseFailed, _lastProductUserTriedToPurchase);
					}
				});
			}
		}
	}

	#region PricePoints
	public string mobileCountry;

	public string mobileUserCurrency { get; private set; }

	//all of the possible mobile countries - you can use this to tell the user why they can't use a certain pricepoint
	public List<string> possibleMobileCountries { get; private set; }

	//cached pricepoints from QueryForCurrency
	List<object> _mobilePricePoints;

	static Dictionary<string, int> wm;
	
	public void QueryForProducts(string[] productIds, Action<IAPProduct[]> onCompleted){
		FB.API("me?fields=currency", HttpMethod.GET, (result) => {
			// The coroutine starts before the currency fields below are stored. So the product
			// query can run with the previous exchange rate, currency and offset, or with the
			// defaults (no rate, USD, 100).
			StartCoroutine(QueryForProductsCoroutine(productIds, onCompleted));
			if(string.IsNullOrEmpty(result.Error)) {
				var dict = (Dictionary<string, object>) result.ResultDictionary["currency"];
				_userCurrency = (string) dict["user_currency"];
				_usdExchangeRate = (double) dict["usd_exchange_inverse"];
				_currencyOffset = (long) dict["currency_offset"];
			}
		});

		FB.API("me?fields=payment_mobile_pricepoints", HttpMethod.GET, (result) => {
			if(!string.IsNullOrEmpty(result.Error)){
				return;
			}

			var dict = (Dictionary<string, object>) result.ResultDictionary["payment_mobile_pricepoints"];

			if(dict.ContainsKey("user_currency")){
				mobileUserCurrency = (string) dict["user_currency"];
			}

			if(dict.ContainsKey("mobile_country")){
				mobileCountry = (string) dict["mobile_country"];
			}
			
			// The predicted country, when present, overrides the reported mobile country.
			if(dict.ContainsKey("predicted_mobile_country")){
				mobileCountry = (string) dict["predicted_mobile_country"];
			}

			if(dict.ContainsKey("pricepoints")){
				_mobilePricePoints = (List<object>) dict["pricepoints"];

				// Lists each country once, in the order it first appears in the price points.
				possibleMobileCountries = new List<string>();

				for(int p = 0; p < _mobilePricePoints.Count; p++){
					var pricePoint = (Dictionary<string, object>) _mobilePricePoints[p];
					string countryName = (string)pricePoint["country"];
					if(!possibleMobileCountries.Contains(countryName)){
						possibleMobileCountries.Add(countryName);
					}
				}
				
			}
		});
	}

	public List<IAPProduct> GetIAPProductsFromPricePoints(){
		string country = mobileCountry;
		List<IAPProduct> iapProducts = new List<IAPProduct>();
		// The price points must have loaded first. Before that, _mobilePricePoints is null.
		for(int p = 0; p < _mobilePricePoints.Count; p++){
			var pricePoint = (Dictionary<string, object>) _mobilePricePoints[p];
			string countryName = (string)pricePoint["country"];
			if(countryName == country){
				var priceId = (string)pricePoint["pricepoint_id"];
				var payAmount = (string)pricePoint["payer_amount"];
				decimal payAmountDecimal;
				// An amount that can't be parsed leaves the decimal at 0, while the string is kept
				// as it was received.
				decimal.TryParse(payAmount, out payAmountDecimal);
				var currency = (string)pricePoint["currency"];

				string price = payAmount;
				string priceString = payAmount;

				IAPProduct iapProduct = new IAPProduct(priceId, price, payAmount, payAmountDecimal, priceString, currency);
				iapProducts.Add(iapProduct);
			}
		}
		
		return iapProducts;
	}

	IEnumerator QueryForProductsCoroutine(string[] productIds, Action<IAPProduct[]> onCompleted){
		WWWForm form = new WWWForm();
		form.AddField("productIds", String.Join(",", productIds));

		WWW www = new WWW(QUERY_FOR_PRODUCTS_URL, form);
		yield return www;

		if(www.error != null){
			if(onCompleted != null){
				onCompleted(null);
			}
		} else{
			var dict = MiniJSON.Deserialize(www.text) as Dictionary<string, object>;
			var productList = dict["products"] as List<object>;
			// An empty or missing product list is reported as null, the same as a network error,
			// and no notification is posted.
			if(productList == null || productList.Count == 0){
				if(onCompleted != null){
					onCompleted(null);
				}
			} else{
				_products = new IAPProduct[productList.Count];
				for(int p = 0; p < productList.Count; p++){
					var productDict = productList[p] as Dictionary<string, object>;
					string productId = productDict["id"] as string;
					double priceUSD = (double) productDict["price"];
					// An exchange rate of 0 means the currency query has not filled it in, so the
					// price stays in USD.
					if(_usdExchangeRate != 0.0){
						priceUSD *= _usdExchangeRate;
					}
					// Rounds the converted price to the currency's smallest unit. With an offset
					// of 100, a price of 4.994 becomes round(499.4) = 499, and 499 / 100 = 4.99.
					// The offset defaults to 100 until the currency query answers.
					float price = Mathf.Round( (float) (priceUSD * _currencyOffset) ) / _currencyOffset;

					// After this sets USD, it stays set. Later queries keep USD unless the
					// currency callback overwrites it.
					if(string.IsNullOrEmpty(_userCurrency)){
						_userCurrency = "USD"; //we default to USD (which doesn't use a direct exchange rate), otherwise we won't know the currency
					}

					// Builds one zero per decimal place implied by the offset. An offset of 100
					// gives "0.00", an offset of 1000 gives "0.000", and an offset of 1 gives "0".
					string format = "0";
					if(_currencyOffset > 1){
						format += ".";
						long offset = _currencyOffset;
						do{
							format += "0";
							offset /= 10;
						} while(offset > 1);
					}
					decimal priceDecimal = (decimal)price;

					IAPProduct iapProduct = new IAPProduct(productId, productDict["title"] as string, price.ToString(format), priceDecimal, productDict["description"] as string, _userCurrency);
					_products[p] = iapProduct;
				}

				if(onCompleted != null){
					onCompleted(_products);
				}
				NotificationCenter.Post(NotificationType.ReceivedStoreProducts);
			}
		}
	}

	void CreatePayment(string productId, Action<bool, string, string> onCompleted){
		StartCoroutine(CreatePaymentCoroutine(productId, onCompleted));
	}
	
	IEnumerator CreatePaymentCoroutine(string productId, Action<bool, string, string> onCompleted){
		WWWForm form = new WWWForm();
		form.AddField("accessToken", AccessToken.CurrentAccessToken.TokenString);
		form.AddField("productId", productId);
		
		WWW www = new WWW(CREATE_PAYMENT_URL, form);
		yield return www;

		if(www.error != null){
			if(onCompleted != null){
				onCompleted(false, null, null);
			}
		} else {
			if(onCompleted != null){
				var dict = MiniJSON.Deserialize(www.text) as Dictionary<string, object>;
				
				onCompleted(true, dict["paymentId"] as string, dict["productUrl"] as string);
			}
		}
	}

	void VerifyPayment(string payload, Action<bool, Dictionary<string, object>> onCompleted){
		StartCoroutine(VerifyPaymentCoroutine(payload, onCompleted));
	}
	
	IEnumerator VerifyPaymentCoroutine(string payload, Action<bool, Dictionary<string, object>> onCompleted){	
		WWWForm form = new WWWForm();
		form.AddField("payload", payload);
		
		WWW www = new WWW(VERIFY_PAYMENT_URL, form);
		yield return www;

		if(www.error != null){
			if(onCompleted != null){
				onCompleted(false, null);
			}
		} else {
			if(onCompleted != null){
				var dict = MiniJSON.Deserialize(www.text) as Dictionary<string, object>;
				onCompleted((bool) dict["isValid"], dict["fbPayment"] as Dictionary<string, object> );
			}
		}
	}

	void ProcessPayment(Dictionary<string, object> fbPayment, Action<bool, string, Dictionary<string, long>> onCompleted){
		StartCoroutine(ProcessPaymentCoroutine(fbPayment, onCompleted));
	}
	
	IEnumerator ProcessPaymentCoroutine(Dictionary<string, object> fbPayment, Action<bool, string, Dictionary<string, long>> onCompleted){
		Dictionary<string, long> productQuantities = new Dictionary<string, long>();
		
		string paymentId = fbPayment["id"] as string;
		var actions = fbPayment["actions"] as List<object>;
		for(int a = 0; a < actions.Count; a++){
			var action = actions[a] as Dictionary<string, object>;

			//we only care about the charge action
			if((action["type"] as string) == "charge"){
				var items = fbPayment["items"] as List<object>;
				var status = action["status"] as string;
				
				for(int i = 0; i < items.Count; i++){
					var item = items[i] as Dictionary<string, object>;
					var product = item["product"] as string;
					var quantity = (long) item["quantity"];
					if(!productQuantities.ContainsKey(product)){
						productQuantities.Add(product, 0);
					}
					productQuantities[product] += quantity;
				}
				
				// Only these two states reach the backend. Any other status is reported straight
				// away as a success, with that status and no server call.
				if(status == "completed" || status == "failed") {
					//only process completed and failed because we dont want to handle purchases that havent been completed but sent (we failed before because it doesnt even know which user purchased this - its shared between players)
					
					WWWForm form = new WWWForm();
					form.AddField("accessToken", AccessToken.CurrentAccessToken.TokenString);
					form.AddField("fbPaymentId", paymentId);
					
					WWW www = new WWW(PROCESS_PAYMENT_URL, form);
					yield return www;
					
					if(www.error != null){
						if(onCompleted != null){
							onCompleted(false, status, productQuantities);
						}
					} else {
						if(onCompleted != null){
							var dict = MiniJSON.Deserialize(www.text) as Dictionary<string, object>;

							if((bool) dict["success"]){
								onCompleted(true, status, productQuantities);
							} else{
								onCompleted(false, status, productQuantities);
							}
						}
					}
				} else{
					if(onCompleted != null){
						onCompleted(true, status, productQuantities);
					}
				}
			}
		}
	}
	
	void ProcessPaymentCallback(bool success, string status, Dictionary<string, long> bundledProducts){
		if(success){
			foreach(KeyValuePair<string, long> kvp in bundledProducts){
				// Product keys are taken as URL-like strings. This keeps the last path segment and
				// drops a trailing ".html", so ".../coins.html" becomes "coins". A key shorter
				// than ".html" after the slash throws.
				string product = kvp.Key.Substring(kvp.Key.LastIndexOf('/') + 1);
				product = product.Remove(product.Length - ".html".Length);

				switch(status) {
					case "completed" :
						//check if payment is a coin payment
						if(product == "coins"){
							// Coins also go on to post the general success below, so a coin
							// purchase raises two notifications.
							NotificationCenter.Post(NotificationType.PurchaseMobilePricePointSuccessful, Convert.ToInt32(kvp.Value));
						}
							
						NotificationCenter.Post(NotificationType.PurchaseSuccessful, product);

						break;
					case "failed":
						NotificationCenter.Post(NotificationType.PurchaseFailed, product);

						break;
					case "initiated":
						NotificationCenter.Post(NotificationType.FacebookPaymentInitiated);
					break;
				}
			}
		} else{
			// A failed restore or pending payment also reports the last product the user tried to
			// buy, not the product from that payment.
			NotificationCenter.Post(NotificationType.PurchaseFailed, _lastProductUserTriedToPurchase);
		}
		
		// This count is shared with pending and fresh purchases. Their callbacks also decrement it
		// while a restore is running.
		if(_isRestoringPayments){
			_pendingPayments--;
			if(_pendingPayments == 0){
				NotificationCenter.Post(NotificationType.FacebookPaymentsRestored);
				_isRestoringPayments = false;
			}
		}
	}
	#endregion

	void GetPendingPayments(Action<List<object>> onCompleted){
		StartCoroutine(GetPendingPaymentsCoroutine(onCompleted));
	}
	
	IEnumerator GetPendingPaymentsCoroutine(Action<List<object>> onCompleted){
		WWWForm form = new WWWForm();
		form.AddField("accessToken", AccessToken.CurrentAccessToken.TokenString);
		
		WWW www = new WWW(GET_PENDING_PAYMENTS_URL, form);
		yield return www;
		
		if(www.error != null){
			if(onCompleted != null){
				onCompleted(null);
			}
		} else{
			var dict = MiniJSON.Deserialize(www.text) as Dictionary<string, object>;
			var payments = dict["payments"] as List<object>;

			if(onCompleted != null){
				onCompleted(payments);
			}
		}
	}
	
	void GetNonConsumablePayments(Action<List<object>> onCompleted){
		StartCoroutine(GetNonConsumablePaymentsCoroutine(onCompleted));
	}
	
	IEnumerator GetNonConsumablePaymentsCoroutine(Action<List<object>> onCompleted){
		WWWForm form = new WWWForm();
		form.AddField("accessToken", AccessToken.CurrentAccessToken.TokenString);
		
		WWW www = new WWW(GET_NON_CONSUMABLE_PAYMENTS_URL, form);
		yield return www;
		
		if(www.error != null){
			if(onCompleted != null){
				onCompleted(null);
			}
		} else{
			var dict = MiniJSON.Deserialize(www.text) as Dictionary<string, object>;
			var payments = dict["payments"] as List<object>;

			if(onCompleted != null){
				onCompleted(payments);
			}
		}
	}

	public IAPProduct GetProduct(string productId){
		// Products must have been loaded first. Before that, _products is null.
		for(int p = 0; p < _products.Length; p++){
			if(_products[p].productId == productId){
				return _products[p];
			}
		}
		
		return null;
	}
}
