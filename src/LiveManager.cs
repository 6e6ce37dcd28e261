using UnityEngine;

/// <summary>
/// The player's lives, kept as the rechargeable lives item of the inventory. Posts BoughtLives
/// when lives rise other than by recharging (bought with coins, won from a video).
/// </summary>
public class LiveManager : MonoBehaviour
{
	private static LiveManager _instance;

	private int _lastLives;
	private long _lastRechargeTimestamp;
	private bool _isRecharging;

	public static LiveManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(LiveManager)) as LiveManager;
			}
			return _instance;
		}
	}

	private static GenericInventoryManager<TypocalyptoInventoryItem> Inventory
	{
		get
		{
			return GenericInventoryManager<TypocalyptoInventoryItem>.Instance;
		}
	}

	public int Lives
	{
		get
		{
			return Inventory.GetItemCount(TypocalyptoInventoryItem.lives);
		}
	}

	public int MaxRechargeableLives
	{
		get
		{
			return Inventory.GetRechargeableItemDataForItem(TypocalyptoInventoryItem.lives).maxRechargingValue;
		}
	}

	public bool IsFull
	{
		get
		{
			return Inventory.IsFullyCharged(TypocalyptoInventoryItem.lives);
		}
	}

	public int SecondsLeftToReplenishALife
	{
		get
		{
			return Inventory.GetSecondsToReplenish(TypocalyptoInventoryItem.lives);
		}
	}

	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		RememberLives();
	}

	void OnEnable()
	{
		NotificationCenter.AddListener(OnInventoryUpdated, NotificationType.InventoryUpdated);
	}

	void OnDisable()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnInventoryUpdated, NotificationType.InventoryUpdated);
	}

	public void ConsumeLife()
	{
		Inventory.Consume(TypocalyptoInventoryItem.lives);
		// Consuming starts the recharge clock after its update is posted.
		RememberLives();
	}

	public void RechargeLife()
	{
		_isRecharging = true;
		Inventory.RechargeItem(TypocalyptoInventoryItem.lives);
		_isRecharging = false;
	}

	/// <summary>
	/// A recharge over time moves the recharge timestamp as it adds lives; any other rise is a
	/// purchase or a reward.
	/// </summary>
	private void OnInventoryUpdated(Notification note)
	{
		if ((TypocalyptoInventoryItem)note.data != TypocalyptoInventoryItem.lives)
		{
			return;
		}
		int previousLives = _lastLives;
		long previousTimestamp = _lastRechargeTimestamp;
		RememberLives();
		if (_lastLives > previousLives && _lastRechargeTimestamp == previousTimestamp && !_isRecharging)
		{
			NotificationCenter.Post(NotificationType.BoughtLives);
		}
	}

	private void RememberLives()
	{
		_lastLives = Lives;
		_lastRechargeTimestamp = Inventory.IsItemRechargeable(TypocalyptoInventoryItem.lives) ? Inventory.GetRechargeableItemDataForItem(TypocalyptoInventoryItem.lives).timestamp.Value : 0;
	}
}
