/*
 * Holds the game's tuning values in one shared instance: tile motion and timing, letter multiplier
 * weights, coin pack sizes, power-up prices and stock, chest loot tables, continue-offer terms and
 * the daily duel prize cap. The static factories Setting and Loot build the table entries so each
 * item fits on one line. The lookup methods read these fields on every call, so a value written
 * into a field changes what later calls return.
 */
using System;

/// <summary>
/// Tuning values of the game. LeanplumWrapper exports them as its variable defaults and writes the
/// server's values back into these fields.
/// </summary>
public class GameplaySettings
{
	private static GameplaySettings _instance;

	/// <summary>
	/// Created on first read; every caller then shares the same object, so a field changed through
	/// it is seen everywhere.
	/// </summary>
	public static GameplaySettings Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameplaySettings();
			}
			return _instance;
		}
	}

	// Falling tiles, in board units per second squared; bounces and the share of speed kept.
	public float TileAcceleration = 4000f;
	public int TileBounces = 1;
	public float TileBounceDecay = 0.25f;
	public float TileSwapTime = 0.2f;
	// Seconds a timed letter lasts.
	public float TileLetterTime = 20f;

	// Weights of letters with multiplier 1 to 4.
	public float multiplier1LetterProbability = 85f;
	/// <summary>
	/// Each set of four weights adds up to 100 (85+10+4+1 and 40+35+17+8), so a weight also reads
	/// as a percentage.
	/// </summary>
	public float multiplier2LetterProbability = 10f;
	public float multiplier3LetterProbability = 4f;
	public float multiplier4LetterProbability = 1f;
	/// <summary>
	/// This second set moves weight from multiplier 1 toward multipliers 2 to 4.
	/// </summary>
	public float multiplier1LetterProbabilityForIncreaseMultiplierPowerUp = 40f;
	public float multiplier2LetterProbabilityForIncreaseMultiplierPowerUp = 35f;
	public float multiplier3LetterProbabilityForIncreaseMultiplierPowerUp = 17f;
	public float multiplier4LetterProbabilityForIncreaseMultiplierPowerUp = 8f;

	// Coins in pack coins_1 to coins_6; a discounted pack holds the coins of its base pack.
	public int[] coinPacks = { 100, 250, 600, 1400, 3200, 8000 };

	/// <summary>
	/// Arguments read item, cost, isRechargeable, maxRechargingValue, replenishTime,
	/// initialFreeAmountForPlayer; lives is the only rechargeable entry, refilling up to 5 with a
	/// replenishTime of 1800.
	/// </summary>
	public PowerUpSetting[] powerUps =
	{
		Setting(TypocalyptoInventoryItem.lives, 90, true, 5, 1800, 0),
		Setting(TypocalyptoInventoryItem.beginWithAdditionalMoves, 90, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.beginWithGem, 120, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.beginWithStriped, 90, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.beginWithBomb, 100, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.beginWithRemoveAllBlockers, 120, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.removeSingleTilePowerUp, 60, false, 0, 0, 3),
		Setting(TypocalyptoInventoryItem.letterSlotPowerUp, 60, false, 0, 0, 3),
		Setting(TypocalyptoInventoryItem.removeAllBlockersPowerUp, 120, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.placeStripedTilePowerUp, 80, false, 0, 0, 2),
		Setting(TypocalyptoInventoryItem.placeBombTilePowerUp, 90, false, 0, 0, 2),
		Setting(TypocalyptoInventoryItem.placeGemPowerUp, 120, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.increaseMultipliersPowerUp, 90, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.freezeTimedLettersPowerUp, 60, false, 0, 0, 2),
		Setting(TypocalyptoInventoryItem.remove3RowsOrColumnsPowerUp, 120, false, 0, 0, 1),
		Setting(TypocalyptoInventoryItem.switchTilesPowerUp, 60, false, 0, 0, 3),
		Setting(TypocalyptoInventoryItem.joker, 60, false, 0, 0, 3),
		Setting(TypocalyptoInventoryItem.findLongestWord, 90, false, 0, 0, 2)
	};

	/// <summary>
	/// Arguments read item, count, weight; in every table here the weights add up to 100.
	/// </summary>
	public ChestLoot[] bronzeChest =
	{
		Loot(TypocalyptoInventoryItem.coins, 20, 50),
		Loot(TypocalyptoInventoryItem.joker, 1, 25),
		Loot(TypocalyptoInventoryItem.removeSingleTilePowerUp, 1, 25)
	};
	public ChestLoot[] silverChest =
	{
		Loot(TypocalyptoInventoryItem.coins, 50, 50),
		Loot(TypocalyptoInventoryItem.letterSlotPowerUp, 1, 25),
		Loot(TypocalyptoInventoryItem.switchTilesPowerUp, 1, 25)
	};
	public ChestLoot[] goldChest =
	{
		Loot(TypocalyptoInventoryItem.coins, 100, 40),
		Loot(TypocalyptoInventoryItem.placeBombTilePowerUp, 1, 30),
		Loot(TypocalyptoInventoryItem.findLongestWord, 1, 30)
	};
	public ChestLoot[] chestForGettingAllIslandStars =
	{
		Loot(TypocalyptoInventoryItem.coins, 200, 50),
		Loot(TypocalyptoInventoryItem.placeGemPowerUp, 2, 50)
	};
	public ChestLoot[] chestForWinningMultiplayerLevel =
	{
		Loot(TypocalyptoInventoryItem.coins, 30, 60),
		Loot(TypocalyptoInventoryItem.joker, 1, 40)
	};

	// Continue offer: coins asked, seconds it stays open, what it adds.
	public int continueGameOfferPrice = 90;
	public int timeToExpireContinueOffer = 10;
	public int continueGameExtraMoves = 5;
	public int continueGameExtraTime = 15;

	// Duel prize chests a player can win per day.
	public int MaxMultiplayerWinPrize = 3;

	public static bool HasReachedTodaysLimitForMultiplayerPrizes()
	{
		// With MaxMultiplayerWinPrize at 3, a count of 3 for today already returns true.
		return PlayerPrefsUtils.GetTimesDoneTodayForItem("chestsForMultiplayerWonToday") >= Instance.MaxMultiplayerWinPrize;
	}

	/// <summary>
	/// coins_N and its discounted forms coins_N_discountXX give coinPacks[N - 1]; other products
	/// give none.
	/// </summary>
	public int GetCoinsForCoinPack(TypocalyptoProduct product)
	{
		// For example, coins_2_discount50 splits into coins, 2 and discount50, giving pack 2 and
		// coinPacks[1] = 250; coins_0, coins_7 or a first part other than coins give 0.
		string[] parts = product.ToString().Split('_');
		int pack;
		if (parts.Length >= 2 && parts[0] == "coins" && int.TryParse(parts[1], out pack) && pack >= 1 && pack <= coinPacks.Length)
		{
			return coinPacks[pack - 1];
		}
		return 0;
	}

	public PowerUpSetting GetPowerUpSetting(TypocalyptoInventoryItem item)
	{
		// Returns the first entry for the item; when none matches, Array.Find gives the default
		// value of PowerUpSetting.
		return Array.Find(powerUps, s => s.powerUp == item);
	}

	public ChestLoot[] GetChestLoot(ChestType chestType)
	{
		switch (chestType)
		{
		// Any type not listed, bronze included, falls through to bronzeChest.
		case ChestType.silver: return silverChest;
		case ChestType.gold: return goldChest;
		case ChestType.forCollectingAllStars: return chestForGettingAllIslandStars;
		case ChestType.forWinningMultiplayerLevel: return chestForWinningMultiplayerLevel;
		// Read from LeanplumWrapper on each call rather than kept in a field here.
		case ChestType.weeklyChallenge: return LeanplumWrapper.Instance.WeeklyChallenge.ChestLoot;
		default: return bronzeChest;
		}
	}

	private static PowerUpSetting Setting(TypocalyptoInventoryItem item, int cost, bool isRechargeable, int maxRechargingValue, int replenishTime, int initialFreeAmountForPlayer)
	{
		return new PowerUpSetting { powerUp = item, cost = cost, isRechargeable = isRechargeable, maxRechargingValue = maxRechargingValue, replenishTime = replenishTime, initialFreeAmountForPlayer = initialFreeAmountForPlayer };
	}

	private static ChestLoot Loot(TypocalyptoInventoryItem item, int count, int weight)
	{
		return new ChestLoot { prize = new ChestPrizeData { item = item, count = count }, weight = weight };
	}
}
