using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 12 to 14 of JOBS.md from the start's scene, driven by the player's commands, and the rules
// they rest on. Endless mode opens level 12 (src/Resources/level_12.bytes), seeded: the swap g4
// right makes letters K, Y, A, and "lip" stands at f8, g8, e8.
public class ModesJobsTests : GameTest
{
	static EndlessModeManager Endless => EndlessModeManager.Instance;

	// Five levels completed, as the game stores its progress.
	static void FiveLevelsDone()
	{
		AVPrefs.SetInt("numOfLevelsCompleted", 5);
		AVPrefs.SetInt("WonLevel", 4);
		AVPrefs.SetString("CachedMapState", "{\"myScores\":[9000,9000,9000,9000,9000],\"friends\":[]}");
	}

	[Fact]
	public void EndlessModeOpensAfterFiveLevelsAndPlaysRoundsAgainstThePhoenixUntilTheBridgeIsGone()
	{
		Boot();
		Play("wait 6", "MenuManager OnEndlessModeButtonClickedMsg", "wait 1");
		Assert.Equal("playSubMenu.endless", Text("ModalDialog/titleLabel"));
		Assert.False(Endless.IsPlayingEndlessMode);

		FiveLevelsDone();
		Play("ModalDialog OnOkClickedMsg", "MenuManager OnEndlessModeButtonClickedMsg", "wait 2", "LevelInfo OnPlayClickedMsg", "wait 10");
		Assert.True(Endless.IsPlayingEndlessMode);
		Assert.Equal(2, Endless.LivesLeft);

		// Its tutorial: the Phoenix's six messages, each read on with the speech bubble's button.
		Assert.Equal("endlessMode.tutorial.text1", Text("SpeechBubble/label"));
		Play(Enumerable.Repeat(new[] { "SpeechBubble/Continue OnClick", "wait 2" }, 6).SelectMany(c => c).ToArray());
		Assert.False(EndlessModeTutorial.Instance.IsInTutorial);
		Assert.False(Shown("EndlessModeTutorial/phoenixGodSprite"));

		// "lip" (1000) loses to the Phoenix's "ilk" (1400): the bridge loses a life.
		Play(new[] { "drag g4 40 0", "wait 3" }, Word("f8", "g8", "e8"), new[] { "wait 13" });
		Assert.Equal(1, Endless.LivesLeft);
		Assert.Equal(2, Endless.RoundNumber);

		// "yea" (1200) loses to "fib" (1600): no life left, the continue offer shows and runs out.
		Play(Word("g5", "b7", "g4"), new[] { "wait 12" });
		Assert.Equal(0, Endless.LivesLeft);
		Assert.True(Shown("OfferToContinue"));

		Play("wait 20");
		Assert.Equal(MenuManager.MenuState.GameOver, MenuManager.Instance.CurrentState);
		Assert.Equal("3", Text("GameOver/endlessModeRoundCountLabel"));
		Assert.Equal(3, StatsManager.GetBestScoreForLeaderBoard(EndlessModeManager.ENDLESS_LEADERBOARD_ID));
	}

	// The continue offer taken for coins puts the bridge back at full lives, and the rounds go on.
	[Fact]
	public void TheContinueOfferTakenRestoresTheBridge()
	{
		Boot();
		FiveLevelsDone();
		AVPrefs.SetInt("HasAlreadySeenEndlessModeTutorial", 1);
		Play("wait 6", "MenuManager OnEndlessModeButtonClickedMsg", "wait 2", "LevelInfo OnPlayClickedMsg", "wait 10", "drag g4 40 0", "wait 3");
		Play(Word("f8", "g8", "e8"), new[] { "wait 13" }, Word("g5", "b7", "g4"), new[] { "wait 12" });
		VirtualCurrency.IncrementBy(100);
		int coins = VirtualCurrency.Amount;

		Play("OfferToContinue OnAcceptedOfferMsg", "wait 20");

		Assert.Equal(2, Endless.LivesLeft);
		Assert.True(VirtualCurrency.Amount < coins);
		Assert.Equal(MenuManager.MenuState.Playing, MenuManager.Instance.CurrentState);
	}

	static MultiplayerManager Duel => MultiplayerManager.Instance;

	[Fact]
	public void ADuelAgainstTheBotSendsAndDeciphersWordsUntilTheObjectivesAreMetThenARematch()
	{
		Boot();
		FiveLevelsDone();
		AVPrefs.SetInt("HasAlreadySeenDecipherTutorial", 1);
		AVPrefs.SetInt("HasAlreadySeenDecipherWordPartTutorial", 1);
		string anagram = null;
		NotificationCenter.AddListener(note => anagram = (string)note.data, NotificationType.ReceivedAnagram);
		Play("wait 6", "MenuManager OnMultiplayerButtonClickedMsg", "wait 1");
		Assert.True(Shown("SelectOpponent"));

		// Level 1 against the bot; "lie" is sent to it.
		Play("SelectOpponent OnPlayWithBotMsg", "wait 2", "LevelInfo OnPlayClickedMsg", "wait 10", "drag f7 0 -40", "wait 3",
			"a3 OnPress true", "a2 OnPress true", "c1 OnPress true", "ProcessWord OnSendWordMsg", "wait 1");
		Assert.Equal("Your opponent deciphers LIE", Text("MultiplayerHud/stateLabel"));
		Assert.False(Shown("MultiplayerHud/connectionError"));
		Play("wait 10");
		Assert.Equal("multiplayer.hud.opponentTurn", Text("MultiplayerHud/stateLabel"));

		// The bot's word arrives shuffled; its letters tapped in order decipher it.
		for (int i = 0; i < 60 && anagram == null; i++)
			Play("wait 1");
		var tiles = GameObject.Find("Anagram").GetComponentsInChildren<AnagramLetterTile>().ToList();
		Assert.Equal(anagram.OrderBy(c => c), tiles.Select(t => t.Letter).OrderBy(c => c));
		foreach (char c in anagram)
		{
			AnagramLetterTile tile = tiles.First(t => t.Letter == c);
			tiles.Remove(tile);
			Play(tile.name + " OnClick");
		}
		Play("wait 2");
		Assert.False(Shown("Anagram"));
		Assert.Equal(MultiplayerManager.MultiplayerGameState.PlayingAndMyTurnToSendWord, Duel.CurrentState);

		// "foe" meets the objective first: the duel is won.
		Play(Word("e6", "d6", "h5"), new[] { "wait 27" });
		Assert.True(Duel.LocalPlayerHasWon);
		Assert.True(Shown("GameOver/buttonsForWonMultiplayerLevel"));
	}

	[Fact]
	public void TheBotWinsOnceItHasEveryObjectiveAndTheScoreAndReplayIsARematch()
	{
		Boot();
		FiveLevelsDone();
		AVPrefs.SetInt("HasAlreadySeenDecipherTutorial", 1);
		AVPrefs.SetInt("HasAlreadySeenDecipherWordPartTutorial", 1);
		Play("wait 6", "MenuManager OnMultiplayerButtonClickedMsg", "wait 1", "SelectOpponent OnPlayWithBotMsg", "wait 2", "LevelInfo OnPlayClickedMsg", "wait 10");

		for (int i = 0; i < 120 && MenuManager.Instance.CurrentState == MenuManager.MenuState.Playing; i++)
			Play("wait 1");
		Play("wait 5");

		LevelTemplate level = LevelLauncher.Instance.CurrentLevel;
		Assert.True(Duel.OpponentScore >= level.bronzeThreshold);
		Assert.Equal(level.objectives[0].targetValue, Duel.GetOpponentObjectiveActualValue(0));
		Assert.False(Duel.LocalPlayerHasWon);
		Assert.True(Shown("GameOver/buttonsForLostMultiplayerLevel"));
		Assert.False(Shown("ModalDialog"));

		Play("GameOver OnReplayClickedMsg", "wait 3");
		Assert.True(Shown("LevelInfo"));
		Assert.Equal(MultiplayerManager.BOT_ID, Duel.OpponentFacebookId);
	}

	// The duel server answers as offline: a random opponent is never found and the bot steps in.
	[Fact]
	public void ARandomOpponentWithTheServerOfflineBecomesTheBot()
	{
		Boot();
		FiveLevelsDone();
		Play("wait 6", "MenuManager OnMultiplayerButtonClickedMsg", "wait 1", "SelectOpponent OnRandomOpponentMsg", "wait 3");

		Assert.False(Shown("SelectOpponent"));
		Assert.True(Shown("LevelInfo"));
		Assert.True(GameObject.Find("LevelInfo").GetComponent<LevelInfo>().IsForMultiplayerGame);
		Assert.Equal(MultiplayerManager.BOT_ID, Duel.OpponentFacebookId);
	}

	static WeeklyChallengeData Weekly => LeanplumWrapper.Instance.WeeklyChallenge;

	static int Inventory() => System.Enum.GetValues<TypocalyptoInventoryItem>().Sum(i => GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetItemCount(i));

	// The week's letter and its golden tiles counted on the map; the target reached (through the
	// debug panel's cheat) opens the prize chest once, and then the challenge is over for the week.
	[Fact]
	public void TheWeeklyChallengeShowsItsCountOnTheMapAndItsChestOpensOnceTheTargetIsReached()
	{
		Boot();
		FiveLevelsDone();
		AVPrefs.SetInt("session_id", 3);
		Play("wait 6", "MenuManager OnMainMenuPlayButtonClickedMsg", "wait 3");
		string letter = Weekly.Letter.ToString().ToUpper();
		Assert.True(Shown("WeeklyChallengeHud/graphics"));
		Assert.Equal(letter, Text("WeeklyChallengeHud/graphics/letter"));
		Assert.Equal("0/" + Weekly.WordsToForm, Text("WeeklyChallengeHud/graphics/counter"));
		Assert.True(Shown("WeeklyChallenge"));
		Assert.False(Shown("WeeklyChallenge/collectButton"));

		Play("WeeklyChallenge/Close OnClick", "wait 2", "gui Debug", "gui Complete Weekly Challenge (In-Game)", "gui Close", "WeeklyChallengeHud/graphics/button OnClick", "wait 2");
		Assert.Equal(Weekly.WordsToForm + "/" + Weekly.WordsToForm, Text("WeeklyChallenge/counter"));
		int items = Inventory();

		Play("WeeklyChallenge OnCollectButtonMsg", "wait 10");
		Assert.Equal("openChestDialog.title.weeklyChallenge", Text("OpenChest/title"));
		Assert.True(Inventory() > items);
		// The slot that stops in the middle shows the prize awarded, the first of the list.
		Assert.Equal(0, GameObject.Find("OpenChest").GetComponentsInChildren<ChestPrize>().OrderBy(p => Mathf.Abs(p.transform.localPosition.x)).First().Index);
		Assert.True(Weekly.HasAlreadyWonWeeklyChallenge);

		Play("OpenChest OnChestClosedMsg", "OpenChest ClosedByPlayerMsg", "wait 3");
		Assert.False(Shown("OpenChest"));
		Assert.False(Shown("WeeklyChallengeHud/graphics"));
		Assert.False(Weekly.IsLetterGolden(Weekly.Letter));

		// Once: nothing of the HUD is left to tap, nor after a restart.
		items = Inventory();
		Assert.Empty(GameObject.Find("WeeklyChallengeHud").GetComponentsInChildren<Collider>());
		Boot(restart: true);
		Play("wait 6", "MenuManager OnMainMenuPlayButtonClickedMsg", "wait 3");
		Assert.Empty(GameObject.Find("WeeklyChallengeHud").GetComponentsInChildren<Collider>());
		Assert.False(Shown("WeeklyChallenge"));
		Assert.Equal(items, Inventory());
	}

	// A week that starts later today has seven whole days and more to run when a level starts: its
	// first day's chance of a golden letter holds.
	[Fact]
	public void AWeekStartingLaterTodayPlaysOnItsFirstDay()
	{
		Boot();
		FiveLevelsDone();
		AVPrefs.SetInt("HasAlreadySeenEndlessModeTutorial", 1);
		AVPrefs.SetInt("session_id", 3);
		Play("wait 6");
		Weekly.ParseFromLeanplum(new Dictionary<string, object>
		{
			["daysGoldenLetterProbabilities"] = "1,0,0,0,0,0,0", ["wordsToForm"] = 20, ["isEnabled"] = true,
			["prizes"] = "coins", ["prizeCounts"] = "15", ["prizeWeights"] = "1",
			["starts"] = Mixpanel.GetTimeStampInUtc(System.DateTime.UtcNow.AddHours(12)),
		});
		Play("MenuManager OnEndlessModeButtonClickedMsg", "wait 2", "LevelInfo OnPlayClickedMsg", "wait 10");
		Assert.True(Weekly.IsLetterGolden(Weekly.Letter));
	}

	static string[] Continue => new[] { "SpeechBubble/Continue OnClick", "wait 2" };

	// The decipher tutorial of a first duel: the bot waits while its first part runs; a word is
	// built and sent, then read on; the bot's anagram brings the second part, which grants an
	// unlock-anagram power-up (shown with power-ups allowed) and ends once a tap on it spends it and
	// deciphers the word.
	[Fact]
	public void TheDecipherTutorialGuidesAFirstDuelThroughSendingAndDeciphering()
	{
		Boot();
		FiveLevelsDone();
		string anagram = null;
		NotificationCenter.AddListener(note => anagram = (string)note.data, NotificationType.ReceivedAnagram);
		Play("wait 6", "MenuManager OnMultiplayerButtonClickedMsg", "wait 1", "SelectOpponent OnPlayWithBotMsg", "wait 2",
			"LevelInfo/AllowPowerups OnClick", "LevelInfo OnPlayClickedMsg", "wait 10");
		Assert.Equal("multiplayer.decipherTutorial.text1", Text("SpeechBubble/label"));
		Play("wait 20");
		Assert.Equal(0, Duel.OpponentScore);

		Play(Continue, new[] { "drag f7 0 -40", "wait 3", "a3 OnPress true", "a2 OnPress true", "c1 OnPress true", "wait 2" });
		Assert.Equal("multiplayer.decipherTutorial.text2", Text("SpeechBubble/label"));
		Play(new[] { "ProcessWord OnSendWordMsg", "wait 2" }, Continue, Continue);
		Assert.True(DecipherTutorial.Instance.HasAlreadySeenNormalGameplayPart);

		for (int i = 0; i < 90 && !Shown("Anagram"); i++)
			Play("wait 1");
		Play(new[] { "wait 2" }, Continue, Continue);
		Assert.Equal("multiplayer.decipherTutorial.decipherOpponentWord.text3", Text("SpeechBubble/label"));
		Assert.Equal(1, GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetItemCount(TypocalyptoInventoryItem.unlockAnagram));

		string picked = "";
		NotificationCenter.AddListener(note => picked += ((AnagramLetterTile)note.data).Letter, NotificationType.SelectedAnagramLetter);
		Play("Anagram/UnlockAnagram OnClick", "wait 5");
		Assert.Equal(0, GenericInventoryManager<TypocalyptoInventoryItem>.Instance.GetItemCount(TypocalyptoInventoryItem.unlockAnagram));
		Assert.Equal(anagram, picked);
		Assert.False(Shown("Anagram"));
		Assert.Equal(MultiplayerManager.MultiplayerGameState.PlayingAndMyTurnToSendWord, Duel.CurrentState);
		Play(Continue);
		Assert.False(DecipherTutorial.Instance.IsInTutorial);
	}

	// A friend shown offline in the opponent list (the list's item calls PlayMultiplayerWithFriend)
	// is challenged through a Facebook request instead of a Photon room.
	[Fact]
	public void AnOfflineFriendIsChallengedThroughAFacebookRequest()
	{
		Boot();
		FiveLevelsDone();
		Play("wait 6", "FacebookHelper LogIn", "wait 3", "MenuManager OnMultiplayerButtonClickedMsg", "wait 1");
		Duel.PlayMultiplayerWithFriend(new MultiplayerManager.FriendOnlineStatusJsonDataStructure { id = "7", facebookId = "1007", isOnline = false, language = "English" });
		Play("wait 2", "LevelInfo OnPlayClickedMsg", "wait 1");
		Assert.Equal("multiplayer.sendInviteToOffLinePlayer.title", Text("ModalDialog/titleLabel"));

		Play("ModalDialog OnOkClickedMsg", "wait 2");
		Assert.Equal("multiplayer.inviteSent.title", Text("ModalDialog/titleLabel"));
		Assert.StartsWith("type=multiplayer,", (string)Facebook.Unity.LocalGraph.SentRequests.Last()["data"]);
		Assert.False(Duel.IsPlayingAMultiplayerGame);
	}
}
