using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 12 to 14 of JOBS.md from the start's scene, driven by the player's commands, and the rules
// they rest on. Endless mode opens level 12 (src/Resources/level_12.bytes), seeded: the swap g4
// right makes letters K, Y, A, and "lip" stands at f8, g8, e8.
public class ModesJobsTests : GameTest
{
	static string[] Word(params string[] cells) =>
		cells.Select(c => c + " OnPress true").Append("ProcessWord OnProcessWordMsg").ToArray();

	static EndlessModeManager Endless => EndlessModeManager.Instance;

	// Five levels completed, as the game stores its progress.
	static void FiveLevelsDone()
	{
		AVPrefs.SetInt("numOfLevelsCompleted", 5);
		AVPrefs.SetInt("WonLevel", 4);
	}

	[Fact]
	public void EndlessModeOpensAfterFiveLevelsAndPlaysRoundsAgainstThePhoenixUntilTheBridgeIsGone()
	{
		Boot();
		AVPrefs.SetInt("HasAlreadySeenEndlessModeTutorial", 1);
		Play("wait 6", "MenuManager OnEndlessModeButtonClickedMsg", "wait 1");
		Assert.Equal("playSubMenu.endless", Text("ModalDialog/titleLabel"));
		Assert.False(Endless.IsPlayingEndlessMode);

		FiveLevelsDone();
		Play("ModalDialog OnOkClickedMsg", "MenuManager OnEndlessModeButtonClickedMsg", "wait 2", "LevelInfo OnPlayClickedMsg", "wait 10");
		Assert.True(Endless.IsPlayingEndlessMode);
		Assert.Equal(2, Endless.LivesLeft);

		// "lip" (1000) loses to the Phoenix's "ilk" (1400): the bridge loses a life.
		Play(new[] { "drag g4 40 0", "wait 3" }, Word("f8", "g8", "e8"), new[] { "wait 16" });
		Assert.Equal(1, Endless.LivesLeft);
		Assert.Equal(2, Endless.RoundNumber);

		// "yea" (1200) loses to "fib" (1600): no life left, the continue offer shows and runs out.
		Play(Word("g5", "b7", "g4"), new[] { "wait 15" });
		Assert.Equal(0, Endless.LivesLeft);
		Assert.True(Shown("OfferToContinue"));

		Play("wait 20");
		Assert.Equal(MenuManager.MenuState.GameOver, MenuManager.Instance.CurrentState);
		Assert.Equal("3", Text("GameOver/endlessModeRoundCountLabel"));
		Assert.Equal(3, StatsManager.GetBestScoreForLeaderBoard(EndlessModeManager.ENDLESS_LEADERBOARD_ID));
	}
}
