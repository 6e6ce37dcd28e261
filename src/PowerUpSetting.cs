using System;

/// <summary>
/// Cost and recharge rules of one inventory item, set in GameplaySettings and overwritten by the
/// Leanplum "Items" variable. Fields, because Leanplum parsing writes them through out.
/// </summary>
[Serializable]
public class PowerUpSetting
{
	public TypocalyptoInventoryItem powerUp;
	public int cost;
	public bool isRechargeable;
	public int maxRechargingValue;
	/// <summary>
	/// Seconds per unit recharged.
	/// </summary>
	public int replenishTime;
	public int initialFreeAmountForPlayer;
}
