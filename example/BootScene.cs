using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Make;

// The scenes Unity would load: the boot scene (build index 1) with the managers and screens, and
// the map scene that MapViewManager.LoadCurrentMap loads. Art is blank.
public static class BootScene
{
	public const int Index = 1;

	public static void Register()
	{
		PlayerLoop.RegisterScene("Boot", Index, Build);
		PlayerLoop.RegisterScene("Map1Scene", 2, BuildMap);
	}

	// Registers the scenes and loads the boot scene on the next frame.
	public static void Load()
	{
		Register();
		SceneManager.LoadScene(Index);
	}

	static void Build()
	{
		Obj("SceneFader", null, typeof(UISprite), typeof(SceneFader));
		foreach (Type t in new[] { typeof(BlockingThrobbler), typeof(TutorialManager), typeof(TopBannerSpaceManager),
			typeof(AVPrefs), typeof(FixedCoroutineManager), typeof(SpriteSpawner), typeof(TextStyleManager), typeof(MultiplayerManager),
			typeof(SoundManager), typeof(MusicManager), typeof(LiveManager), typeof(FacebookHelper), typeof(SocialManager), typeof(AdsManager),
			typeof(AnalyticsHelper), typeof(LeanplumWrapper), typeof(Mixpanel), typeof(GameDatabaseManager), typeof(DailyMessagesManager),
			typeof(WordMatcher), typeof(InventoryManager), typeof(ImageManager), typeof(LocalNotificationsManager), typeof(MatchableWrapper),
			typeof(AchievementsHelper), typeof(FXUtils), typeof(DecipherTutorial), typeof(EndlessModeTutorial), typeof(GameBlocker),
			typeof(InGameCharacterController), typeof(FacebookStoreManager) })
			Art(Obj(t.Name, null, t));

		Transform ui = Obj("UI Root", null, typeof(UIRoot)).transform;
		Camera cam = Comp<Camera>("Camera", ui, typeof(UICamera));
		cam.nearClipPlane = -10f;

		// The board: the level launcher builds each level's controller from its prefab under the anchor.
		GameObject graphics = Obj("GameGraphics", ui);
		Transform anchor = Obj("BoardAnchor", graphics.transform).transform;
		Obj("Board", graphics.transform, typeof(BoardView));
		var endless = Obj("EndlessModeManager", ui, typeof(EndlessModeManager), typeof(LevelLauncher));
		var launcher = endless.GetComponent<LevelLauncher>();
		launcher.boardAnchor = anchor;
		launcher.puzzlePrefab = Prefab<TilePuzzleController>("TilePuzzleController", typeof(MovesConstraint));
		launcher.puzzlePrefab.tileHolderPrefab = Prefab<TilePlaceHolder>("TilePlaceHolder", typeof(BoxCollider));
		launcher.placeHolderPrefabs = new PlaceHolder[]
		{
			Prefab<TilePlaceHolder>(nameof(PlaceHolderType.InteractableTile), typeof(BoxCollider)),
			Prefab<BlockerPlaceHolder>(nameof(PlaceHolderType.Blocker), typeof(BoxCollider)),
			Prefab<InvisibleBlockerPlaceHolder>(nameof(PlaceHolderType.InvisibleBlocker), typeof(BoxCollider)),
			Prefab<PassThroughPlaceHolder>(nameof(PlaceHolderType.PassThrough), typeof(BoxCollider)),
		};
		var tiles = Obj("TilePrefabsManager", null, typeof(TilePrefabsManager)).GetComponent<TilePrefabsManager>();
		// A prefab per colour and mode, named "<colour>_<mode>"; the gem (super bomb) has no colour.
		tiles.prefabs = (from c in Enumerable.Range(0, 6).Cast<TileColor>()
			from m in new[] { (TileMode.Normal, typeof(Tile)), (TileMode.Striped, typeof(StripedTile)), (TileMode.Bomb, typeof(BombTile)) }
			select TilePrefab(c, m.Item1, m.Item2)).Append(TilePrefab(TileColor.Unset, TileMode.SuperBomb, typeof(SuperBombTile))).ToArray();
		var words = Obj("WordInProgress", graphics.transform, typeof(WordInProgressManager)).GetComponent<WordInProgressManager>();
		words.tilePrefab = Prefab<LetterTileInProgress>("LetterTileInProgress");
		words.invalidWordsWarningDialog = Screen("InvalidWordsWarning", ui, typeof(Dialog));
		Obj("BoardDoor", graphics.transform, typeof(BoardDoor));
		Obj("ProcessWord", graphics.transform, typeof(BoxCollider), typeof(ProcessWordButton));
		Transform hud = Obj("Hud", graphics.transform).transform;
		Obj("Score", hud, typeof(ScoreObjectiveHudItem));
		launcher.objectiveHudItems = Hud(hud);
		launcher.objectivesReminder = Comp<ObjectivesReminder>("ObjectivesReminder", graphics.transform);
		launcher.objectivesReminder.objectiveSummaryScore = Comp<ObjectiveSummaryScore>("Score", launcher.objectivesReminder.transform);
		launcher.objectivesReminder.objectiveSummaries = Rows<ObjectiveSummaryItem>(launcher.objectivesReminder.transform);
		var pre = Obj("PrePooler", null, typeof(PrePooler)).GetComponent<PrePooler>();
		pre.prePools = tiles.prefabs.Where((p, i) => i % 3 == 0).Select(p => new PrePooler.PrePoolInfo { prefab = p, quantity = 1 }).ToArray();

		// The screens MenuManager shows.
		var menu = Obj("MenuManager", null, typeof(MenuManager), typeof(VersionChecker), typeof(MapViewManager)).GetComponent<MenuManager>();
		menu.mainMenuScreen = Obj("MainMenu", ui);
		menu.gameGraphics = graphics;
		menu.settingsScreen = Screen("Settings", ui, typeof(SettingsDialog));
		menu.facebookRequestsScreen = Screen("FacebookRequests", ui);
		menu.levelInfoScreen = Screen("LevelInfo", ui, typeof(Dialog), typeof(LevelInfo));
		menu.levelInfoScreen.GetComponent<LevelInfo>().objectives = Rows<ObjectiveSummaryItem>(menu.levelInfoScreen.transform);
		// The game-start power-ups on offer, picked before Play.
		Comp<GameStartPowerUp>("Gem", menu.levelInfoScreen.transform, typeof(BoxCollider)).inventoryItem = TypocalyptoInventoryItem.beginWithGem;
		Comp<GameStartPowerUp>("Bomb", menu.levelInfoScreen.transform, typeof(BoxCollider)).inventoryItem = TypocalyptoInventoryItem.beginWithBomb;
		Obj("MovesOrBlockers", menu.levelInfoScreen.transform, typeof(BoxCollider), typeof(GameStartPowerUpAdditionalMovesOrRemoveBlockers));
		menu.pausedScreen = Screen("Paused", ui, typeof(Dialog), typeof(PauseMenu));
		var pause = menu.pausedScreen.GetComponent<PauseMenu>();
		pause.objectiveHudItems = Hud(pause.transform);
		pause.objectiveSummaries = Rows<ObjectiveSummaryItem>(pause.transform);
		pause.objectiveScoreHudItem = Comp<ScoreObjectiveHudItem>("ScoreHud", pause.transform);
		pause.objectiveSummaryScore = Comp<ObjectiveSummaryScore>("Score", pause.transform);
		menu.gameOverScreen = Screen("GameOver", ui, typeof(GameOverSummary));
		menu.gameOverScreen.GetComponent<GameOverSummary>().objectives = Rows<ObjectiveGameOverItem>(menu.gameOverScreen.transform);
		menu.noMoreLivesDialog = Screen("NoMoreLives", ui, typeof(Dialog), typeof(NoMoreLivesDialog));
		menu.charactersDialog = Screen("Characters", ui);
		menu.useSHDDialog = Screen("UseSHD", ui);
		menu.selectOpponentDialog = Screen("SelectOpponent", ui, typeof(SelectOpponentList)).GetComponent<SelectOpponentList>();
		Screen("ModalDialog", ui, typeof(ModalDialog));
		Screen("OfferToContinue", ui, typeof(Dialog), typeof(OfferToContinuePlayingDialog));
		Screen("InfoBar", ui, typeof(InfoBar));
		menu.enableOnStart = new GameObject[0];
		menu.storyBoardPrefab = Prefab<StoryBoard>("StoryBoard").transform;
		menu.storyBoard2Prefab = Prefab<StoryBoard>("StoryBoard2").transform;
		// The daily dialogs, in the order they are offered, and the other promotional and social dialogs.
		var dailies = (DailyMessagesManager)UnityEngine.Object.FindObjectOfType(typeof(DailyMessagesManager));
		dailies.dailyDialogs = new DailyDialogBase[] { Dlg<FreeHeartsDialog>("FreeHearts", ui), Dlg<HolidayGiftDialog>("HolidayGift", ui),
			Dlg<IAPSaleDialog>("IAPSale", ui), Dlg<MessageCenterDialog>("MessageCenter", ui), Dlg<FacebookFriendsSelectorDialog>("FriendsSelector", ui) };
		var inbox = dailies.dailyDialogs[3].gameObject.AddComponent<FacebookRequestsList>();
		inbox.lifeRequestItemPrefab = Prefab<LifeRequestItem>("LifeRequestItem");
		inbox.lifeGivenItemPrefab = Prefab<LifeGivenItem>("LifeGivenItem");
		inbox.ticketRequestItemPrefab = Prefab<TicketRequestItem>("TicketRequestItem");
		inbox.ticketGiftItemPrefab = Prefab<TicketGiftItem>("TicketGiftItem");
		dailies.dailyDialogs[4].GetComponent<FacebookFriendsSelectorDialog>().friendInviteItemPrefab = Prefab<FriendInviteItem>("FriendInviteItem", typeof(UIDragScrollView));
		foreach (Type t in new[] { typeof(FreePowerUpForRetentionDialog), typeof(FollowUsDialog), typeof(RegisterEmailDialog), typeof(FacebookCommentBanner),
			typeof(LeaderboardActionsPopup), typeof(ShareLongestWordsDialog), typeof(ShareScreenshotDialog) })
			Dlg(t.Name.Replace("Dialog", ""), ui, t);
		Dlg<ReportInvalidWordsDialog>("ReportInvalidWords", ui).invalidWordItemPrefab = Prefab<InvalidWordItem>("InvalidWordItem", typeof(UIDragScrollView));
		foreach (var friends in new SelectableFriendsRowDialogBase[] { Dlg<FriendsBeatenDialog>("FriendsBeaten", ui), Dlg<FriendsJoinedDialog>("FriendsJoined", ui) })
			friends.friendItemPrefab = Prefab<SelectableFriendItem>("SelectableFriendItem");
		var rate = Comp<RateGameManager>("RateGameManager", null);
		rate.likeGameDialog = Screen("LikeGame", ui, typeof(Dialog));
		rate.rateGameDialog = Screen("RateGame", ui, typeof(Dialog));
		var review = Comp<ReviewInvalidWordsButton>("ReviewInvalidWords", menu.mainMenuScreen.transform, typeof(BoxCollider));
		review.count = Comp<LabelWithScalingBackground>("count", review.transform);
		Obj("Achievements", menu.mainMenuScreen.transform, typeof(BoxCollider), typeof(AchievementsButton));
		Obj("LoginOrGuest", menu.mainMenuScreen.transform, typeof(LoginToFacebookOrPlayAsGuestDialog));
		var map = menu.GetComponent<MapViewManager>();
		map.pinchPan = Comp<PinchPan>("PinchPan", ui);
		map.pinchPan.pivot = Obj("Pivot", map.pinchPan.transform).transform;
		map.closeButton = Screen("MapCloseButton", ui);
		foreach (Transform root in new[] { ui, menu.transform })
			Art(root.gameObject);
		graphics.SetActive(false);
	}

	// A dialog screen; its code may look for a scroll view among its children on Awake. One that
	// listens from Awake hides itself there; the others start hidden.
	static Component Dlg(string name, Transform parent, Type type)
	{
		GameObject go = Obj(name, parent, typeof(ScreenBase), typeof(Dialog));
		Obj("Scroll", go.transform, typeof(UIScrollView));
		Component c = go.AddComponent(type);
		go.SetActive(type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null);
		return c;
	}

	static T Dlg<T>(string name, Transform parent) where T : Component => (T)Dlg(name, parent, typeof(T));

	static PoolObject TilePrefab(TileColor color, TileMode mode, Type type)
	{
		Tile tile = Prefab<Tile>(color + "_" + mode, type);
		tile.tileColor = color;
		tile.tileMode = mode;
		// Special tiles fire when matched instead of turning into letters.
		tile.canSwitchToLetter = mode == TileMode.Normal;
		return tile;
	}

	// The three objective counters of a heads-up display.
	static ObjectiveHudItem[] Hud(Transform parent) =>
		Enumerable.Range(0, 3).Select(i =>
		{
			ObjectiveHudItem item = Comp<ObjectiveHudItem>("Objective" + i, parent);
			item.index = i;
			return item;
		}).ToArray();

	// The three objective rows a screen lists.
	static T[] Rows<T>(Transform parent) where T : ObjectiveInfoItemBase =>
		Enumerable.Range(0, 3).Select(i =>
		{
			T row = Comp<T>("Objective" + i, parent);
			row.mask = Comp<CharacterMaskSetter>("mask", row.transform);
			return row;
		}).ToArray();

	// A screen starts hidden, or active when its own code listens from Awake and hides it.
	static ScreenBase Screen(string name, Transform parent, params Type[] more)
	{
		ScreenBase screen = Comp<ScreenBase>(name, parent, more);
		screen.gameObject.SetActive(more.Intersect(HideThemselves).Any());
		return screen;
	}

	static readonly Type[] HideThemselves = { typeof(LevelInfo), typeof(GameOverSummary), typeof(ModalDialog), typeof(OfferToContinuePlayingDialog), typeof(InfoBar) };

	// A node for each shipped level (src/Resources/level_<n>.bytes), five to an island.
	static void BuildMap()
	{
		var view = Obj("Map1", null, typeof(CurrentMapViewManager)).GetComponent<CurrentMapViewManager>();
		view.currentLevelGlowTransform = Obj("CurrentLevelGlow", view.transform, typeof(FadeWidgetsController)).transform;
		view.avatarPrefab = Prefab<AvatarRepresentation>("Avatar");
		view.workInProgressNode = Comp<WorkInProgressClick>("WorkInProgress", view.transform);
		Obj("Atlas", view.transform, typeof(AtlasTextureManager));
		int levels = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), "level_*.bytes").Length;
		view.islandSelectors = Enumerable.Range(1, (levels + 4) / 5).Select(i =>
		{
			IslandSelector island = Comp<IslandSelector>("Selector" + i, view.transform);
			island.nodesCluster = Comp<NodesCluster>("Island" + i, view.transform);
			return island;
		}).ToArray();
		var nodes = Enumerable.Range(0, levels).Select(n => Comp<LevelNode>("Node" + (n + 1), view.islandSelectors[n / 5].nodesCluster.transform)).ToList();
		Art(view.gameObject);
		nodes.ForEach(n => Array.ForEach(n.stars, s => s.SetActive(false)));
	}
}
