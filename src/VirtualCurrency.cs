/// <summary>
/// The player's coins, kept as the coins item of the inventory.
/// </summary>
public static class VirtualCurrency
{
	/// <summary>
	/// Coins gained since a caller last announced them and set this back to 0.
	/// </summary>
	public static int lastIncrement { get; set; }

	public static int Amount
	{
		get
		{
			return GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetItemCount(TypocalyptoInventoryItem.coins);
		}
	}

	/// <summary>
	/// Adds coins, or spends them for a negative amount, posting VirtualCurrencySpend with the
	/// coins spent.
	/// </summary>
	public static void IncrementBy(int amount)
	{
		GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(TypocalyptoInventoryItem.coins, amount);
		if (amount > 0)
		{
			lastIncrement += amount;
		}
		else if (amount < 0)
		{
			NotificationCenter.Post(NotificationType.VirtualCurrencySpend, -amount);
		}
	}
}
