/*
 * Extension methods on TypocalyptoInventoryItem: a sprite-name lookup through a lazily built
 * static table, the power-up test, and a localized display name.
 */
using System.Collections.Generic;

public static class TypocalyptoInventoryItemExtensions
{
	static Dictionary<TypocalyptoInventoryItem, string> _itemToSpriteNamesDictionary;

	public static string GetSpriteName(this TypocalyptoInventoryItem item)
	{
		// The table is filled on the first call only; an item missing from it makes the indexer
		// below throw KeyNotFoundException.
		if (_itemToSpriteNamesDictionary == null) {
			_itemToSpriteNamesDictionary = new Dictionary<TypocalyptoInventoryItem, string>();
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.coins] = "coins";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.beginWithAdditionalTime] = "powerUpIcon_extraTime";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.beginWithAdditionalMoves] = "powerUpIcon_extraMoves";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.beginWithGem] = "powerUpIcon_gem";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.beginWithStriped] = "powerUpIcon_stripe";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.beginWithBomb] = "powerUpIcon_bomb";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.beginWithIncreasedMultiplierOccurrence] = "powerUpIcon_increaseMultiplierProbability";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.beginWithLetterBuff] = "powerUpIcon_increaseLetterProbability";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.removeSingleTilePowerUp] = "powerUpIcon_removeSingleTile";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.letterSlotPowerUp] = "powerUpIcon_letterSlot";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.shuffleTilesPowerUp] = "powerUpIcon_shuffle";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.removeAllBlockersPowerUp] = "powerUpIcon_removeAllBlockers";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.freezeTimedLettersPowerUp] = "powerUpIcon_freezeLetterTime";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.joker] = "powerUpIcon_joker";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.increaseMultipliersPowerUp] = "powerUpIcon_increaseMultipliers";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.remove3RowsOrColumnsPowerUp] = "powerUpIcon_3rowsOrColumns";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.placeStripedTilePowerUp] = "powerUpIcon_placeStripedTilePowerUp";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.placeBombTilePowerUp] = "powerUpIcon_placeBombTilePowerUp";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.placeGemPowerUp] = "powerUpIcon_placeGemPowerUp";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.switchTilesPowerUp] = "powerUpIcon_swap";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.findLongestWord] = "powerUpIcon_findBestWord";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.lives] = "powerUpIcon_lives";
			// unlockAnagram reuses the shuffle icon, and beginWithRemoveAllBlockers reuses the
			// icon of removeAllBlockersPowerUp.
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.unlockAnagram] = "powerUpIcon_shuffle";
			_itemToSpriteNamesDictionary[TypocalyptoInventoryItem.beginWithRemoveAllBlockers] = "powerUpIcon_removeAllBlockers";
			
		}
		return _itemToSpriteNamesDictionary[item];
	}

	public static bool IsPowerUp(this TypocalyptoInventoryItem item)
	{
		// Every value other than coins and lives counts as a power-up, so any enum value added
		// later is treated as one unless it is listed here.
		return item != TypocalyptoInventoryItem.coins && item != TypocalyptoInventoryItem.lives;
	}

	public static string GetLocalizedName(this TypocalyptoInventoryItem item)
	{
		// The key is the prefix joined with the enum name, e.g. joker gives
		// "needsToBuyPowerUpPack.title.joker".
		return Localization.Get("needsToBuyPowerUpPack.title." + item);
	}

}
