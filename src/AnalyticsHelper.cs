using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO.Compression;
using UnityEngine;
using System.Collections;
using com.adjust.sdk;

public class AnalyticsHelper : MonoBehaviour
{
	// Statics ////////////////////////////////////////////////////////////////

    const string MIX_PANEL_TOKEN_QA = "MIXPANEL_QA_TOKEN_PLACEHOLDER"; // QA
    const string MIX_PANEL_TOKEN_PRODUCTION = "MIXPANEL_PRODUCTION_TOKEN_PLACEHOLDER";

    private static AnalyticsHelper _instance;

    private static Dictionary<string, object> _params = new Dictionary<string, object>();

    private float _storeOpenedTime;

    public static AnalyticsHelper Instance
    {
        get
        {
            if(_instance == null) 
            {
                _instance = FindObjectOfType(typeof(AnalyticsHelper)) as AnalyticsHelper;
                if(_instance == null)
                    Debug.LogError("No gameObject with GALogger component exists. Make sure to create a gameObject with GALogger component");
            }
            return _instance;
        }
    }

    void Awake()
    {
        if(_instance != null && _instance != this)
        {
            Debug.LogWarning("GALogger instance already exists on another gameObject. Destroying this gameObject " + this.gameObject.name);
            Destroy(this.gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(this.gameObject);

        Init();
    }

	private void Init()
    {
        // Initialize
        #if QA
        Mixpanel.Token = MIX_PANEL_TOKEN_QA;
        #else
        Mixpanel.Token = MIX_PANEL_TOKEN_PRODUCTION;
        #endif

        NotificationCenter.AddListener(OnStoreOpened, NotificationType.StoreOpened);

        NotificationCenter.AddListener(OnPurchaseFailed, NotificationType.PurchaseFailed);

		NotificationCenter.AddListener(OnPurchaseFailedVerification, NotificationType.PurchaseFailedVerification);

		NotificationCenter.AddListener(OnMenuStarted, NotificationType.MenuStarted);
    }

    void OnDestroy()
    {
        if(App.isQuitting)
            return;

		NotificationCenter.RemoveListener(OnStoreOpened, NotificationType.StoreOpened);
        
		NotificationCenter.RemoveListener(OnPurchaseFailed, NotificationType.PurchaseFailed);
		
		NotificationCenter.RemoveListener(OnPurchaseFailedVerification, NotificationType.PurchaseFailedVerification);

		NotificationCenter.RemoveListener(OnMenuStarted, NotificationType.MenuStarted);
	}

	public static string GetIDForVendor()
	{
		return NativeUtils.GetAndroidID();
	}

	public static string GetAdvertisingIdentifier()
	{
		try
		{
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass adIdClass = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
			AndroidJavaObject adInfo = adIdClass.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity);
				
			Debug.Log("GetAdvertisingIdentifier Got AAID");
			return adInfo.Call<string>("getId").ToString();
		}
		catch
		{
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject content = activity.Call<AndroidJavaObject>("getContentResolver");
			AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
			Debug.Log("GetAdvertisingIdentifier Got Android Id");
			return secure.CallStatic<string>("getString", content, "android_id");
		}
	}

	private void OnMenuStarted(Notification note)
	{
		StartCoroutine(DelayedOnMenuStartedCoroutine());
	}

	private IEnumerator DelayedOnMenuStartedCoroutine()
	{
		yield return null;

		SendNewSessionAndFirstTimeLaunchEvent((int)Time.realtimeSinceStartup);
	}

	void SendNewSessionAndFirstTimeLaunchEvent(int seconds)
    {
		bool isFirstLaunch;

		////////////////////////////////////////////////
		// First Time Launch
		////////////////////////////////////////////////

		var ftl = AVPrefs.GetInt("First_Time_Launch", 1);
		
		if (ftl == 1)
		{
			isFirstLaunch = true;

			AVPrefs.SetInt("First_Time_Launch", 0);
			
			AVPrefs.Save();
			
			Mixpanel.SendEvent("First Time Launch", "install_load_time",  seconds);
		}
		else
		{
			isFirstLaunch = false;
		}

		////////////////////////////////////////////////
		// New Session
		////////////////////////////////////////////////

		Adjust.trackEvent(Adjust.appLaunchEvent, "is_first_launch", isFirstLaunch.ToString());
		
		Mixpanel.SendEvent("User: New Session", "app_load_time", seconds);
    }

    void OnStoreOpened(Notification note)
    {
        _storeOpenedTime = Time.realtimeSinceStartup;
    }

    public void PurchaseSuccessful(IAPProduct product)
    {
        Mixpanel.UpdateProfileOnPurchaseSuccessful(product);
      
        SendIAPEvent(product, true);
        
        AdsManager.DisableInterstitialAds();
    }

    double TimeInHoursSinceInstall
    {
        get
        {
            string installDate = AVPrefs.GetString("install_date", string.Empty);
            if(!string.IsNullOrEmpty(installDate))
            {
                DateTime d = Mixpanel.ParseTimeStampInUtc(installDate);

                double timeSinceInstall = DateTime.UtcNow.Subtract(d).TotalHours;

                return timeSinceInstall;
            }

            return double.MaxValue;
        }
    }

    void OnPurchaseFailed(Notification note)
    {
        string productId = (string)note.data;

        TypocalyptoProduct pt = GenericStoreManager<TypocalyptoProduct>.Instance.GetProductType(productId);

        IAPProduct product = GenericStoreManager<TypocalyptoProduct>.Instance.GetProduct(pt);
        if(product != null)
        {
            // send purchase failed analytics

            SendIAPEvent(product, false);
        }
        else
        {
            // clicked on button to purchase unavilable item

            Mixpanel.SendEvent("IAP: Buy Fail with no product info", "item", productId);
        }
    }

	void OnPurchaseFailedVerification(Notification note)
	{
		int errorCode = (int)note.data;
		
		Mixpanel.SendEvent("IAP: Verification Failed", "errorCode", errorCode);
	}

    void SendIAPEvent(IAPProduct product, bool isSuccessful)
    {
        string iapEventName = "IAP: Buy";
        string status = (isSuccessful) ? "Success" : "Fail";
        int storeDuration = (int)(Time.realtimeSinceStartup - _storeOpenedTime);

        _params.Clear();
        _params["action"]               = status;
        _params["store_duration"]       = storeDuration;
        _params["sku"]                  = product.productId;

        if(product.productId.StartsWith("coins"))
        {
            if(product.productId == "coins")
            {
                _params["volume"]           = product.quantity;
            }
            else
            {
                TypocalyptoProduct pt = GenericStoreManager<TypocalyptoProduct>.Instance.GetProductType(product.productId);

                int volume = GameplaySettings.Instance.GetCoinsForCoinPack(pt);

                _params["volume"] = volume;
            }
        }
        else
        {
            // volume is not relevant

            _params["volume"] = 1;
        }

        // Convert to USD

        double price = CurrencyConverter.Instance.ConvertToCurrencyUSD(product, product.currencyCode); 
        if(price < 0)
        {
            if(price == -1)
            {
                _params["currency_error"]   = "No currency conversion available for price " + product.price + ", code: " + product.currencyCode;
            }
            else if(price == -2)
            {
                _params["currency_error"]   = "Price not parseable " + product.price;
            }
            else
            {
                _params["currency_error"]   = "Unknown error " + product.price + " (" + price + ")";
            }

			_params["price_usd"]            = "0";
        }
        else
        {
            _params["price_usd"]            = price.ToString("0.0000");
        }

        _params["price_local"]        = product.priceDecimal.ToString();

		if(isSuccessful)
		{	
			AdjustEvent adjustEvent = new AdjustEvent(Adjust.iapBuyEvent);
			
			adjustEvent.addCallbackParameter("sku", product.productId);
			adjustEvent.addCallbackParameter("iap_status", status);
			adjustEvent.addCallbackParameter("receipt_data", GenericStoreManager<TypocalyptoProduct>.lastTransactionReceipt);
		    if(product.priceDecimal > (decimal)0)
		    {
		        // some stores don't set a price field
		        adjustEvent.setRevenue((double)product.priceDecimal, product.currencyCode);
		    }
			
			Adjust.trackEvent(adjustEvent);
		}

        //////////////////

        if(!string.IsNullOrEmpty(GenericStoreManager<TypocalyptoProduct>.lastTransactionReceipt))
        {
			List<string> receiptAsList = SplitToList(GenericStoreManager<TypocalyptoProduct>.lastTransactionReceipt, 255);

			_params["receipt_data"] = receiptAsList;
               
			_params["receipt_id"] = GenericStoreManager<TypocalyptoProduct>.lastTransactionId;

			GenericStoreManager<TypocalyptoProduct>.lastTransactionReceipt = null;
			GenericStoreManager<TypocalyptoProduct>.lastTransactionId = null;
        }

        //////////////////

        Mixpanel.SendEvent(iapEventName, _params);     
    }

	List<string> SplitToList(string s, int maxLength)
	{
		var list = new List<string>();
		
		for (int i = 0; i < s.Length; i += maxLength) 
		{
			if (i + maxLength > s.Length)
				maxLength = s.Length - i;
			
			string sub = s.Substring(i, maxLength);
			
			list.Add(sub);
		}
		
		return list;
	}
}
