/*
 * Builds a sale offer from a string-keyed dictionary with items, itemCounts, price, ends and
 * durationHours. It rejects the offer if there are no items, the item and count lists differ in
 * length, the price is zero, or the price is above the items' summed regular cost. On success it
 * stores the bundle with its undiscounted price and saving percent. It also derives an id from the
 * end date string and bundle, and uses that id to key persisted state. The first time an unexpired
 * offer is parsed, a local deadline is saved, and SecondsLeft counts down to it.
 */
using System;
using System.Collections.Generic;

public class SaleOfferData
{
    /// <summary>
    /// Stays empty until parsing passes all checks; every prefs key here is built from it.
    /// </summary>
    private string _id = string.Empty;
    public string Id
    {
        get
        {
            return _id;
        }
    }

    public PowerUpBundle bundle;

    #region Initialise from Leanplum

    public bool ParseFromLeanplum(Dictionary<string, object> dict)
    {
        // Assumes the keys exist and hold strings. The dictionary indexer throws on a missing key,
        // and the cast throws on other types.
        var items = (string)(dict["items"]);
        var arrayOfItems = InventoryManager.ParseItems(items);

        if (arrayOfItems.Count == 0)
        {
            Log("Items empty");
            return false;
        }

        var itemCounts = (string)(dict["itemCounts"]);
        var arrayOfItemCounts = InventoryManager.ParseIntegers(itemCounts);

        if (arrayOfItemCounts.Count == 0)
        {
            Log("ItemCounts empty");
            return false;
        }

        // Items and counts are paired by position, so their lengths must match.
        if (arrayOfItems.Count != arrayOfItemCounts.Count)
        {
            Log("ItemCounts and items do not have the same number of entries");
            return false;
        }

        int priceInCoins = 0;
        // A price that parses to zero, or is never set, rejects the offer.
        LeanplumWrapper.GetInt(dict["price"], out priceInCoins);

        if (priceInCoins == 0)
        {
            Log("price not set");
            return false;
        }

        var endDateString = (string)(dict["ends"]);
        var endDate = Mixpanel.ParseTimeStampInUtc(endDateString);

        int durationHours = 0;
        LeanplumWrapper.GetInt(dict["durationHours"], out durationHours);

        bundle = new PowerUpBundle();
        bundle.priceInCoins = priceInCoins;
        bundle.items = new PowerUpBundleItem[arrayOfItems.Count];

        // For example, 3 items at 100 and 2 at 50 give 400. A price of 300 then yields (100 / 400)
        // * 100 = 25 percent.
        var undiscountedPrice = 0;
        for (int i = 0; i < arrayOfItems.Count; i++)
        {
            var powerupBundleItem = new PowerUpBundleItem();
            powerupBundleItem.quantity = arrayOfItemCounts[i];
            powerupBundleItem.item = arrayOfItems[i];

            bundle.items[i] = powerupBundleItem;

            var priceOfItem = GetPriceOfItem(powerupBundleItem.item);

            Log(string.Format("{0} price is {1}", powerupBundleItem.item, priceOfItem));

            undiscountedPrice += priceOfItem * powerupBundleItem.quantity;
        }

        // A price equal to the regular cost is accepted, with 0 percent saving.
        if (bundle.priceInCoins > undiscountedPrice)
        {
            Log("sale does not make sense");
            return false;
        }

        _id = string.Format("{0} - {1}", endDateString, bundle.ToString());
        // The cast truncates, so a saving of 1/3 gives 33.
        bundle.savingPercent = (int)(((float)(undiscountedPrice - bundle.priceInCoins) / (float)undiscountedPrice)*100);
        bundle.undiscountedPriceInCoins = undiscountedPrice;

        // Only the first parse of an unexpired offer starts the local timer, durationHours from
        // now. Later parses with the same id keep that deadline.
        if (!HasAlreadySeenOffer && endDate > DateTime.UtcNow)
        {
            HasAlreadySeenOffer = true;
            LocalEndDateUTC = DateTime.UtcNow.AddHours(durationHours);
        }
        // Succeeds only while time remains on the local deadline.
        return SecondsLeft > 0;
    }

    #endregion

    #region Computed properties

    public int SecondsLeft
    {
        get
        {
            // A value of 1 stored under the bare id forces -1, so the offer counts as expired.
            if (AVPrefs.GetInt(_id, 0) == 1)
            {
                return -1;
            }
            return (int)(LocalEndDateUTC - DateTime.UtcNow).TotalSeconds;
        }
    }

    #endregion

    #region Privates

    private int GetPriceOfItem(TypocalyptoInventoryItem item)
    {
        return GameplaySettings.Instance.GetPowerUpSetting(item).cost;
    }

    private DateTime LocalEndDateUTC
    {
        get
        {
            // With nothing stored, the deadline defaults to now, so SecondsLeft is about 0 until a
            // deadline is saved.
            var utcEndASInConnectionWithId = AVPrefs.GetString(_id + "LocalEndDate", Mixpanel.GetTimeStampInUtc(DateTime.UtcNow));

            return Mixpanel.ParseTimeStampInUtc(utcEndASInConnectionWithId);
        }
        set
        {
            AVPrefs.SetString(_id + "LocalEndDate", Mixpanel.GetTimeStampInUtc(value));
            AVPrefs.Save();
        }
    }

    private bool HasAlreadySeenOffer
    {
        get
        {
            return AVPrefs.GetInt(_id + "HasAlreadySeenOffer", 0) == 1;
        }
        set
        {
            AVPrefs.SetInt(_id + "HasAlreadySeenOffer", value ? 1 : 0);
            AVPrefs.Save();
        }
    }

    void Log(string s)
    {
    }

    #endregion
}
