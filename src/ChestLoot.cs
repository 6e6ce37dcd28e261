using System;

/// <summary>
/// One entry of a chest's loot table: a prize and its weight in the weighted pick.
/// </summary>
[Serializable]
public class ChestLoot
{
	public ChestPrizeData prize;
	public int weight;
}
