using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Prime31;
using UnityEngine;
using Xunit;

// Jobs 15-23 of JOBS.md (dialogs, Facebook, remote config, reported words, notifications,
// achievements, level updates, art) from the start's scene, and the rules they rest on.
public class SocialJobsTests : GameTest
{

	// Ann plays and has sent a life; Bob does not play yet.
	static void Friends()
	{
		LocalGraph.AddFriend("2001", "Ann");
		LocalGraph.AddFriend("2002", "Bob", usesApp: false);
		LocalGraph.AddRequest("2001", "A life for you", "type=lifegift");
	}

	[Fact]
	public void OnANewDayTheInboxThenTheFriendsToInviteShowInTurnAndNotAgainThatDay()
	{
		Boot();
		Friends();
		Play(ToMap);
		Play("FacebookHelper LogIn", "wait 3");
		AVPrefs.SetString(DailyMessagesManager.LAST_TIME_GAME_OPENED_KEY, "2020-1-1");

		Play("pause", "wait 1", "resume", "wait 3");

		Assert.Equal("Ann", Text("MessageCenter/itemsParent/LifeGivenItem(Clone)/nameLabel"));
		Assert.False(Shown("FriendsSelector"));
		int lives = InventoryManager.Instance.GetItemCount(TypocalyptoInventoryItem.lives);

		Play("LifeGivenItem(Clone) OnAcceptMsg", "wait 2");

		Assert.Equal(lives + 1, InventoryManager.Instance.GetItemCount(TypocalyptoInventoryItem.lives));
		Assert.Equal(0, MessageCenter.Instance.PendingRequests);
		Assert.False(Shown("LifeGivenItem(Clone)"));

		Play("MessageCenter ClosedByPlayerMsg", "wait 3");

		Assert.Equal("Bob", Text("FriendsSelector/anchor/FriendInviteItem(Clone)/friendName"));

		Play("FriendsSelector SendRequestsMsg", "wait 3");

		Assert.Equal("invite", LocalGraph.SentRequests.Single()["data"]);
		Assert.Equal("2002", AVPrefs.GetString("FbInviteExcludeIds", ""));

		Play("ModalDialog OnOkClickedMsg", "wait 1", "pause", "wait 1", "resume", "wait 3");

		Assert.False(Shown("MessageCenter"));
		Assert.False(Shown("FriendsSelector"));
	}

	// The retention service's advice (it is out of reach here, so the test posts its answer) offers a
	// free power-up; the e-mail sign-up pays 10 coins for a real address, none for the placeholder.
	[Fact]
	public void AFreePowerUpIsTakenAndARegisteredEmailPaysTenCoins()
	{
		Boot();
		Play(ToMap);
		int gems = InventoryManager.Instance.GetItemCount(TypocalyptoInventoryItem.beginWithGem);
		NotificationCenter.Post(NotificationType.GiveFreeBonusFromMatchable, "bonus_beginWithGem_2");
		Play("wait 1", "FreePowerUpForRetention OnAcceptClickedMsg", "FreePowerUpForRetention ClosedByPlayerMsg", "wait 1");

		Assert.Equal(gems + 2, InventoryManager.Instance.GetItemCount(TypocalyptoInventoryItem.beginWithGem));

		int coins = VirtualCurrency.Amount;
		NotificationCenter.Post(NotificationType.TriggerRegisterEmailPopup);
		Play("wait 1", "RegisterEmail OnSignupButtonClickedMsg", "wait 1", "ModalDialog OnOkClickedMsg", "wait 1");

		Assert.Equal(coins, VirtualCurrency.Amount);

		Play("RegisterEmail/emailField OnInput ann@example.com", "RegisterEmail OnSignupButtonClickedMsg", "wait 1");

		Assert.Equal(coins + 10, VirtualCurrency.Amount);
		Assert.Equal("ann@example.com", SocialManager.Instance.Email);
		Assert.False(Shown("RegisterEmail"));
	}

	// Logged in, the player asks every friend for lives; Ann, a level ahead on the saved map, stands
	// there with her picture from the image cache (Facebook's picture server is out of reach).
	[Fact]
	public void LoggedInTheFriendsStandOnTheMapAndAreAskedForLives()
	{
		Boot();
		Friends();
		AVPrefs.SetString("CachedMapState", "{\"myScores\":[100000],\"friends\":[{\"id\":\"77\",\"facebookId\":\"2001\",\"level\":1}]}");
		string cache = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "imageCache")).FullName;
		File.WriteAllBytes(Path.Combine(cache, "https_graph.facebook.com_2001_picture_width=128_height=128.png"), new Texture2D(32, 16).EncodeToPNG());

		Play(ToMap);
		Play("FacebookHelper LogIn", "wait 3", "MenuManager OnRequestLivesButtonClickedMsg", "wait 2");

		Assert.True(FacebookHelper.Instance.IsLoggedIn());
		Assert.Equal("type=lifedemand", LocalGraph.SentRequests.Single()["data"]);
		Assert.Equal(new object[] { "2001", "2002" }, LocalGraph.SentRequests.Single()["to"]);
		Assert.Equal("facebook.lifeRequest.success.title", Text("ModalDialog/titleLabel"));
		var avatars = UnityEngine.Object.FindObjectsOfType(typeof(AvatarRepresentation)).Cast<AvatarRepresentation>().ToList();
		Assert.Equal(2, avatars.Count);
		Assert.Contains(avatars, a => a.picture.mainTexture != null && a.picture.mainTexture.width == 32);
	}

	// The game's server is out of reach: a logged-in win's score is kept to be pushed later, and the
	// Facebook leaderboard (read only after the server takes the score) is not asked.
	[Fact]
	public void LoggedInAWinsScoreIsKeptOfflineForTheServer()
	{
		Boot();
		Friends();
		Play(ToMap);
		Play("FacebookHelper LogIn", "wait 3");

		Play(FromMapToLevel1, Word("a3", "a2", "c1"), Word("e6", "d6", "h5"), new[] { "wait 30" });

		Assert.Equal(MenuManager.MenuState.GameOver, MenuManager.Instance.CurrentState);
		Assert.Equal(StatsManager.GetScore(), AVPrefs.GetInt("OfflineScore_0", 0));
		Assert.Contains(WWW.Requests, r => r.url.EndsWith("ReportScore.php"));
	}

	[Fact]
	public void RemindersAreScheduledOnPauseAndCancelledOnResume()
	{
		Boot();
		Play(ToMap);
		ELANManager.Scheduled.Clear();

		Play("pause", "wait 1");

		Assert.Equal(new[] { "reminder.comeback", "reminder.dailyReward" }, ELANManager.Scheduled.Select(n => n.message));
		Assert.All(ELANManager.Scheduled, n => Assert.True(n.FireDate > DateTime.Now));

		Play("resume", "wait 1");

		Assert.Empty(ELANManager.Scheduled);
	}

	// Level 1 (seeded) after the swap f7 down: "lie" (a3 a2 c1) is a word, "obf" (d6 f6 e6) is not.
	static readonly string[] FromMapToLevel1 =
	{
		"Node1 OnClick", "wait 1", "LevelInfo OnPlayClickedMsg", "wait 2", "StoryBoard(Clone) OnClick", "wait 8", "drag f7 0 -40", "wait 3",
	};

	static readonly string[] Level1 = ToMap.Concat(FromMapToLevel1).ToArray();

	static readonly string[] ToMainMenu = { "MenuManager OnPauseButtonClickedMsg", "wait 1", "MenuManager OnExitToMainMenuButtonClickedMsg", "wait 5" };

	[Fact]
	public void ARejectedWordIsTalliedAndItsReportFailingOfflineKeepsIt()
	{
		Boot();
		Play(Level1, Word("d6", "f6", "e6"), ToMainMenu);
		Assert.Equal("1", Text("ReviewInvalidWords/count/label"));

		Play("ReviewInvalidWords OnClick", "wait 1", "InvalidWordItem(Clone) OnClick", "ReportInvalidWords OnReportButtonClickedMsg", "wait 2");

		var report = WWW.Requests.Last();
		Assert.EndsWith("ReportWords.php", report.url);
		Assert.Contains("words=obf%2C", System.Text.Encoding.UTF8.GetString(report.form.data));
		Assert.Equal(new[] { "obf" }, InvalidWordsManager.Instance.GetInvalidWordsSortedByFrequency());
		Assert.Empty(InvalidWordsManager.Instance.GetReportedWords());
	}

	[Fact]
	public void ReportedWordsTheDictionaryHoldsOnTheNextStartAreCredited()
	{
		Boot();
		InvalidWordsManager.Instance.MarkAsReported(new[] { "lie", "obf" });

		Boot(restart: true);
		Play("wait 1");

		Assert.Equal(1, InvalidWordsManager.Instance.NumAcceptedWords);
		Assert.Equal(new[] { "obf" }, InvalidWordsManager.Instance.GetReportedWords());
	}

	// A levels package as the server sends it: compressed, a count, then each level's index and data.
	static byte[] LevelsPackage(params int[] indices)
	{
		byte[] level1 = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "level_1.bytes"));
		var package = new MemoryStream();
		var writer = new BinaryWriter(package);
		writer.Write(indices.Length);
		foreach (int index in indices)
		{
			writer.Write(index);
			writer.Write(level1);
		}
		return LZCompression.compress(package.ToArray(), 9);
	}

	// The download itself goes to a fixed server (offline here); its bytes are handed over as the
	// download step does. Level 2 is replaced by level 1's data and an island's worth of levels added.
	[Fact]
	public void ADownloadedLevelsPackageReplacesLevelsAndAnnouncesTheNewOnes()
	{
		Boot();
		Play(ToMap);
		Assert.Equal(1500, LevelsManager.GetLevel(1).bronzeThreshold);

		LevelsManager.Instance.UpdateFrom(LevelsPackage(new[] { 1 }.Concat(Enumerable.Range(15, 15)).ToArray()));
		Play("wait 2");

		Assert.Equal(1000, LevelsManager.GetLevel(1).bronzeThreshold);
		Assert.Equal(1000, LevelsManager.GetLevel(29).bronzeThreshold);
		Assert.Equal(30, GameConstants.NUM_OF_LEVELS);
		Assert.Equal("5 new levels!", Text("ModalDialog/titleLabel"));
	}

	// Play Games' sign-in fails here: a word still counts toward its achievement, and the button's
	// sign-in attempt ends without the achievements screen.
	[Fact]
	public void AWordCountsTowardItsAchievementAndTheButtonNeedsASignIn()
	{
		Boot();
		PlayGameServices.AchievementSteps.TryGetValue("WORD_COURAGE_ACHIEVEMENT_ID", out int steps);
		int screens = PlayGameServices.AchievementScreensShown;

		Play(Level1, Word("a3", "a2", "c1"));

		Assert.Equal(steps + 1, PlayGameServices.AchievementSteps["WORD_COURAGE_ACHIEVEMENT_ID"]);

		Play(ToMainMenu);
		Play("Achievements OnClick", "wait 1");

		Assert.Equal(screens, PlayGameServices.AchievementScreensShown);
		Assert.DoesNotContain(GPGManager.authenticationFailedEvent.GetInvocationList(), d => d.Target is AchievementsButton);
	}

	static string[] CachedMixpanelEvents() =>
		AVPrefs.GetString("MixpanelCachedEventIds", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct()
			.Select(id => AVPrefs.GetString("MixpanelCachedEvent" + id, "")).ToArray();

	// Offline (the IP lookup fails), Mixpanel's events and profile updates wait in the cache; Adjust
	// and Leanplum record the launch and the start's attributes; the network back, the IP is looked up again.
	[Fact]
	public void OfflineTheAnalyticsEventsAreCachedAndTheLaunchIsTracked()
	{
		Boot();
		com.adjust.sdk.Adjust.TrackedEvents.Clear();
		Play(ToMap);
		Play("Node1 OnClick", "wait 1", "LevelInfo OnPlayClickedMsg", "wait 2");

		Assert.Contains(CachedMixpanelEvents(), e => e.StartsWith("track,{\"event\":\"Tap Play\""));
		Assert.Contains(CachedMixpanelEvents(), e => e.StartsWith("engage,{"));
		Assert.Equal("True", com.adjust.sdk.Adjust.TrackedEvents.Single(e => e.EventToken == "app_launch").CallbackParameters["is_first_launch"]);
		Assert.True(LeanplumSDK.Leanplum.UserAttributes.ContainsKey("total_unique_levels_played"));

		// The network lost and back: the connectivity poll tells Mixpanel, which looks its IP up again.
		int lookups = WWW.Requests.Count(r => r.url.Contains("ip-lookup"));
		Play("offline", "wait 4", "online", "wait 4");
		Assert.Equal(lookups + 1, WWW.Requests.Count(r => r.url.Contains("ip-lookup")));
	}

	// The next start caches its own updates before reading the saved cache: the events waiting
	// from the last session stay listed.
	[Fact]
	public void CachedAnalyticsEventsOutliveARestart()
	{
		string data = Directory.CreateTempSubdirectory("prefs").FullName;
		Run(data, ToMap.Concat(new[] { "Node1 OnClick", "wait 1", "LevelInfo OnPlayClickedMsg", "wait 2" }).ToArray());
		Run(data, "wait 6");

		var prefs = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"))).RootElement;
		string Pref(string key) => prefs.GetProperty(key)[1].GetString();
		Assert.Contains(Pref("MixpanelCachedEventIds").Split(',', StringSplitOptions.RemoveEmptyEntries),
			id => Pref("MixpanelCachedEvent" + id).StartsWith("track,{\"event\":\"Tap Play\""));
	}

	// An Android build keeps HD art whatever the screen: no SHD bundle is fetched, none offered.
	[Fact]
	public void AnAndroidBuildKeepsHDArtAndFetchesNoSHDBundles()
	{
		QualitySettings.SetQualityLevel(2);
		Boot();

		Play(ToMap);

		Assert.True(ResolutionSwitchController.IsHD);
		Assert.Equal(1, QualitySettings.GetQualityLevel());
		Assert.DoesNotContain(WWW.Requests, r => r.url.Contains("AssetBundles"));
		Assert.False(Shown("UseSHD"));
	}
}
