/*
 * Pairs an inventory item with a quantity that defaults to one.
 */
using UnityEngine;
using System;

[Serializable]
public class PowerUpBundleItem
{
	public TypocalyptoInventoryItem item;
	public int quantity = 1;
}
