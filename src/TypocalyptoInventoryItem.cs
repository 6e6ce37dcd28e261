/// <summary>
/// Every item the inventory counts. The numeric order matters: level files store items as bytes,
/// the inventory serializes counts in this order and prefs secrets are derived from the value, so
/// new items go at the end.
/// </summary>
public enum TypocalyptoInventoryItem
{
	coins,
	beginWithAdditionalTime,
	beginWithAdditionalMoves,
	beginWithGem,
	beginWithStriped,
	beginWithBomb,
	beginWithIncreasedMultiplierOccurrence,
	beginWithLetterBuff,
	removeSingleTilePowerUp,
	letterSlotPowerUp,
	shuffleTilesPowerUp,
	removeAllBlockersPowerUp,
	freezeTimedLettersPowerUp,
	joker,
	increaseMultipliersPowerUp,
	remove3RowsOrColumnsPowerUp,
	placeStripedTilePowerUp,
	placeBombTilePowerUp,
	placeGemPowerUp,
	switchTilesPowerUp,
	findLongestWord,
	lives,
	unlockAnagram,
	beginWithRemoveAllBlockers
}
