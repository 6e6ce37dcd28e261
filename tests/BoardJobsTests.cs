using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 3, 4 and 5 of JOBS.md from the start's scene, driven by the player's commands, and the rules
// they rest on. The levels are seeded, so each board is known (cells as `show Board` names them).
public class BoardJobsTests : GameTest
{
	static GenericInventoryManager<TypocalyptoInventoryItem> Stock => GenericInventoryManager<TypocalyptoInventoryItem>.Instance;
	static Tile[] Tiles => TilePuzzleController.Instance.puzzleGrid.tilePlaceHolders.Where(h => h != null && h.tile != null && !h.isBuffer).Select(h => h.tile).ToArray();

	// The map with the levels before this one won, the level's info, and Play up to a settled board.
	static string[] ToLevel(int level, params string[] onLevelInfo)
	{
		AVPrefs.SetString("CachedMapState", "{\"myScores\":[" + string.Join(",", Enumerable.Repeat("100000", level - 1)) + "],\"friends\":[]}");
		return new[] { "wait 6", "MenuManager OnMainMenuPlayButtonClickedMsg", "wait 2", "Node" + level + " OnClick", "wait 1" }
			.Concat(onLevelInfo).Concat(new[] { "LevelInfo OnPlayClickedMsg", "wait 2", "StoryBoard(Clone) OnClick", "wait 8" }).ToArray();
	}

	// The level-info tutorial of the power-up that unlocks at level 2: read on, then pick it, as it
	// alone can be picked until then.
	static readonly string[] LevelInfoTutorial = { "wait 2", "LevelInfoTutorial/SpeechBubble/Continue OnClick", "LevelInfo/MovesOrBlockers OnClick" };

	// Level 3: four reds in column g make a striped tile; matched, it turns its row into letters.
	[Fact]
	public void FourInARowMakesAStripedTileThatClearsItsRowWhenMatched()
	{
		Boot();
		Play(ToLevel(3), new[] { "drag f3 40 0", "wait 4" });
		Assert.Equal(TileMode.Striped, TileAt("g3").tileMode);
		Assert.Equal(TileColor.Red, TileAt("g3").tileColor);

		Play("drag f4 0 -40", "wait 4");

		Assert.All(new[] { "d3", "e3", "f3", "g3", "h3" }, c => Assert.True(TileAt(c).IsLetter, c));
	}

	[Fact]
	public void InGamePowerUpsOfTheLevelRemoveATileAndMakeAWordWithAJokerEachUsingItsStock()
	{
		Boot();
		Play(ToLevel(3));
		Tile above = TileAt("c5");

		Play("PowerUp0 OnClick", "c4 OnPress true", "PowerUpHelp OnConfirmClickedMsg", "wait 3");

		Assert.Same(above, TileAt("c4"));
		Assert.Equal("2", Text("PowerUp0/countLabel"));
		Assert.Equal(2, Stock.GetItemCount(TypocalyptoInventoryItem.removeSingleTilePowerUp));

		// S, a joker's E, T: "set", the first word starting with s.
		Play("b3 OnPress true", "PowerUp1 OnClick", "wait 1", "JokerLetters/LetterForJoker(Clone)_4 OnClick", "PowerUpHelp OnConfirmClickedMsg", "wait 1",
			"c3 OnPress true", "ProcessWord OnProcessWordMsg", "wait 3");

		Assert.Equal(1, TilePuzzleController.Instance.Objectives[0].Actual);
		Assert.Equal(2, Stock.GetItemCount(TypocalyptoInventoryItem.joker));
	}

	[Fact]
	public void GameStartPowerUpsPickedOnLevelInfoAreOnTheBoardWhenPlayStarts()
	{
		Boot();
		Play(ToLevel(3, LevelInfoTutorial.Concat(new[] { "LevelInfo/Gem OnClick", "LevelInfo/Bomb OnClick" }).ToArray()));

		Assert.Single(Tiles, t => t.tileMode == TileMode.SuperBomb);
		Assert.Single(Tiles, t => t.tileMode == TileMode.Bomb);
		Assert.Equal(LevelLauncher.Instance.CurrentLevel.numOfMoves + GameplaySettings.Instance.continueGameExtraMoves, MovesConstraint.Instance.MovesLeft);
		Assert.All(new[] { TypocalyptoInventoryItem.beginWithGem, TypocalyptoInventoryItem.beginWithBomb, TypocalyptoInventoryItem.beginWithAdditionalMoves },
			i => Assert.Equal(0, Stock.GetItemCount(i)));
	}

	// Level 3: a crossing of two threes makes a bomb; five in a row make a gem, and a gem swapped
	// turns every tile of the other's colour into a letter.
	[Fact]
	public void ACrossingMakesABombAndFiveInARowAGemThatTurnsAColourIntoLetters()
	{
		Boot();
		Play(ToLevel(3), new[] { "drag g3 0 40", "wait 4" });
		Assert.Equal(TileMode.Bomb, TileAt("g3").tileMode);

		// b1, c1, e1, f1 and d2 pink: d2 swapped down makes five in row 1.
		foreach (string c in new[] { "b1", "c1", "e1", "f1", "d2" })
			GameObject.Find(c).GetComponent<TilePlaceHolder>().ChangeTileTo(TileColor.Pink, TileMode.Normal);
		Play("drag d2 0 -40", "wait 4");
		Assert.Equal(TileMode.SuperBomb, TileAt("d1").tileMode);
		TileColor color = TileAt("d2").tileColor;
		string[] same = Tiles.Where(t => !t.IsLetter && t.tileColor == color && t.tileMode == TileMode.Normal).Select(t => t.currentHolder.name).ToArray();

		Play("drag d1 0 40", "wait 4");

		// The gem leaves column d, whose tiles fall a cell.
		Assert.All(same.Where(c => c[0] != 'd'), c => Assert.True(TileAt(c).IsLetter, c));
	}

	// Level 9's blockers have two tiers: the remove-blockers start power-up takes one from each, a
	// match beside g1 the other, and the cell is then an open one.
	[Fact]
	public void BlockersLoseATierToTheStartPowerUpAndToAMatchBeside()
	{
		Boot();
		Play(ToLevel(9, LevelInfoTutorial));
		var g1 = (BlockerPlaceHolder)GameObject.Find("g1").GetComponent<TilePlaceHolder>();
		Assert.Equal(1, g1.TiersLeft);
		Assert.Equal(0, Stock.GetItemCount(TypocalyptoInventoryItem.beginWithRemoveAllBlockers));

		Play("drag c1 40 0", "wait 4");

		Assert.Equal(PlaceHolderType.InteractableTile, g1.HolderType);
		Assert.Equal(PlaceHolderType.Blocker, GameObject.Find("a1").GetComponent<PlaceHolder>().HolderType);
	}

	// Level 10's letters are timed: once their time is up, the next move turns them into blockers,
	// unless the freeze power-up stopped their clocks.
	[Fact]
	public void TimedLettersTurnIntoBlockersUnlessFrozen()
	{
		foreach (bool frozen in new[] { false, true })
		{
			Boot();
			Play(ToLevel(10));
			string[] letters = Tiles.Where(t => t.IsLetter).Select(t => t.currentHolder.name).ToArray();
			if (frozen)
				Play("PowerUp0 OnClick", "PowerUpHelp OnConfirmClickedMsg");

			Play("wait 25", "drag b6 40 0", "wait 4");

			Assert.All(letters, c => Assert.Equal(frozen ? PlaceHolderType.InteractableTile : PlaceHolderType.Blocker, GameObject.Find(c).GetComponent<PlaceHolder>().HolderType));
			Dispose();
		}
	}

	// Out of stock, a power-up's tap opens the buy dialog; bought with coins, the tap goes on.
	[Fact]
	public void AnInGamePowerUpOutOfStockIsBoughtWithCoinsAndThenUsed()
	{
		Boot();
		Play(ToLevel(3));
		var item = TypocalyptoInventoryItem.removeSingleTilePowerUp;
		while (Stock.GetItemCount(item) > 0)
			Stock.Consume(item);
		int price = GameplaySettings.Instance.GetPowerUpSetting(item).cost * LeanplumWrapper.Instance.PowerUpStackSize;
		VirtualCurrency.IncrementBy(price);
		int coins = VirtualCurrency.Amount;

		Play("PowerUp0 OnClick", "wait 1", "NeedsToBuyPowerUp OnBuyClickedMsg", "wait 1", "c4 OnPress true", "PowerUpHelp OnConfirmClickedMsg", "wait 3");

		Assert.Equal(coins - price, VirtualCurrency.Amount);
		Assert.Equal(LeanplumWrapper.Instance.PowerUpStackSize - 1, Stock.GetItemCount(item));
	}

	// The other power-ups, in the slots level 5 offers (its board known).
	[Fact]
	public void PowerUpsPlaceSpecialTilesSwitchTwoTilesAndRaiseLetterMultipliers()
	{
		Boot();
		Play(ToLevel(5));
		TileColor a8 = TileAt("a8").tileColor, b8 = TileAt("b8").tileColor;
		Tile letter = Tiles.First(t => t.IsLetter);
		int multiplier = letter.Multiplier;

		Play("PowerUp0 OnClick", "f6 OnPress true", "PowerUpHelp OnConfirmClickedMsg", "wait 2", "PowerUp1 OnClick", "c6 OnPress true", "PowerUpHelp OnConfirmClickedMsg", "wait 2",
			"PowerUp2 OnClick", "a8 OnPress true", "b8 OnPress true", "wait 2", "PowerUp3 OnClick", "PowerUpHelp OnConfirmClickedMsg", "wait 2");

		Assert.Equal(TileMode.Striped, TileAt("f6").tileMode);
		Assert.Equal(TileMode.SuperBomb, TileAt("c6").tileMode);
		Assert.Equal((b8, a8), (TileAt("a8").tileColor, TileAt("b8").tileColor));
		Assert.Equal(multiplier + 1, letter.Multiplier);
	}

	// Level 13 brings a character onto the board with the refill after every third move (here the
	// one the removed h1 leaves); freed at the bottom of its column, it counts toward the objective.
	[Fact]
	public void ACharacterBroughtOnTheBoardEveryThirdMoveCountsOnceDownAtTheBottom()
	{
		Boot();
		Play(ToLevel(13), new[] { "SpeechBubble/Continue OnClick", "wait 1", "drag a2 40 0", "wait 4", "drag a1 0 40", "wait 4", "drag c5 40 0", "wait 4",
			"PowerUp0 OnClick", "h1 OnPress true", "PowerUpHelp OnConfirmClickedMsg", "wait 4" });
		Assert.IsType<BringToBottomTile>(TileAt("h8"));

		// Columns g and h swept twice: their tiles turn into letters, then the letters go.
		Stock.Increment(TypocalyptoInventoryItem.remove3RowsOrColumnsPowerUp);
		Play("PowerUp1 OnClick", "drag h4 0 -40", "wait 4", "PowerUp1 OnClick", "drag h4 0 -40", "wait 6");

		Assert.Equal(1, LevelLauncher.Instance.CurrentLevel.objectives[0].Actual);
		Assert.Equal("01", Text("Hud/Objective0/remainingLabel"));
		Assert.Single(InGameCharacterController.Instance.characters);
	}

	static void Paint(string cell, TileColor color, TileMode mode = TileMode.Normal) => GameObject.Find(cell).GetComponent<TilePlaceHolder>().ChangeTileTo(color, mode);

	// Level 6's middle cells are chained: a chained tile does not swap, and a match through it
	// turns it into a letter and breaks its chain, leaving its neighbour's.
	[Fact]
	public void AChainedTileStaysInPlaceUntilAMatchThroughItBreaksItsChain()
	{
		Boot();
		Play(ToLevel(6));
		Tile chained = TileAt("e5");
		Play("drag e4 0 40", "wait 2");
		Assert.Same(chained, TileAt("e5"));

		// b5 and c4 green: c4 swapped up makes three greens with the chained d5.
		Paint("b5", TileColor.Green);
		Paint("c4", TileColor.Green);
		Play("drag c4 0 40", "wait 4");

		var d5 = GameObject.Find("d5").GetComponent<TilePlaceHolder>();
		Assert.True(d5.tile.IsLetter);
		Assert.False(d5.IsChained);
		Assert.True(GameObject.Find("e5").GetComponent<TilePlaceHolder>().IsChained);
	}

	// A board painted in two-by-two blocks of four colours has no move: after the next drop the
	// tiles are shuffled until one is.
	[Fact]
	public void WithNoMoveLeftTheTilesAreShuffledUntilThereIsOne()
	{
		Boot();
		Play(ToLevel(7));
		for (int y = 0; y < 8; y++)
			for (int x = 0; x < 8; x++)
				Paint((char)('a' + x) + (y + 1).ToString(), (TileColor)(x % 2 + 2 * (y % 2)));
		Assert.False(TilePuzzleController.Instance.tileMatcher.HasHints());

		Play("PowerUp0 OnClick", "h8 OnPress true", "PowerUpHelp OnConfirmClickedMsg", "wait 1");
		Assert.Equal(TilePuzzleStateID.ShuffleTiles, TilePuzzleController.Instance.CurrentStateID);

		Play("wait 4");
		Assert.Equal(TilePuzzleStateID.Idle, TilePuzzleController.Instance.CurrentStateID);
		Assert.True(TilePuzzleController.Instance.tileMatcher.HasHints());
	}

	// Two special tiles swapped fire together: a striped and a bomb clear three rows and three
	// columns (level 5's blockers in row 4 with them), two striped ones a row and a column.
	[Fact]
	public void TwoSpecialTilesSwappedFireTogetherAsACombo()
	{
		Boot();
		Play(ToLevel(5));
		Paint("b6", TileColor.Yellow, TileMode.Striped);
		Paint("b5", TileColor.Blue, TileMode.Bomb);

		Play("drag b6 0 -40", "wait 5");

		Assert.Equal(1, StatsManager.GetStatsFor(StatType.StreamBombCombo));
		Assert.All(new[] { "c4", "d4", "e4" }, c => Assert.Equal(PlaceHolderType.InteractableTile, GameObject.Find(c).GetComponent<PlaceHolder>().HolderType));

		Paint("h8", TileColor.Red, TileMode.Striped);
		Paint("h7", TileColor.Green, TileMode.Striped);
		Play("drag h8 0 -40", "wait 5");

		Assert.Equal(1, StatsManager.GetStatsFor(StatType.DoubleStreamCombo));
	}
}
