/*
 * Specializes the generic inventory for TypocalyptoInventoryItem. Init turns off automatic
 * purchase tracking, runs the base setup, and then grants starting coins and free power-ups once
 * per install, guarded by a saved flag. Rechargeable items and starting amounts come from each
 * item's PowerUpSetting in GameplaySettings. Consume sends an analytics event and reports power-up
 * use on top of the base consumption, and static helpers turn comma-separated strings into item,
 * int and float lists, dropping entries that fail to parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class InventoryManager : GenericInventoryManager<TypocalyptoInventoryItem>
{
    static Array enumValues;

    /// <summary>
    /// The flag is already false when base.Init runs, and the first-launch grants follow base.Init,
    /// so AddToItem works on an initialised inventory.
    /// </summary>
    protected override void Init()
    {
        _autoTrackPurchasesForInventoryUpdates = false;
        base.Init();
        InitialisePowerUpsInventoryOnFirstLaunch();
    }

	protected override void SetRechargeablesData()
	{
		// Items with no setting, or whose setting is not rechargeable, are left alone; the others
		// take their max value and replenish time from the setting.
		foreach (TypocalyptoInventoryItem item in ItemEnumValues) {
			PowerUpSetting powerUpSetting = GameplaySettings.Instance.GetPowerUpSetting(item);
			if (powerUpSetting != null && powerUpSetting.isRechargeable) {
				SetAsRechargeable(item, powerUpSetting.maxRechargingValue, powerUpSetting.replenishTime);		
			}
		}
    }

	void InitialisePowerUpsInventoryOnFirstLaunch()
	{
		// A missing key defaults to 1 and counts as a first launch; the flag is cleared and saved
		// before the grants, so they are not repeated on a later launch.
		if (AVPrefs.GetInt("IsFirstLaunchOfInventoryManager", 1) == 1) {
			AVPrefs.SetInt("IsFirstLaunchOfInventoryManager", 0);
			AVPrefs.Save();
	        AddToItem(TypocalyptoInventoryItem.coins, LeanplumWrapper.Instance.InitialCoins);

			foreach(TypocalyptoInventoryItem item in ItemEnumValues) {
				PowerUpSetting powerUpSetting = GameplaySettings.Instance.GetPowerUpSetting(item);
		        if (powerUpSetting != null && powerUpSetting.initialFreeAmountForPlayer > 0) {
                    AddToItem(item, powerUpSetting.initialFreeAmountForPlayer);
                }
			}
		}
	}

    public override void Consume(TypocalyptoInventoryItem item)
    {
        base.Consume(item);

        // Consuming lives sends no event; every other item does.
        if (item != TypocalyptoInventoryItem.lives) {
            Mixpanel.SendEvent("Inventory Item Consumed", "item", item.ToString());
        }

        // IsPowerUp is true for every item except coins and lives.
        if(TypocalyptoInventoryItemExtensions.IsPowerUp(item))
        {
            MatchableWrapper.Instance.UsedPowerup(item);
        }
    }

    public int GetTotalPowerUpsAvailable()
    {
        int totalCount = 0;
        // Sums the counts of every enum value other than coins and lives.
        foreach(TypocalyptoInventoryItem item in ItemEnumValues)
        {
            if (TypocalyptoInventoryItemExtensions.IsPowerUp(item)) {
                totalCount += GetItemCount(item);
            }
        }
        return totalCount;
    }

    public static bool ParseItem(string s, out TypocalyptoInventoryItem item)
    {
        // Enum values are fetched once and kept in the static field for later calls.
        if (enumValues == null) {
            enumValues = Enum.GetValues(typeof(TypocalyptoInventoryItem));
        }
        // Matching compares exactly against enum names with no trimming or case folding. On a
        // miss, item is set to coins and false is returned, so callers must check the result.
        foreach(object o in enumValues) {
            if (o.ToString() == s) {
                item = (TypocalyptoInventoryItem)o;
                return true;
            }
        }
        item = TypocalyptoInventoryItem.coins;
        return false;
    }

	public static List<TypocalyptoInventoryItem> ParseItems(string s)
	{
		List<TypocalyptoInventoryItem> result = new List<TypocalyptoInventoryItem>();

		// Example: "coins, lives,joker" yields [coins, joker], because " lives" keeps its leading
		// space and does not match.
		string[] components = s.Split(',');

		for(int i = 0; i < components.Length; i++)
		{
            TypocalyptoInventoryItem item;
            if(ParseItem(components[i], out item)) {
                result.Add(item);
            }
		}

		return result;
	}

    public static List<int> ParseIntegers(string s)
    {
        List<int> result = new List<int>();
        
        string[] components = s.Split(',');
        
        for(int i = 0; i < components.Length; i++)
        {
            int value;
            // Example: "1,2,x,3" yields [1, 2, 3]; this parse uses the current culture.
            if(int.TryParse(components[i], out value)) {
                result.Add(value);
            }
        }
        
        return result;
    }
    
    public static List<float> ParseFloats(string s)
    {
        List<float> result = new List<float>();
        
        // Because splitting happens on commas, AllowThousands never sees a comma inside a
        // component; "1.5,2,abc" yields [1.5, 2].
        string[] components = s.Split(',');
        
        for(int i = 0; i < components.Length; i++)
        {
            float value;
            // Parsed with the invariant culture's number format.
            if(float.TryParse(components[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value)) {
                result.Add(value);
            }
        }
        
        return result;
    }
    
}
