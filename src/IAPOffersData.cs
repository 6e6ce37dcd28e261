/*
 * Tracks a timed sale configured from a dictionary: it maps six base coin products to substitute
 * products, reads bundle extras, computes discount percentages and caps purchases counted toward
 * the sale. IsRunning gates the mapping methods, combining the enabled flag, the end time and a
 * purchase count stored in preferences under the offer id. Each purchase-success notification
 * while running increments that count, so the sale switches off once the cap is reached. Before
 * ParseFromLeanplum runs, IsRunning is false and lookups return unmapped products.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IAPOffersData
{
	private string _bundles;
	private bool _isEnabled = false;
	private int _maxPurchases = 0;
	private Dictionary<string, string> _iapMappings;
	private DateTime _endDate = DateTime.UtcNow;
	private string _id = string.Empty;

	public IAPOffersData () 
	{
		// Removed only in the finalizer.
		NotificationCenter.AddListener(OnPurchaseSuccessful, NotificationType.PurchaseSuccessful);
	}
	
	public string Id
	{
		get
		{
			return _id;
		}
	}
	
	~IAPOffersData () 
	{
		NotificationCenter.RemoveListener(OnPurchaseSuccessful, NotificationType.PurchaseSuccessful);
	}

	private void OnPurchaseSuccessful(Notification note)
	{
		// Counted only while running; IsRunning re-reads this count, so reaching the cap ends the
		// sale.
		if (IsRunning)
		{
			NumPurchases++;
		}
	}

	public void ParseFromLeanplum(Dictionary<string, object> dict)
	{
		_isEnabled = (bool) dict["isEnabled"];
		_bundles = (string) dict["bundles"];
		string end = (string) dict["ends"];
		_endDate = Mixpanel.ParseTimeStampInUtc(end);
		_iapMappings = new Dictionary<string, string>();
		string allMappings = (string) dict["iapsMappings"];
		// Expects at least six comma-separated ids, in order for coins_1 through coins_6; fewer
		// throws an index error.
		string[] mappings = allMappings.Split(new char[]{','});
		_iapMappings["coins_1"] = mappings[0];
		_iapMappings["coins_2"] = mappings[1];
		_iapMappings["coins_3"] = mappings[2];
		_iapMappings["coins_4"] = mappings[3];
		_iapMappings["coins_5"] = mappings[4];
		_iapMappings["coins_6"] = mappings[5];
		
		// An absent key keeps the previous value (0 initially); an unparsable value sets 0, which
		// IsRunning treats as no cap.
		if (dict.ContainsKey("maxPurchases"))
		{
			string maxPurchases = dict["maxPurchases"].ToString();
			
			if (int.TryParse(maxPurchases, out _maxPurchases) == false)
			{
			}
		}
		
		_id = end;		
	}
	
	public IAPProduct GetMappedIAPProduct(TypocalyptoProduct undiscountedItem)
	{		
		// Without parsed mappings or an active sale the base product is looked up directly.
		if (_iapMappings == null || IsRunning == false)
			return GenericStoreManager<TypocalyptoProduct>.Instance.GetProduct(undiscountedItem);
		
		// Keys are coins_1 through coins_6, so any other product name throws here.
		return GenericStoreManager<TypocalyptoProduct>.Instance.GetProduct(_iapMappings[undiscountedItem.ToString()]);
	}
	
	public static TypocalyptoProduct GetUndiscountedItem(TypocalyptoProduct item)
	{
		string itemString = item.ToString();
		if (itemString.Contains("discount"))
		{
			// E.g. coins_2_discount cuts at the last underscore to coins_2, which is resolved back
			// to a product type.
			int indexOfDiscount = itemString.LastIndexOf('_');
			if (indexOfDiscount != -1)
			{
				string newString = itemString.Substring(0, indexOfDiscount);
				return GenericStoreManager<TypocalyptoProduct>.Instance.GetProductType(newString);
			}
		}
		return item;
	}
	
	public TypocalyptoProduct GetMappedItem(TypocalyptoProduct undiscountedItem)
	{		
		if (IsRunning == false)
			return undiscountedItem;
		
		TypocalyptoProduct[] potentialItems = GenericStoreManager<TypocalyptoProduct>.Instance.ProductIds;
		if (potentialItems != null)
		{
			// Returns the product whose name equals the mapped id, else falls through to the base
			// item.
			string mappedItem = _iapMappings[undiscountedItem.ToString()];
		
			for(int i = 0; i < potentialItems.Length; ++i)
			{
				if (potentialItems[i].ToString() == mappedItem)
				{
					return potentialItems[i];
				}
			}
		}

		return undiscountedItem;
	}
	
	public int GetDiscount(TypocalyptoProduct undiscountedItem)
	{
		IAPProduct mappedItemProduct = GetMappedIAPProduct(undiscountedItem);
		if (mappedItemProduct == null)
			return 0;
		
		IAPProduct undiscountedProduct = GenericStoreManager<TypocalyptoProduct>.Instance.GetProduct(undiscountedItem);
		if (undiscountedProduct == null)
			return 0;
		
		// Only a positive, strictly cheaper mapped price gives a discount; otherwise 0.
		if (undiscountedProduct.priceDecimal > 0 && mappedItemProduct.priceDecimal > 0 && mappedItemProduct.priceDecimal < undiscountedProduct.priceDecimal)
		{
			// E.g. base 4.99, mapped 2.99: 2.00 / 4.99 * 100 = 40.08, truncated to 40.
			int discount = (int)((undiscountedProduct.priceDecimal - mappedItemProduct.priceDecimal) / undiscountedProduct.priceDecimal * 100);
			return discount;
		}
		return 0;		
	}

	public int SecondsLeft
	{
		get
		{
			if (_isEnabled == false)
				return -1;
			
			return (int) (_endDate - DateTime.UtcNow).TotalSeconds;
		}
	}

	/// <summary>
	/// Parses comma-separated entries of product name, one separator character, then count_item.
	/// </summary>
	public bool IsIAPBundled(TypocalyptoProduct iap, out int count, out TypocalyptoInventoryItem item)
	{
		if (_bundles != null)
		{
			int iapIndex = _bundles.IndexOf(iap.ToString());
			if (iapIndex != -1)
			{
				int endIndex = _bundles.IndexOf(",", iapIndex);
				if (endIndex == -1)
				{
					endIndex = _bundles.Length;
				}
				
				// E.g. "coins_2:3_item,..." for coins_2: start 0+7+1=8, end 14, length 6, giving
				// "3_item" and count 3.
				int startCountIndex = iapIndex + iap.ToString().Length + 1;
				int frontLength = endIndex - iapIndex - iap.ToString().Length - 1;
				string bundleAmounts = _bundles.Substring(startCountIndex, frontLength);
				string[] bundleAmountsArray = bundleAmounts.Split(new char[]{'_'});
				
				// A failed parse leaves count at 0.
				if (int.TryParse(bundleAmountsArray[0], out count))
				{
				}
				
				InventoryManager.ParseItem(bundleAmountsArray[1], out item);
								
				return true;
			}
		}
		// Defaults returned when the product has no bundle entry.
		count = 0;
		item = TypocalyptoInventoryItem.beginWithAdditionalMoves;
		return false;
		
	}
	
	public bool IsRunning
	{
		get
		{
			// E.g. max 3: counts 0 to 2 keep it running and the third purchase ends it; 0 means no
			// cap; a negative max never runs.
			return _isEnabled && SecondsLeft > 0 && (_maxPurchases == 0 || (_maxPurchases > 0 && NumPurchases < _maxPurchases));
		}
	}
	
	private int NumPurchases
	{
		get
		{
			// Keyed by offer id, so a new end date starts the count again at 0.
			return AVPrefs.GetInt("PurchasesDuringSaleOffer" + Id, 0);
		}
		set
		{
			AVPrefs.SetInt("PurchasesDuringSaleOffer" + Id, value);
			AVPrefs.Save();
		}
	}
}
