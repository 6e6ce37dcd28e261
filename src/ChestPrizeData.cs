using System;

/// <summary>
/// A prize a chest can give: count of one inventory item.
/// </summary>
[Serializable]
public class ChestPrizeData
{
	public TypocalyptoInventoryItem item;
	public int count;
}
