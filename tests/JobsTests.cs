/*
 * Each test boots a fresh game through GameTest, plays a list of commands through the player loop,
 * then checks the menu state, what the scene shows and what StatsManager and the other singletons
 * hold. The commands are built from the shared ToMap, ToLevel1 and Word sequences plus this
 * class's Swap, so a test's steps follow a player's taps, drags and waits in order. Saved progress
 * is planted with AVPrefs right after Boot and before the commands that open the map. The restart
 * test instead runs the game in two processes on one data folder and reads their printed output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// Jobs 1 and 2 of JOBS.md from the start's scene, driven by the player's commands, and the rules
// they rest on. Level 1 (src/Resources/level_1.bytes) is seeded, so its board is known: the swap
// f7 down makes three greens at d6-f6 into letters, and letters L, I, E stand at a3, a2, c1.
public class JobsTests : GameTest
{
	/// <summary>
	/// Drags f7 by (0, -40), the swap down that makes the three letters, then waits for the board
	/// to settle.
	/// </summary>
	static readonly string[] Swap = { "drag f7 0 -40", "wait 3" };

	/// <summary>
	/// Read anew on each use, so it follows the controller of the level now being played.
	/// </summary>
	static LevelObjective Objective => TilePuzzleController.Instance.Objectives[0];

	// The texts shown over the board.
	static UILabel[] Texts => GameObject.Find("GameTexts").GetComponentsInChildren<UILabel>();

	[Fact]
	public void BootGoesToTheMainMenuAndPlayOpensTheMapFromTheSavedProgress()
	{
		Boot();
		// One saved score for level 1 marks it won with stars, which unlocks Node2 while Node3
		// stays locked.
		AVPrefs.SetString("CachedMapState", "{\"myScores\":[100000],\"friends\":[]}");
		Play(new[] { "wait 6" });
		Assert.Equal(MenuManager.MenuState.MainMenu, MenuManager.Instance.CurrentState);

		Play(new[] { "MenuManager OnMainMenuPlayButtonClickedMsg", "wait 2" });

		Assert.Equal(MenuManager.MenuState.ViewingMap, MenuManager.Instance.CurrentState);
		Assert.True(Shown("Node1/stars2"));
		Assert.False(Shown("Node2/lockedIcon"));
		Assert.True(Shown("Node3/lockedIcon"));
		// A fresh save shows five lives, because only a level's Play takes one.
		Assert.Equal("5", Text("InfoBar/livesLabel"));
		Assert.Equal(VirtualCurrency.Amount.ToString(), Text("InfoBar/coinsLabel"));
	}

	[Fact]
	public void ALevelPlaysFromItsNodeToTheSummaryAndUnlocksTheNext()
	{
		Boot();
		Play(ToLevel1);
		// Play in the level info took one of the five lives.
		Assert.Equal(4, LiveManager.Instance.Lives);
		// The objective counts words, and the two Word calls below make two.
		Assert.Equal(2, Objective.targetValue);

		// Two accepted words meet the target of 2, and the long wait lets the level end and reach
		// the summary.
		Play(Swap, Word("a3", "a2", "c1"), Word("e6", "d6", "h5"), new[] { "wait 30" });

		Assert.Equal(MenuManager.MenuState.GameOver, MenuManager.Instance.CurrentState);
		Assert.True(Shown("GameOver/Objective0/passed"));
		// The star count is worked out from the final score with the level's own thresholds, and
		// the stars shown and the won event's value must both match it.
		int stars = (int)LevelLauncher.Instance.CurrentLevel.GetStarTypeFromScore(StatsManager.GetScore());
		Assert.Equal(stars, Enumerable.Range(0, 3).Count(i => Shown("GameOver/stars" + i)));
		Assert.True(stars > 0);
		// The game_won analytics post is found among the recorded requests by the end of its UTF-8
		// form body.
		Assert.Contains(WWW.Requests, r => r.form != null && System.Text.Encoding.UTF8.GetString(r.form.data).EndsWith("type=game_won&value=" + stars));
		Assert.Equal("Score: " + StatsManager.GetScore(), Text("GameOver/scoreLabel"));

		Play(new[] { "GameOver OnNextClickedMsg", "wait 5" });

		Assert.Equal(MenuManager.MenuState.ViewingMap, MenuManager.Instance.CurrentState);
		// Winning level 1 unlocks Node2, and the map's stars and the stored best score repeat the
		// summary's.
		Assert.False(Shown("Node2/lockedIcon"));
		Assert.Equal(stars, Enumerable.Range(0, 3).Count(i => Shown("Node1/stars" + i)));
		Assert.Equal(StatsManager.GetScore(), StatsManager.GetBestScoreForLevel(0));
		Assert.Equal(1, StatsManager.GetNumWonForLevel(0));
	}

	// Level 5 ends island 1: its first win shows the character it unlocks in place of the summary,
	// and closing that goes on to the map with level 6 open.
	[Fact]
	public void TheFirstWinOfAnIslandsLastLevelShowsItsNewCharacterThenTheMap()
	{
		Boot();
		// Four levels completed, level index 3 won and four saved scores make level 5 the next
		// node to play.
		AVPrefs.SetInt("numOfLevelsCompleted", 4);
		AVPrefs.SetInt("WonLevel", 3);
		AVPrefs.SetString("CachedMapState", "{\"myScores\":[9000,9000,9000,9000],\"friends\":[]}");
		Play(ToMap, new[] { "Node5 OnClick", "wait 1", "LevelInfo OnPlayClickedMsg", "wait 10" });

		// Three words for the words objective; two swaps and three more words clear the blues.
		Play(Word("a2", "a3", "a1"), Word("h2", "h1", "f1"), Word("e7", "e1", "d7"), new[] { "drag h7 0 -40", "wait 4", "drag b5 40 0", "wait 4" },
			Word("d8", "c7", "f6", "g7"), Word("g6", "h6", "e7", "h7"), Word("e3", "c5", "c6", "c4"), new[] { "wait 40" });

		Assert.Equal(MenuManager.MenuState.GameOver, MenuManager.Instance.CurrentState);
		// The state is already GameOver, but the summary stays hidden while the character screen
		// is up.
		Assert.False(Shown("GameOver"));
		Assert.Equal(1, StatsManager.NumOfUnlockedCharacters);
		Assert.Equal("mask 0 eyes 1", GameObject.Find("Characters/character").GetComponent<CharacterMaskSetter>().Describe());

		Play("Characters/Close OnClick", "wait 5");

		Assert.Equal(MenuManager.MenuState.ViewingMap, MenuManager.Instance.CurrentState);
		Assert.False(Shown("Characters"));
		// Level index 4 is level 5, and its win is stored by the time the map opens.
		Assert.True(StatsManager.HasAlreadyWonLevel(4));
		Assert.False(Shown("Node6/lockedIcon"));
	}

	[Fact]
	public void AMatchOfThreeTurnsItsTilesIntoLettersShowingTheirPoints()
	{
		Boot();
		Play(ToLevel1);
		// Before the swap, e6 is still a plain tile.
		Assert.False(TileAt("e6").IsLetter);

		Play(Swap);

		foreach (Tile tile in new[] { "d6", "e6", "f6" }.Select(TileAt))
		{
			Assert.True(tile.IsLetter);
			// Each new letter's points label must read the distributor's points for that letter.
			Assert.Equal(LanguinisLetterDistributor.Instance.GetPointsForLetter(tile.Letter).ToString(), tile.txtLetterPoints.text);
		}
	}

	[Fact]
	public void AWordTheDictionaryHoldsScoresItsLettersAndCountsOneTheOtherIsRejected()
	{
		Boot();
		Play(ToLevel1, Swap);
		Tile[] lie = new[] { "a3", "a2", "c1" }.Select(TileAt).ToArray();
		// The expected gain adds, for each of the three letters, its points times
		// LETTER_SCORE_MULTIPLIER times that tile's own multiplier.
		int points = lie.Sum(t => StatsManager.LETTER_SCORE_MULTIPLIER * LanguinisLetterDistributor.Instance.GetPointsForLetter(t.Letter) * t.Multiplier);
		int score = StatsManager.GetScore();

		// The positions are read before the word clears the letters, because the popups are
		// compared with where the letters stood.
		Vector3[] cells = new[] { "a3", "a2", "c1" }.Select(c => GameObject.Find(c).transform.position).ToArray();

		// Each letter's points pop up where it stood, until their animations end.
		Play(Word("a3", "a2", "c1").SkipLast(1).Append("wait 1").ToArray());
		// The popups show each letter's scored points in pressed order, before the rest of the
		// word's wait.
		Assert.Equal(lie.Select(t => (StatsManager.LETTER_SCORE_MULTIPLIER * LanguinisLetterDistributor.Instance.GetPointsForLetter(t.Letter) * t.Multiplier).ToString()),
			Texts.Select(l => l.text));
		Assert.Equal(cells, Texts.Select(l => l.transform.position));
		Play("wait 3");
		Assert.Empty(Texts);

		Assert.Equal(score + points, StatsManager.GetScore());
		// One of the objective's two words is counted.
		Assert.Equal(1, Objective.Actual);
		// Once scored, the letters turn back into plain tiles.
		Assert.All(new[] { "a3", "a2", "c1" }, cell => Assert.False(TileAt(cell).IsLetter));

		// The rejected word is spelled from the cells in pressed order, because the feedback
		// quotes it.
		string rejected = new string(new[] { "d6", "f6", "e6" }.Select(c => TileAt(c).Letter).ToArray());
		Play(Word("d6", "f6", "e6"));

		Assert.Equal(score + points, StatsManager.GetScore());
		Assert.Equal(1, Objective.Actual);
		// A rejected word leaves its letters on the board, deselected.
		Assert.True(new[] { "d6", "f6", "e6" }.Select(TileAt).All(t => t.IsLetter && !t.IsLetterSelected));
		Assert.Equal(string.Format(Localization.Get("feedback.wrongWord"), rejected), Texts.Single().text);
		Play("wait 2");
		Assert.Empty(Texts);
	}

	[Fact]
	public void OutOfMovesWithTheOfferDeclinedTheLevelIsLostAndTheNextStaysLocked()
	{
		Boot();
		Play(ToLevel1);
		// With one move left, the swap below is the last one and the level ends short of its
		// objective.
		MovesConstraint.Instance.SetMovesLeftForRestoringLevel(1);

		// The out-of-moves offer gets no answer, and the wait lets the level end as lost.
		Play(Swap, new[] { "wait 15" });

		Assert.Equal(MenuManager.MenuState.GameOver, MenuManager.Instance.CurrentState);
		Assert.True(Shown("GameOver/Objective0/failed"));
		Assert.False(Shown("GameOver/stars0"));
		// The loss is counted for level index 0.
		Assert.Equal(1, StatsManager.GetNumLostForLevel(0));

		Play(new[] { "GameOver OnCloseClickedMsg", "wait 5" });

		Assert.Equal(MenuManager.MenuState.ViewingMap, MenuManager.Instance.CurrentState);
		// Closing the summary after a loss leaves Node2 locked.
		Assert.True(Shown("Node2/lockedIcon"));
	}

	// Two runs of the start on one data folder: the level won in the first is unlocked past in
	// the second.
	[Fact]
	public void ProgressIsKeptAfterARestart()
	{
		// Both runs share one data folder, unlike Boot, which makes a new folder for each test.
		string data = Directory.CreateTempSubdirectory("prefs").FullName;
		// The first run wins level 1 and presses Next, so the win is saved before its process
		// ends.
		string[] level1 = ToLevel1.Concat(Swap).Concat(Word("a3", "a2", "c1")).Concat(Word("e6", "d6", "h5"))
			.Concat(new[] { "wait 30", "GameOver OnNextClickedMsg", "wait 5" }).ToArray();

		Run(data, level1);
		// The second run prints the two nodes with the show command, and Run fails the test if
		// either output holds an exception.
		string map = Run(data, "wait 6", "MenuManager OnMainMenuPlayButtonClickedMsg", "wait 2", "show Node2", "show Node3");

		// A locked node lists lockedIcon right after its numberLabel in the printed tree, so Node3
		// must show one and Node2 must not.
		Assert.Contains("Node3\n  numberLabel: \"3\"\n  lockedIcon", map);
		Assert.DoesNotContain("Node2\n  numberLabel: \"2\"\n  lockedIcon", map);
	}
}
