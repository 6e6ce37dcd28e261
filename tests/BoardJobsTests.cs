using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 3, 4 and 5 of JOBS.md from the start's scene, driven by the player's commands, and the rules
// they rest on. The levels are seeded, so each board is known (cells as `show Board` names them).
public class BoardJobsTests : GameTest
{
	static GenericInventoryManager<TypocalyptoInventoryItem> Stock => GenericInventoryManager<TypocalyptoInventoryItem>.Instance;
	static Tile TileAt(string cell) => GameObject.Find(cell).GetComponent<TilePlaceHolder>().tile;
	static Tile[] Tiles => TilePuzzleController.Instance.puzzleGrid.tilePlaceHolders.Where(h => h != null && h.tile != null && !h.isBuffer).Select(h => h.tile).ToArray();

	// The map with the levels before this one won, the level's info, and Play up to a settled board.
	static string[] ToLevel(int level, params string[] onLevelInfo)
	{
		AVPrefs.SetString("CachedMapState", "{\"myScores\":[" + string.Join(",", Enumerable.Repeat("100000", level - 1)) + "],\"friends\":[]}");
		return new[] { "wait 6", "MenuManager OnMainMenuPlayButtonClickedMsg", "wait 2", "Node" + level + " OnClick", "wait 1" }
			.Concat(onLevelInfo).Concat(new[] { "LevelInfo OnPlayClickedMsg", "wait 2", "StoryBoard(Clone) OnClick", "wait 8" }).ToArray();
	}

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
		Play(ToLevel(3, "LevelInfo/Gem OnClick", "LevelInfo/Bomb OnClick", "LevelInfo/MovesOrBlockers OnClick"));

		Assert.Single(Tiles, t => t.tileMode == TileMode.SuperBomb);
		Assert.Single(Tiles, t => t.tileMode == TileMode.Bomb);
		Assert.Equal(LevelLauncher.Instance.CurrentLevel.numOfMoves + GameplaySettings.Instance.continueGameExtraMoves, MovesConstraint.Instance.MovesLeft);
		Assert.All(new[] { TypocalyptoInventoryItem.beginWithGem, TypocalyptoInventoryItem.beginWithBomb, TypocalyptoInventoryItem.beginWithAdditionalMoves },
			i => Assert.Equal(0, Stock.GetItemCount(i)));
	}
}
