using UnityEngine;

/// <summary>
/// A power-up button on the level info screen, picked before the level starts. A pick equips the
/// item, which the board consumes when play starts; with none in stock the buy dialog opens
/// instead. Below its unlock level the button is locked.
/// </summary>
public class GameStartPowerUp : MonoBehaviour
{
	public int unlockAtLevelNumber;
	public TypocalyptoInventoryItem inventoryItem;
	public UISprite icon;
	public UILabel countLabel;
	public GameObject selected;
	public GameObject locked;

	protected LevelInfo levelInfo;

	private bool _isLocked;

	public virtual TypocalyptoInventoryItem InventoryItem
	{
		get { return inventoryItem; }
	}

	/// <summary>
	/// A locked button shows its lock and takes no clicks.
	/// </summary>
	public bool IsLocked
	{
		get { return _isLocked; }
		set
		{
			_isLocked = value;
			locked.SetActive(value);
			GetComponent<Collider>().enabled = !value;
		}
	}

	protected virtual void OnEnable()
	{
		levelInfo = LevelInfo.Instance;
		IsLocked = LevelLauncher.Instance.CurrentLevelIndex + 1 < unlockAtLevelNumber;
		NotificationCenter.AddListener(OnInventoryUpdated, NotificationType.InventoryUpdated);
		Refresh();
	}

	void OnDisable()
	{
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnInventoryUpdated, NotificationType.InventoryUpdated);
	}

	void OnClick()
	{
		var inventory = GenericInventoryManager<TypocalyptoInventoryItem>.Instance;
		if (inventory.GetItemCount(InventoryItem) <= 0)
		{
			NotificationCenter.Post(NotificationType.NeedsToBuyPowerUpPack, InventoryItem);
			return;
		}

		inventory.ToggleEquip(InventoryItem);
		Refresh();
		NotificationCenter.Post(NotificationType.ToggledGameStartPowerup, InventoryItem);
	}

	private void OnInventoryUpdated(Notification note)
	{
		Refresh();
	}

	private void Refresh()
	{
		var inventory = GenericInventoryManager<TypocalyptoInventoryItem>.Instance;
		icon.spriteName = InventoryItem.GetSpriteName();
		countLabel.text = inventory.GetItemCount(InventoryItem).ToString();
		selected.SetActive(inventory.HasEquipped(InventoryItem));
	}
}
