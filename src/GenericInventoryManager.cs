using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;

// Uses a type parameter whose enum values enumerate each item.
// Because it's generic, we usually create a subclass and use that.
public class GenericInventoryManager<I> : MonoBehaviour where I : struct, IComparable, IConvertible, IFormattable {

    public const string IAP_KEY_PREFIX = "IAP_";
    public const string TIMESTAMP_KEY_PREFIX = "TIMESTAMP_";

    private static GenericInventoryManager<I>  _instance;
    private         Array                   _itemEnumValues;
    
    private Dictionary<I,SecureIntValue>                _itemToItemCount = new Dictionary<I,SecureIntValue>();
    private Dictionary<I,RechargeableItemData>          _itemToRechargeableItemDataMap = new Dictionary<I,RechargeableItemData>();
    
    // We can equip more than one object
    private List<I>     _itemsToEquip = new List<I>();

    // if true, will auto add counts from our IAP products
    protected bool _autoTrackPurchasesForInventoryUpdates = true;

    public static GenericInventoryManager<I> Instance {
        get {
            if(_instance == null) {
                //The fact that we call FindObjectOfType<T>() makes this class a Singleton.
                _instance = FindObjectOfType(typeof(GenericInventoryManager<I>)) as GenericInventoryManager<I>;

                //If there is no instance already, it tells the user to create one.
                if(_instance == null) {
                    UnityEngine.Debug.LogError("No gameObject with " + new System.Diagnostics.StackFrame().GetMethod().DeclaringType + " component exists. Make sure to create a gameObject with " + new System.Diagnostics.StackFrame().GetMethod().DeclaringType + " component");
                }
            }
            
            return _instance;
        }
    }

    private void Awake() {
        // Only the first instance survives. Later copies destroy their whole GameObject and skip
        // Init.
        if (_instance != null && _instance != this)  {
            Debug.LogWarning(GetType().Name + " Instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
            Destroy(gameObject);
            return;
        }
        _instance = this;
        // The instance persists across scene loads, so counts and running recharge coroutines
        // survive.
        DontDestroyOnLoad(gameObject);

        Init();
    }

    protected virtual void Init() {
        
        // Subclasses register rechargeable items here. This must run before
        // RestoreRechargeableItemsState, which only visits registered items.
        SetRechargeablesData();
        RestoreRechargeableItemsState();
    
        // create a mapping of items to count from each enum value assigned
        // need to create a custom KEY from the ENUM value that identifies it in prefs
        // plist can be edited or modified, so need to make sure to have a secret to match
        foreach (I item in ItemEnumValues) {
            _itemToItemCount[item] = new SecureIntValue(GetPlayerPrefsKeyForItem(item), (int)((IConvertible)item).ToInt32(null)*43, 1029, 0);
        }
    }
    
    /// <summary>
    /// Raises the enable event.
    /// auto tracks IAP purchases as inventory updates
    /// </summary>
    private void OnEnable() {
        if (_autoTrackPurchasesForInventoryUpdates) {
            NotificationCenter.AddListener(OnPurchaseSuccessful, NotificationType.PurchaseSuccessful);
        }
    }
    
    private void OnDisable() {
        // This skips unsubscribing while the app quits.
        if (App.isQuitting) {
            return;
        }
        
        NotificationCenter.RemoveListener(OnPurchaseSuccessful, NotificationType.PurchaseSuccessful);
    }
    
    
    /// <summary>
    /// Raises the purchase successful event.
    /// this is used to update inventory counts when a purchase happens.
    /// </summary>
    /// <param name="note">Note.</param>
    private void OnPurchaseSuccessful(Notification note) {
        string product = (string) note.data;
        bool foundMatch = false;
        foreach (I item in ItemEnumValues) {
            // This only gates on a name prefix. The exact item comes from the text before the
            // first underscore, and default(I) is used when nothing matches.
            if (product.StartsWith(item.ToString())) {
    			foundMatch = true;
                break;
            }
        }
    
        if (foundMatch) {
            I item = GetItemFromProductId(product);
            int quantity = GetQuantityFromProductId(product);
            _itemToItemCount[item].Value += quantity;
            NotificationCenter.Post(NotificationType.InventoryUpdated, item);
        }
    }
    
    I GetItemFromProductId(string productString) {
        // Product ids are read as "<ItemName>_<quantity>", for example a quantity of 5 after the
        // first underscore. Without an underscore, IndexOf returns -1 and Substring throws.
        string itemString = productString.Substring(0, productString.IndexOf('_'));
        
        foreach (I item in ItemEnumValues) {
            if (itemString == item.ToString()) {
                return item;
            }
        }
        return default(I);
        
    }
    
    /// <summary>
    /// The enum values are cached on first use because Enum.GetValues allocates a new array on
    /// every call.
    /// </summary>
    protected Array ItemEnumValues {
        get {
            if (_itemEnumValues == null) {
                _itemEnumValues = Enum.GetValues(typeof(I));
            }
            return _itemEnumValues;
        }
    }
    
    int GetQuantityFromProductId(string productString) {
        int indexOfUnderScore = productString.IndexOf('_');
        string itemQuantityString = productString.Substring(indexOfUnderScore+1);
        // Throws if the text after the first underscore is not a plain integer.
        return Int32.Parse(itemQuantityString);
        
    }
    
    public static string GetPlayerPrefsKeyForItem(I item) {
        // This key is shared by the count and by the "<ItemName>_" product prefix, so enum names
        // identify both.
        return IAP_KEY_PREFIX + item;
    }
    
    /// <summary>
    /// Gets the item count for a specific item
    /// </summary>
    public int GetItemCount(I item) {
        return _itemToItemCount[item].Value;
    }

    /// <summary>
    /// Resets the equipped list.
    /// </summary>
    public void ResetEquipped() {
        _itemsToEquip.Clear();
    }
    /// <summary>
    /// Toggles whether something is equipped.
    /// </summary>
    /// <param name="item">Item.</param>
    public void ToggleEquip(I item) {
        if (HasEquipped(item)) {
            _itemsToEquip.Remove(item);
        } else {
            _itemsToEquip.Add(item);
        }
    }
    
    /// <summary>
    /// Checks if something has been equipped.
    /// </summary>
    /// <returns><c>true</c>, if the item is equipped, <c>false</c> otherwise.</returns>
    /// <param name="item">Item.</param>
    public bool HasEquipped(I item) {
        // The list holds each item at most once, because ToggleEquip only adds an item that is
        // absent.
        return _itemsToEquip.Contains(item);
    }

    public void Increment(I item) {
        _itemToItemCount[item].Value++;
        NotificationCenter.Post(NotificationType.InventoryUpdated, item);
    }

    public void AddToItem(I item, int amount) {
        _itemToItemCount[item].Value += amount;
        NotificationCenter.Post(NotificationType.InventoryUpdated, item);
    }

    // subtract from the item count. Only call this for consumables
    public virtual void Consume(I item) {

        // update our equipped data if we are consuming an item that was equipped
        if (HasEquipped(item)) {
            _itemsToEquip.Remove(item);
        }

        // There is no lower bound here, so the count can go negative.
        _itemToItemCount[item].Value--;
        // This is posted on every consume, whether or not the item was equipped.
        NotificationCenter.Post(NotificationType.ConsumedEquippedItem, item);
        NotificationCenter.Post(NotificationType.InventoryUpdated, item);
        // This must come after the decrement so the count is already below max when recharge is
        // checked.
        CheckIfShouldRecharge(item);
    }

    public void CheckIfShouldRecharge(I item) {
        if (IsItemRechargeable(item)) {
            RechargeableItemData rechargeData = GetRechargeableItemDataForItem(item);
            // The timestamp is set only when no replenish loop is running. That way, consuming
            // again during a cycle does not restart the countdown.
            if (!rechargeData.isReplenishing) {
                rechargeData.timestamp.Value = DateTime.Now.Ticks;
                StartCoroutine(ReplenishRechargeableItemCoroutine(item, rechargeData));
            }
        }
    }

    protected virtual void SetRechargeablesData() {
    }

    // set the enum value to have a recharging meter with max value, and a replenish time (in seconds)
    protected void SetAsRechargeable(I item, int maxRechargingValue, int replenishTime) {
        _itemToRechargeableItemDataMap[item] = new RechargeableItemData(item, maxRechargingValue, replenishTime);
    }

    public bool IsItemRechargeable(I item) {
        return _itemToRechargeableItemDataMap.ContainsKey(item);
    }

    public RechargeableItemData GetRechargeableItemDataForItem(I item) {
        return _itemToRechargeableItemDataMap[item];
    }

    // we need to initialize any item that has data that impacts gameplay
    // so we have the values when the game loads
    void RestoreRechargeableItemsState() {
        foreach (I item in _itemToRechargeableItemDataMap.Keys) {
            RestoreRechargeableItemState(item);
        }
    }
    void RestoreRechargeableItemState(I item) {

        RechargeableItemData rechargeableData = _itemToRechargeableItemDataMap[item];

        // note: doing this now without checking if the value already exist.. if it does, it returns that value.
        // but maxRechargingValue will always be enforced.
        _itemToItemCount[item] = new SecureIntValue(GetPlayerPrefsKeyForItem(item), (int)((IConvertible)item).ToInt32(null)*43, 1029, rechargeableData.maxRechargingValue);

        // A zero timestamp means the item was never consumed, so there is no offline time to
        // apply.
        if ((GetItemCount(item) < rechargeableData.maxRechargingValue) && rechargeableData.timestamp.Value != 0) {

            // have we passed any recharge cycles since last played?
            CheckForRecharging(item, rechargeableData);

            // if we haven't recharged everything, then run the coroutine
            if (GetItemCount(item) < rechargeableData.maxRechargingValue) {
                StartCoroutine(ReplenishRechargeableItemCoroutine(item, rechargeableData));
            } else {
                // all recharged. do nothing.
            }
        }
    }

    private void CheckForRecharging(I item, RechargeableItemData data) {
        // get time since last timestamp
        float secondsFromLastMod = GetSecondsFromLastModification(data.timestamp.Value);

        TimePassed(item, secondsFromLastMod);
        
    }

    void TimePassed(I item, float secondsFromLastMod) {
        
        RechargeableItemData data = GetRechargeableItemDataForItem(item);
        int currentItemCount = GetItemCount(item);
        
        // Nothing happens until at least one full cycle has passed, so the timestamp keeps
        // accumulating between calls.
        if ((currentItemCount < data.maxRechargingValue) && secondsFromLastMod >= data.replenishTime) {
            // Integer division counts only whole replenish cycles. 250 seconds with replenishTime
            // 60 gives 4.
            int count = (int)secondsFromLastMod / data.replenishTime;
            _itemToItemCount[item].Value = Mathf.Min(data.maxRechargingValue, currentItemCount + count);
            
            // set the timestamp to the new time using the remainder
            // to prevent talking a hit if recharging isn't exactly a multiple of the number of seconds passed
            TimeSpan remainder = new TimeSpan(0,0,(int)secondsFromLastMod % data.replenishTime);
            // The timestamp is moved back by the leftover seconds so partial progress toward the
            // next unit is kept. With replenishTime 60 and 250 seconds passed, 4 units are added
            // (capped at max), and the timestamp becomes now minus 10 seconds.
            data.timestamp.Value = DateTime.Now.Ticks - remainder.Ticks;

            NotificationCenter.Post(NotificationType.InventoryUpdated, item);
        }
    }
    
    public void ForceTimePassedForUnitTestsOnly(I item, float secondsFromLastMod) {
        TimePassed(item, secondsFromLastMod);
    }

    // using ticks for persistence, which are 100 nanoseconds
    public float GetSecondsFromLastModification(long lastModificationTimestamp) {
        // A zero timestamp means no recharge was ever started. Treating it as "now" makes the
        // elapsed time 0 instead of the whole tick count since year one.
        if (lastModificationTimestamp == 0) {
            lastModificationTimestamp = DateTime.Now.Ticks;
        }
        
        TimeSpan ts = new TimeSpan( DateTime.Now.Ticks - lastModificationTimestamp );
        return (float)ts.TotalSeconds;
    }
    
    public int GetSecondsToReplenish(I item) {
        if (IsFullyCharged(item)) {
            // Fully charged items report 0 and need no timestamp.
            return 0;
        }
    
        RechargeableItemData data = GetRechargeableItemDataForItem (item);
        int timeSinceLastMod = (int)GetSecondsFromLastModification(data.timestamp.Value);
        // This gives the seconds left in the current cycle. With 130 seconds passed and
        // replenishTime 60, 130 % 60 is 10, so 50 seconds remain.
        int remainingTime = data.replenishTime - (timeSinceLastMod%data.replenishTime);
        if (remainingTime < 0) {
            remainingTime = 0;
        }
        return remainingTime;
        
    }

    IEnumerator ReplenishRechargeableItemCoroutine(I item, RechargeableItemData data) {
        // This guard keeps a second coroutine from running for the same item and adding cycles
        // twice.
        if (data.isReplenishing) {
            yield break;
        }

        data.isReplenishing = true;
        while (!IsFullyCharged(item)) {

            // Real time is used, so the check still runs once a second when Time.timeScale is 0 or
            // changed.
            float nextUpdate = Time.realtimeSinceStartup + 1;
            while (Time.realtimeSinceStartup < nextUpdate) {
                yield return null;
            }

            // Clearing isReplenishing from outside stops the loop after the current one-second
            // wait.
            if (!data.isReplenishing) {
                break;
            }

            CheckForRecharging(item, data);
        }

        // The flag is reset when the item is full or the loop is stopped, so a later Consume can
        // start a new loop.
        data.isReplenishing = false;
        yield break;
    }

    public bool IsFullyCharged(I item) {
        // This throws KeyNotFoundException for items not registered as rechargeable.
        return GetItemCount(item) >= _itemToRechargeableItemDataMap[item].maxRechargingValue;
    }

    public void RechargeItem(I item) {
        if (GetItemCount(item) < GetRechargeableItemDataForItem(item).maxRechargingValue) {
            Increment(item);
        } else {
        }
    }

    public class RechargeableItemData {
        public int maxRechargingValue;
        /// <summary>
        /// The replenish time is used as a divisor, so it must be greater than zero.
        /// </summary>
        public int replenishTime; // in seconds
        public bool isReplenishing;
        public SecureLongValue timestamp;

        public RechargeableItemData(I item, int maxRechargingValue, int replenishTime){
            isReplenishing = false;
            this.maxRechargingValue = maxRechargingValue;
            this.replenishTime = replenishTime;
            // The timestamp is persisted per item so that time passed while the game was closed
            // can be credited on the next launch.
            this.timestamp = new SecureLongValue(TIMESTAMP_KEY_PREFIX + item, (int)((IConvertible)item).ToInt32(null)*43, 3, 0L);
        }
    }
    

	/// <summary>
	/// Serialize the inventory to the specified binary stream.
	/// </summary>
	/// <param name="b">The binary stream.</param>
	public void Serialize(BinaryWriter b) {
		// One Int32 is written per enum value, in Enum.GetValues order. Deserialize reads in the
		// same order, so adding, removing or reordering enum values breaks older streams.
		foreach (I item in ItemEnumValues) {
			b.Write(_itemToItemCount[item].Value);
		}
	}

	/// <summary>
	/// Deserialize the specified byte stream.
	/// </summary>
	/// <param name="b">The binary stream.</param>
	public void Deserialize(BinaryReader b)
	{
		foreach (I item in ItemEnumValues) {
			// This reads exactly one Int32 per enum value. A shorter stream throws
			// EndOfStreamException partway, leaving the earlier items already overwritten.
			_itemToItemCount[item].Value = b.ReadInt32();
			NotificationCenter.Post(NotificationType.InventoryUpdated, item);
		}				
	}



    private void Log(string log) {
    }

}
