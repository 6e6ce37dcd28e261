/*
 * Each test boots the game and drives menus, dialogs, tutorials and the back key with player
 * commands. It then checks MenuManager's state, what the scene shows, and what the singletons and
 * saved prefs hold. Level 2 is reached through BootWithLevel2, which opens its level info and
 * leaves PlayLevel2 to start it. The language test reads private fields by reflection and listens
 * for DownloadLanguagePack notes to see which packs were asked for. The debug test sends gui
 * commands, which act only when the panel they name is shown.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs 6, 7, 24 and 25 of JOBS.md from the start's scene, and the rules they rest on. Level 2
// (unlocked by a saved score for level 1) carries the scene's level tutorial: swap g2 left for three
// blues in row 2, which turn into C, A, T.
public class MenuJobsTests : GameTest
{
	/// <summary>
	/// Starts the level from its open level info and waits for the board and the tutorial's first
	/// bubble.
	/// </summary>
	static readonly string[] PlayLevel2 = { "LevelInfo OnPlayClickedMsg", "wait 8" };

	static MenuManager.MenuState State => MenuManager.Instance.CurrentState;

	/// <summary>
	/// Saves one score for level 1 so Node2 is unlocked, then opens Node2's level info without
	/// playing it.
	/// </summary>
	void BootWithLevel2()
	{
		Boot();
		AVPrefs.SetString("CachedMapState", "{\"myScores\":[100000],\"friends\":[]}");
		Play(ToMap, new[] { "Node2 OnClick", "wait 2" });
	}

	[Fact]
	public void PauseShowsObjectivesAndStarsTogglesSoundAndQuitsBehindAConfirmation()
	{
		Boot();
		Play(ToLevel1, new[] { "pause", "wait 1" });

		Assert.Equal(MenuManager.MenuState.Paused, State);
		// The remaining count is shown with two digits: 02 for level 1's two words when no word
		// has been made yet.
		Assert.Equal("02", Text("Paused/Objective0/remainingLabel"));
		// star1On must be shown exactly when the score so far reaches the bronze threshold.
		Assert.Equal(StatsManager.GetScore() >= TilePuzzleController.Instance.CurrentLevel.bronzeThreshold, Shown("Paused/star1On"));
		// The settings panel switches to its paused variant while the game is paused.
		Assert.True(Shown("Settings/paused0"));
		Assert.False(Shown("Settings/notPaused0"));

		// Sound is toggled off, then Go to map asks for a confirmation instead of leaving.
		Play("Settings/Sound OnClick", "Paused OnGoToMapButtonMsg", "wait 1");

		Assert.Equal(0f, SoundManager.Instance.SfxVolume);
		Assert.True(Shown("Settings/Sound/disabledSprite"));
		Assert.Equal("quitLevelDialog.title", Text("ModalDialog/titleLabel"));
		Assert.Equal(MenuManager.MenuState.Paused, State);

		Play("ModalDialog OnOkClickedMsg", "wait 5");

		Assert.Equal(MenuManager.MenuState.ViewingMap, State);
		Assert.False(GameInput.IsGamePaused);
		Assert.Null(TilePuzzleController.Instance);
		// Quitting in the middle of a level gives back none of the life its Play took.
		Assert.Equal(4, LiveManager.Instance.Lives);
	}

	[Fact]
	public void RestartCancelledPlaysOnConfirmedReopensLevelInfoAndTheNextPlayTakesAnotherLife()
	{
		Boot();
		// Cancelling the restart confirmation leaves the level paused, ready to play on.
		Play(ToLevel1, new[] { "pause", "wait 1", "Paused OnRestartButtonMsg", "wait 1", "ModalDialog OnCancelClickedMsg", "wait 1" });
		Assert.Equal(MenuManager.MenuState.Paused, State);

		// Confirming ends the level and reopens level 1's info on the map rather than the board.
		Play("Paused OnRestartButtonMsg", "wait 1", "ModalDialog OnOkClickedMsg", "wait 5");

		Assert.Equal(MenuManager.MenuState.ViewingMap, State);
		Assert.True(Shown("LevelInfo"));
		Play("LevelInfo OnPlayClickedMsg", "wait 2");
		// Each Play takes a life: five, minus one for the first play and one for the replay,
		// leaves three.
		Assert.Equal(3, LiveManager.Instance.Lives);
	}

	// German is the chosen language (the settings show it back on the main menu); English ships, so
	// picking it changes the language at once and every listener follows. French does not ship: its
	// pack is asked of the content server, which answers as offline, and the language stays.
	[Fact]
	public void APickedLanguageThatShipsReachesTheListenersAndOneThatDoesNotEndsOffline()
	{
		Boot();
		// German is saved as the language before the main menu's settings are reached.
		PlayerPrefs.SetString("Language", "German");
		// Escape on the map goes back to the main menu, where the settings panel is used.
		Play(ToMap, new[] { "key Escape", "wait 2" });
		Assert.Equal(MenuManager.MenuState.MainMenu, State);
		// The dictionary is read by reflection so that a reload can be told apart by reference.
		var dictionary = typeof(WordMatcher).GetField("_dictionary", BindingFlags.NonPublic | BindingFlags.Instance);
		object before = dictionary.GetValue(WordMatcher.Instance);
		var asked = new System.Collections.Generic.List<object>();
		// Records, for each pack the game asks to download, the language carried in the note's
		// data.
		NotificationCenter.AddListener(note => asked.Add(note.data), NotificationType.DownloadLanguagePack);

		Play("Settings/Language OnClick", "Settings/Language/Choices/English OnClick", "wait 1");

		Assert.Equal("English", Localization.language);
		// Switching to English reloads the word dictionary as a new object.
		Assert.NotSame(before, dictionary.GetValue(WordMatcher.Instance));
		Assert.Contains(WWW.Requests, r => r.url.EndsWith("UpdateLanguage.php"));
		// The analytics super properties are private and static, so they are read by reflection.
		var mixpanel = (System.Collections.Generic.Dictionary<string, object>)typeof(Mixpanel).GetField("SuperProperties", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Equal("English", mixpanel["game_language"]);

		// English is picked again while it is already the language, then French is picked.
		Play("Settings/Language OnClick", "Settings/Language/Choices/English OnClick", "Settings/Language OnClick", "Settings/Language/Choices/French OnClick", "wait 1");

		// Both picks ask for a pack, even English, which is already the language.
		Assert.Equal(new object[] { "English", "French" }, asked);
		Assert.Contains(WWW.Requests, r => r.url.EndsWith("LanguagePack_French"));
		Assert.Equal("English", Localization.language);
		// The blocking throbber is gone once the offline answer arrives.
		Assert.False(Shown("BlockingThrobbler"));
	}

	[Fact]
	public void Level2TutorialLeadsTheSwapTheWordAndTheButtonThenIsDone()
	{
		BootWithLevel2();
		Play(PlayLevel2);
		// The label holds the localization key, so tutorial steps are compared by key.
		Assert.Equal("tutorial.swap", Text("GameGraphics/SpeechBubble/label"));
		Assert.True(Shown("HandPointer"));

		// Swapping g2 left and pressing the three new letters of row 2 moves the tutorial to its
		// process step before any word is sent.
		Play("drag g2 -40 0", "wait 3", "d2 OnPress true", "e2 OnPress true", "f2 OnPress true", "wait 2");
		Assert.Equal("tutorial.process", Text("GameGraphics/SpeechBubble/label"));

		Play("ProcessWord OnProcessWordMsg", "wait 3");
		Assert.Equal("tutorial.objectives", Text("GameGraphics/SpeechBubble/label"));

		Play("GameGraphics/SpeechBubble/Continue OnClick", "wait 1");
		Assert.Null(TutorialManager.Instance.GetTutorialForCurrentLevel());
		// Completion is saved per level index, and index 1 is level 2.
		Assert.Equal(1, AVPrefs.GetInt("TutorialDoneForLevelIndex1"));
		Assert.False(Shown("GameGraphics/SpeechBubble/Continue"));
	}

	[Fact]
	public void ATutorialAlreadyDoneOffersSkipAndSkippingFreesTheBoard()
	{
		BootWithLevel2();
		// Marking level 2's tutorial as done beforehand brings the skip button.
		AVPrefs.SetInt("TutorialDoneForLevelIndex1", 1);
		Play(PlayLevel2);
		Assert.True(Shown("SkipTutorial"));

		Play("SkipTutorial OnClick", "wait 1");

		Assert.Null(TutorialManager.Instance.GetTutorialForCurrentLevel());
		Assert.False(Shown("SkipTutorial"));
		// Skipping gives swipes back to the player.
		Assert.True(GameInput.IsSwipingEnabled);
	}

	[Fact]
	public void LevelInfoTutorialGivesOneOfTheItemWhenNoneAndIsSeenOnce()
	{
		Boot();
		var item = TypocalyptoInventoryItem.beginWithAdditionalMoves;
		// Subtracting the current count leaves the item at zero, the case in which this tutorial
		// appears.
		GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(item, -GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetItemCount(item));
		AVPrefs.SetString("CachedMapState", "{\"myScores\":[100000],\"friends\":[]}");
		Play(ToMap, new[] { "Node2 OnClick", "wait 2" });
		// The label's text is compared with the bare key after the tag string is removed.
		Assert.Equal("levelInfoTutorial.beginWithAdditionalMoves.step1", Text("LevelInfoTutorial/SpeechBubble/label").Replace("[00000000]", ""));

		Play("LevelInfoTutorial/SpeechBubble/Continue OnClick", "wait 1");
		// Continuing grants exactly one of the item.
		Assert.Equal(1, GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetItemCount(item));

		Play("LevelInfo/MovesOrBlockers OnClick", "wait 1");
		// Tapping the moves slot equips the granted item and closes the tutorial.
		Assert.True(GenericInventoryManager<TypocalyptoInventoryItem>.Instance.HasEquipped(item));
		Assert.False(Shown("LevelInfoTutorial"));

		// Reopening Node2's info shows no tutorial, because it is seen only once.
		Play("LevelInfo/Close OnClick", "wait 1", "Node2 OnClick", "wait 2");
		Assert.True(Shown("LevelInfo"));
		Assert.False(Shown("LevelInfoTutorial"));
	}

	[Fact]
	public void TheMatchThreeHintShowsAfterTwoFailedSwapsInARow()
	{
		Boot();
		// Two failed swaps of a8 have a good swap of f7 between them, so the run of failures
		// starts again and no hint shows yet.
		Play(ToLevel1, new[] { "drag a8 40 0", "wait 2", "drag f7 0 -40", "wait 3", "drag a8 40 0", "wait 2" });
		Assert.False(Shown("MatchThreeHint"));

		// A second failed swap in a row shows the hint.
		Play("drag a8 40 0", "wait 2");

		Assert.True(Shown("MatchThreeHint"));
	}

	// Each press of the back key closes only the topmost: the quit confirmation over the pause
	// menu, then the pause menu; the invalid-words warning over the level, not the level; the
	// game-over summary, back to the map. On the map the level info, then the map.
	[Fact]
	public void BackKeyClosesTheTopmostDialogOrScreen()
	{
		Boot();
		// With the quit confirmation open, Escape closes only the confirmation.
		Play(ToLevel1, new[] { "pause", "wait 1", "Paused OnGoToMapButtonMsg", "wait 1", "key Escape", "wait 1" });
		Assert.False(Shown("ModalDialog"));
		Assert.Equal(MenuManager.MenuState.Paused, State);

		Play("key Escape", "wait 1");
		Assert.Equal(MenuManager.MenuState.Playing, State);
		Assert.False(GameInput.IsGamePaused);

		// On the board, Escape opens the pause menu.
		Play("key Escape", "wait 1");
		Assert.Equal(MenuManager.MenuState.Paused, State);

		// Escape resumes the game, then LIE followed by a rejected word brings up the
		// invalid-words warning.
		Play(new[] { "key Escape", "wait 1", "drag f7 0 -40", "wait 3" }, Word("a3", "a2", "c1"), Word("d6", "f6", "e6"));
		Assert.True(Shown("InvalidWordsWarning"));
		Play("key Escape", "wait 1");
		Assert.False(Shown("InvalidWordsWarning"));
		Assert.Equal(MenuManager.MenuState.Playing, State);

		// The second accepted word meets the objective, and Escape on the summary goes to the map.
		Play(Word("e6", "d6", "h5"), new[] { "wait 30" });
		Assert.Equal(MenuManager.MenuState.GameOver, State);
		Play("key Escape", "wait 2");
		Assert.Equal(MenuManager.MenuState.ViewingMap, State);
	}

	[Fact]
	public void BackKeyOnTheMapClosesLevelInfoThenGoesToTheMainMenu()
	{
		Boot();
		// Escape closes the open level info and stays on the map.
		Play(ToMap, new[] { "Node1 OnClick", "wait 1", "key Escape", "wait 1" });
		Assert.False(Shown("LevelInfo"));
		Assert.Equal(MenuManager.MenuState.ViewingMap, State);

		Play("key Escape", "wait 2");
		Assert.Equal(MenuManager.MenuState.MainMenu, State);
	}

	[Fact]
	public void TheDebugPanelOpensTheCheatsThatAddMoves()
	{
		Boot();
		Play(ToLevel1);
		// The moves before any cheat is run.
		int moves = MovesConstraint.Instance.MovesLeft;

		// Only the middle Add 10 moves acts: the first comes before the debug panel opens, the
		// last after it closes.
		Play("gui Add 10 moves", "gui Debug", "gui Show Cheats", "gui Add 10 moves", "gui Close", "gui Add 10 moves");

		Assert.Equal(moves + 10, MovesConstraint.Instance.MovesLeft);
		// Close hides the debug view again.
		Assert.False(DebugViewManager.isShowingDebug);
	}
}
