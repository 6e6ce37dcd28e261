using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Billing;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Make;

// The scenes Unity would load: the boot scene (build index 1) with the managers and screens, and
// the map scene that MapViewManager.LoadCurrentMap loads. Art is blank.
public static class BootScene
{
	public const int Index = 1;
	static ScreenBase _weeklyDialog;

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
			typeof(InGameCharacterController), typeof(FacebookStoreManager), typeof(DebugViewManager),
			typeof(SHDLoader), typeof(AssetBundleDownloadManager), typeof(LanguagePackManager) })
			Art(Obj(t.Name, null, t));

		Obj("App", null, typeof(App));
		Obj("ConnectivityPollManager", null, typeof(ConnectivityPollManager));
		GameObject.Find("InGameCharacterController").GetComponent<InGameCharacterController>().characterPrefab = Prefab<InGameCharacter>("InGameCharacter");
		GameObject.Find("SocialManager").GetComponent<SocialManager>().anonymousProfilePic = new Texture2D(128, 128);

		// The HD/SHD art switch; no atlas art ships, so it has no atlases to switch.
		GameObject art = Obj("ResolutionSwitchController", null);
		art.SetActive(false);
		art.AddComponent<ResolutionSwitchController>().referenceAtlases = new UIAtlas[0];
		Art(art);
		art.SetActive(true);

		Transform ui = Obj("UI Root", null, typeof(UIRoot)).transform;
		Camera cam = Comp<Camera>("Camera", ui, typeof(UICamera));
		cam.nearClipPlane = -10f;

		// The board: the level launcher builds each level's controller from its prefab under the anchor.
		GameObject graphics = Obj("GameGraphics", ui);
		Transform anchor = Obj("BoardAnchor", graphics.transform).transform;
		Obj("Board", graphics.transform, typeof(BoardView));
		var endless = Obj("EndlessModeManager", ui, typeof(EndlessModeManager), typeof(LevelLauncher));
		var launcher = endless.GetComponent<LevelLauncher>();
		// The round's verdict: both words side by side, their scores compared.
		var compare = Comp<EndlessModeScoreCompareDialog>("EndlessCompare", ui, typeof(UIPanel));
		var em = endless.GetComponent<EndlessModeManager>();
		em.phoenixCompareLettersAnchor = compare.phoenixLettersAnchor = Obj("phoenixLetters", compare.transform).transform;
		em.playerCompareLettersAnchor = compare.playersLettersAnchor = Obj("playerLetters", compare.transform).transform;
		launcher.boardAnchor = anchor;
		launcher.puzzlePrefab = Prefab<TilePuzzleController>("TilePuzzleController", typeof(MovesConstraint));
		launcher.puzzlePrefab.tileHolderPrefab = Prefab<TilePlaceHolder>("TilePlaceHolder", typeof(BoxCollider));
		launcher.puzzlePrefab.bringToBottomPrefabs = new[] { BringToBottom() };
		launcher.placeHolderPrefabs = new PlaceHolder[]
		{
			Prefab<TilePlaceHolder>(nameof(PlaceHolderType.InteractableTile), typeof(BoxCollider)),
			Blocker(),
			Prefab<InvisibleBlockerPlaceHolder>(nameof(PlaceHolderType.InvisibleBlocker), typeof(BoxCollider)),
			Prefab<PassThroughPlaceHolder>(nameof(PlaceHolderType.PassThrough), typeof(BoxCollider)),
		};
		// Each cell prefab is of the type it is named after.
		foreach (PlaceHolder p in launcher.placeHolderPrefabs)
			p._holderType = Enum.Parse<PlaceHolderType>(p.name);
		var tiles = Obj("TilePrefabsManager", null, typeof(TilePrefabsManager)).GetComponent<TilePrefabsManager>();
		// A prefab per colour and mode, named "<colour>_<mode>"; the gem (super bomb) has no colour.
		tiles.prefabs = (from c in Enumerable.Range(0, 6).Cast<TileColor>()
			from m in new[] { (TileMode.Normal, typeof(Tile)), (TileMode.Striped, typeof(StripedTile)), (TileMode.Bomb, typeof(BombTile)) }
			select TilePrefab(c, m.Item1, m.Item2)).Append(TilePrefab(TileColor.Unset, TileMode.SuperBomb, typeof(SuperBombTile))).ToArray();
		var words = Obj("WordInProgress", graphics.transform, typeof(WordInProgressManager)).GetComponent<WordInProgressManager>();
		words.tilePrefab = Prefab<LetterTileInProgress>("LetterTileInProgress");
		words.invalidWordsWarningDialog = Screen("InvalidWordsWarning", ui, typeof(Dialog));
		Close(words.invalidWordsWarningDialog, 2);
		Obj("BoardDoor", graphics.transform, typeof(BoardDoor));
		GameObject processWord = Obj("ProcessWord", graphics.transform, typeof(BoxCollider), typeof(ProcessWordButton));
		// The bar's cancel buttons and a duel's confirm: each sprite lies on its button, whose collider the bar turns off.
		var bar = processWord.GetComponent<ProcessWordButton>();
		bar.cancelOrConfirm = Obj("cancelOrConfirm", processWord.transform);
		bar.cancelOrConfirmOrSend = Obj("cancelOrConfirmOrSend", processWord.transform);
		bar.cancelSprite = Comp<UISprite>("sprite", Button("Cancel", bar.cancelOrConfirm.transform, processWord, "OnCancelWordMsg").transform);
		bar.multiplayerCancelSprite = Comp<UISprite>("sprite", Button("Cancel", bar.cancelOrConfirmOrSend.transform, processWord, "OnCancelWordMsg").transform);
		bar.multiplayerConfirmSprite = Comp<UISprite>("sprite", Button("Confirm", bar.cancelOrConfirmOrSend.transform, processWord, "OnProcessWordMsg").transform);
		// The level tutorials: the speech bubble, the hand and the skip button.
		var bubble = Comp<TutorialSpeechBubble>("SpeechBubble", graphics.transform);
		bubble.continueButton = Button("Continue", bubble.transform, bubble.gameObject, "OnContinueButtonClickedMsg");
		Obj("HandPointer", graphics.transform, typeof(UISprite), typeof(TutorialHandPointer));
		Obj("SkipTutorial", graphics.transform, typeof(BoxCollider), typeof(SkipTutorialButton));
		Tutorials(GameObject.Find("TutorialManager").GetComponent<TutorialManager>(), processWord.transform);
		var hints = Comp<HintDialogsManager>("HintDialogs", ui);
		hints.matchThreeHint = Screen("MatchThreeHint", ui, typeof(Dialog));
		Back("Close", hints.matchThreeHint.transform, 2, hints.matchThreeHint.gameObject, "ClosedByPlayerMsg");
		Close(hints.level66Hint = Screen("Level66Hint", ui, typeof(Dialog)), 2);
		Close(hints.level82Hint = Screen("Level82Hint", ui, typeof(Dialog)), 2);
		// The level's in-game power-ups, a slot each, and the help bar of the one in use.
		var sparkle = Prefab<SpriteParticle>("Sparkle", typeof(UISprite));
		for (int i = 0; i < 4; i++)
		{
			var slot = Comp<InGamePowerUp>("PowerUp" + i, graphics.transform, typeof(BoxCollider));
			slot.powerUpIndex = i;
			slot.tilePlaceHolder = Comp<TilePlaceHolder>("LetterSlot", slot.transform, typeof(BoxCollider));
			slot.letterTilePrefab = (Tile)tiles.prefabs[0];
			slot.attentionHighlight = Obj("attentionHighlight", slot.transform, typeof(TweenAlpha));
			slot.replenishedSparkles = Comp<NGUIParticleSystem>("replenishedSparkles", slot.transform);
			slot.replenishedSparkles.spritePrefab = sparkle;
		}
		Obj("PowerUpHelp", ui, typeof(InGamePowerUpHelp));
		// The joker's letters to pick from.
		Obj("JokerLetters", ui, typeof(ScreenBase), typeof(LetterForJokerSelector)).GetComponent<LetterForJokerSelector>().letterPrefab =
			Prefab<PoolObject>("LetterForJoker", typeof(LetterForJoker), typeof(BoxCollider));
		Transform hud = Obj("Hud", graphics.transform).transform;
		var hudScore = Comp<ScoreObjectiveHudItem>("Score", hud);
		launcher.objectiveHudItems = Hud(hud);
		// The texts posted for the player over the board: pooled labels that animate in and out, the
		// round's from the left of the screen, a score rising where it was made.
		Wired<GameTextSpawner>("GameTexts", ui, s =>
		{
			s.encouragementPrefab = Prefab<PoolObject>("Encouragement", typeof(UILabel), typeof(EncouragementAnimation));
			var fromLeft = Prefab<EncouragementAnimation>("EncouragementFromLeft", typeof(UILabel), typeof(PoolObject));
			(fromLeft.startPos, fromLeft.startScale, fromLeft.endPos) = (new Vector3(-720f, 0f), 1f, new Vector3(720f, 0f));
			s.encouragementFromLeftPrefab = fromLeft.GetComponent<PoolObject>();
			var score = Prefab<EncouragementAnimation>("ScoreText", typeof(UILabel), typeof(PoolObject));
			(score.delay, score.idleTime, score.endPos) = (0f, 0.5f, new Vector3(0f, 100f));
			s.scorePrefab = score.GetComponent<PoolObject>();
		});
		// The duel: the opponent's banner and race on the heads-up display, the anagram to decipher.
		var duel = GameObject.Find("MultiplayerManager").GetComponent<MultiplayerManager>();
		duel.multiplayerStateHUD = Comp<MultiplayerStateHUD>("MultiplayerHud", graphics.transform);
		duel.phoenixAvatar = new Texture2D(128, 128);
		duel.hudItems = launcher.objectiveHudItems;
		duel.scoreHudItem = hud.Find("Score").GetComponent<ScoreObjectiveHudItem>();
		var anagram = Comp<AnagramUI>("Anagram", graphics.transform, typeof(ScreenBase));
		anagram.boardDoor = GameObject.Find("BoardDoor").GetComponent<BoardDoor>();
		em.boardDoor = anagram.boardDoor;
		em.backgroundSelector = Comp<LevelBackgroundSelector>("Background", graphics.transform);
		em.backgroundSelector.backgrounds = Enumerable.Range(0, 3).Select(i => Obj("background" + i, em.backgroundSelector.transform)).ToArray();
		anagram.anagramLetterTilePrefab = Prefab<AnagramLetterTile>("AnagramLetter", typeof(BoxCollider));
		Comp<AnagramTimedPass>("Pass", anagram.transform, typeof(UISprite), typeof(BoxCollider)).anagramUI = anagram;
		var unlock = Comp<UnlockAnagramPowerUp>("UnlockAnagram", anagram.transform, typeof(BoxCollider));
		unlock.anagramUI = anagram;
		anagram.unlockAnagramPowerUp = unlock.gameObject;
		DecipherTutorial.Instance.decipherWordPowerup = unlock.transform;
		launcher.objectivesReminder = Comp<ObjectivesReminder>("ObjectivesReminder", graphics.transform);
		launcher.objectivesReminder.objectiveSummaryScore = Comp<ObjectiveSummaryScore>("Score", launcher.objectivesReminder.transform);
		launcher.objectivesReminder.objectiveSummaries = Rows<ObjectiveSummaryItem>(launcher.objectivesReminder.transform);
		var pre = Obj("PrePooler", null, typeof(PrePooler)).GetComponent<PrePooler>();
		pre.prePools = tiles.prefabs.Where((p, i) => i % 3 == 0).Select(p => new PrePooler.PrePoolInfo { prefab = p, quantity = 1 }).ToArray();

		// The screens MenuManager shows.
		var menu = Obj("MenuManager", null, typeof(MenuManager), typeof(VersionChecker), typeof(MapViewManager)).GetComponent<MenuManager>();
		menu.mainMenuScreen = Obj("MainMenu", ui);
		Back("PauseButton", hud, 1, menu.gameObject, "OnPauseButtonClickedMsg").AddComponent<PauseButton>();
		menu.gameGraphics = graphics;
		menu.settingsScreen = Screen("Settings", ui, typeof(SettingsDialog));
		var settings = menu.settingsScreen.GetComponent<SettingsDialog>();
		settings.languages = Comp<UIPopupList>("Language", settings.transform, typeof(BoxCollider));
		settings.languages.items.AddRange(new[] { "English", "French", "Italian", "German", "Spanish", "Portuguese", "Russian" });
		settings.languages.onChange.Add(new EventDelegate(settings.ChangeLanguageMsg));
		Obj("Sound", settings.transform, typeof(BoxCollider), typeof(SoundToggle));
		menu.facebookRequestsScreen = Screen("FacebookRequests", ui);
		menu.levelInfoScreen = Screen("LevelInfo", ui, typeof(Dialog), typeof(LevelInfo));
		menu.levelInfoScreen.GetComponent<LevelInfo>().objectives = Rows<ObjectiveSummaryItem>(menu.levelInfoScreen.transform);
		Back("Close", menu.levelInfoScreen.transform, 2, menu.levelInfoScreen.gameObject, "ClosedByPlayerMsg");
		// The game-start power-ups on offer, picked before Play.
		var gem = Comp<GameStartPowerUp>("Gem", menu.levelInfoScreen.transform, typeof(BoxCollider));
		gem.inventoryItem = TypocalyptoInventoryItem.beginWithGem;
		GameObject.Find("AdsManager").GetComponent<AdsManager>().beginWithGemPowerUp = gem;
		Comp<GameStartPowerUp>("Bomb", menu.levelInfoScreen.transform, typeof(BoxCollider)).inventoryItem = TypocalyptoInventoryItem.beginWithBomb;
		Comp<GameStartPowerUp>("MovesOrBlockers", menu.levelInfoScreen.transform, typeof(BoxCollider), typeof(GameStartPowerUpAdditionalMovesOrRemoveBlockers)).unlockAtLevelNumber = 2;
		// Its tutorial, on the level where one unlocks.
		var infoTutorial = Comp<LevelInfoTutorial>("LevelInfoTutorial", ui);
		infoTutorial.levelInfo = menu.levelInfoScreen.gameObject;
		infoTutorial.powerUps = menu.levelInfoScreen.GetComponentsInChildren<GameStartPowerUp>(true);
		infoTutorial.beginWithGemPowerUp = infoTutorial.powerUps[0];
		infoTutorial.beginWithBombPowerUp = infoTutorial.powerUps[1];
		infoTutorial.beginWithRemoveBlockersOrExtraMovesPowerUp = infoTutorial.powerUps[2];
		infoTutorial.highlighter = Comp<UIElementTransition>("highlighter", infoTutorial.transform);
		infoTutorial.speechBubble = Comp<LevelInfoTutorialSpeechBubble>("SpeechBubble", infoTutorial.transform);
		infoTutorial.speechBubble.continueButton = Button("Continue", infoTutorial.speechBubble.transform, infoTutorial.gameObject, "OnClickedContinueButtonMsg");
		menu.pausedScreen = Screen("Paused", ui, typeof(Dialog), typeof(PauseMenu));
		var pause = menu.pausedScreen.GetComponent<PauseMenu>();
		// The counters are read from the game's heads-up display.
		pause.objectiveHudItems = launcher.objectiveHudItems;
		pause.objectiveSummaries = Rows<ObjectiveSummaryItem>(pause.transform);
		pause.objectiveScoreHudItem = hudScore;
		pause.objectiveSummaryScore = Comp<ObjectiveSummaryScore>("Score", pause.transform);
		var resume = Back("Resume", pause.transform, 2, menu.gameObject, "OnContinueButtonClickedMsg").AddComponent<UIButtonMessage>();
		resume.target = pause.gameObject;
		resume.functionName = "OnResumePlayingButtonMsg";
		menu.gameOverScreen = Screen("GameOver", ui, typeof(GameOverSummary));
		menu.gameOverScreen.GetComponent<GameOverSummary>().objectives = Rows<ObjectiveGameOverItem>(menu.gameOverScreen.transform);
		Close(menu.gameOverScreen, 2, "OnCloseClickedMsg");
		// A duel's summary: both sides' score and objectives, and the duel offer to collect on the map.
		var summary = menu.gameOverScreen.GetComponent<GameOverSummary>();
		summary.multiplayerObjectivesSection = Obj("DuelObjectives", summary.transform);
		summary.multiplayerObjectives = Rows<MultiplayerObjectiveGameOverItem>(summary.multiplayerObjectivesSection.transform);
		summary.character = Comp<Character>("character", summary.multiplayerObjectivesSection.transform);
		summary.opponentCharacter = Comp<Character>("opponentCharacter", summary.multiplayerObjectivesSection.transform);
		summary.multiplayerScoreObjective = Obj("DuelScore", summary.multiplayerObjectivesSection.transform, typeof(MultiplayerScoreObjectiveGameOverItem));
		summary.multiplayerCollectSpecialOfferDialog = Wired<MultiplayerCollectSpecialOfferDialog>("CollectDuelOffer", ui, c => c.gameObject.AddComponent<ScreenBase>());
		menu.gameOverScreen.GetComponent<GameOverSummary>().openChestDialog = Chest(ui);
		// The weekly challenge: its dialog (the prize chest once the target is reached) and its in-game counter.
		var weekly = Screen("WeeklyChallenge", ui, typeof(Dialog), typeof(WeeklyChallengeDialog)).GetComponent<WeeklyChallengeDialog>();
		weekly.chestDialog = summary.openChestDialog;
		weekly.character = Comp<CharacterMaskSetter>("character", weekly.transform);
		weekly.prizesDialog = Screen("WeeklyPrizes", ui, typeof(Dialog), typeof(WeeklyChallengePrizesDialog));
		weekly.prizesDialog.GetComponent<WeeklyChallengePrizesDialog>().character = Comp<CharacterMaskSetter>("character", weekly.prizesDialog.transform);
		Back("Close", weekly.transform, 2, weekly.gameObject, "OnCloseButtonMsg");
		_weeklyDialog = weekly.GetComponent<ScreenBase>();
		Wired<WeeklyChallengeInGameState>("WeeklyInGame", graphics.transform, w => w.graphics = Comp<ScreenBase>("graphics", w.transform).gameObject);
		menu.noMoreLivesDialog = Screen("NoMoreLives", ui, typeof(Dialog), typeof(NoMoreLivesDialog));
		Close(menu.noMoreLivesDialog, 3);
		// The character an island's first win unlocks; its Close goes on to the map.
		menu.charactersDialog = Wired<CharactersDialog>("Characters", ui, c =>
		{
			c.gameObject.AddComponent<ScreenBase>();
			c.gameObject.AddComponent<Dialog>();
			c.character = Comp<CharacterMaskSetter>("character", c.transform);
			Close(c, 3, "OnCloseClickedMsg");
		}).GetComponent<ScreenBase>();
		menu.useSHDDialog = Screen("UseSHD", ui);
		menu.selectOpponentDialog = Screen("SelectOpponent", ui, typeof(SelectOpponentList)).GetComponent<SelectOpponentList>();
		menu.selectOpponentDialog.friendItemPrefab = Prefab<FriendMultiplayerItem>("FriendMultiplayerItem", typeof(BoxCollider), typeof(UIDragScrollView));
		// While the duel connects, and a friend's challenge with its answers.
		Close(Comp<ScreenBase>("OperationInProgress", ui, typeof(OperationInProgressDialog)), 3, "OnCloseClickedButtonMsg");
		var challenge = Dlg<ChallengeDialog>("Challenge", ui);
		Also(Button("Accept", challenge.transform, duel.gameObject, "OnChallengeAcceptedMsg"), challenge.gameObject, "ClosedByPlayerMsg");
		Also(Close(challenge, 3), duel.gameObject, "OnChallengeRejectedMsg");
		menu.selectOpponentDialog.specialOfferDialog = Screen("DuelOffer", ui, typeof(MultiplayerSpecialOfferDialog)).GetComponent<MultiplayerSpecialOfferDialog>();
		Back("Close", menu.selectOpponentDialog.specialOfferDialog.transform, 3, menu.selectOpponentDialog.specialOfferDialog.gameObject, "OnCloseMsg");
		duel.allowPowerupsToggle = Comp<UIToggle>("AllowPowerups", menu.levelInfoScreen.transform, typeof(BoxCollider));
		var modal = Screen("ModalDialog", ui, typeof(ModalDialog)).GetComponent<ModalDialog>();
		modal.cancelButton = Back("Cancel", modal.transform, 5, modal.gameObject, "OnCancelClickedMsg");
		Close(Screen("OfferToContinue", ui, typeof(Dialog), typeof(OfferToContinuePlayingDialog)), 2, "RejectedOffer");
		CoinShop(ui);
		var buy = Screen("NeedsToBuyPowerUp", ui, typeof(Dialog), typeof(NeedsToBuyPowerUpDialog)).GetComponent<NeedsToBuyPowerUpDialog>();
		buy.wathcAdButton = Comp<WatchAdForInGamePowerUpButton>("WatchAd", buy.transform, typeof(BoxCollider));
		Close(buy, 2, "OnCloseClickedMsg");
		var sale = Screen("SaleOffer", ui, typeof(Dialog), typeof(SaleOfferDialog)).GetComponent<SaleOfferDialog>();
		sale.bundle = Comp<BuyBundleItem>("Bundle", sale.transform, typeof(BoxCollider));
		sale.bundle.dialog = sale.GetComponent<Dialog>();
		Also(Close(sale, 2), sale.gameObject, "OnClosedButtonMsg");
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
		Array.ForEach(dailies.dailyDialogs, d => Close(d, 2));
		foreach (Type t in new[] { typeof(FreePowerUpForRetentionDialog), typeof(FollowUsDialog), typeof(RegisterEmailDialog), typeof(FacebookCommentBanner),
			typeof(LeaderboardActionsPopup), typeof(ShareLongestWordsDialog), typeof(ShareScreenshotDialog) })
			if (Dlg(t.Name.Replace("Dialog", ""), ui, t) is FreePowerUpForRetentionDialog retention)
				retention.character = Comp<Character>("character", retention.transform);
		// The follow-us dialog's like and follow buttons, each paying its coins once.
		foreach (SocialIncentiveReward r in new[] { SocialIncentiveReward.LikeFacebookPage, SocialIncentiveReward.FollowTwitterPage })
			Comp<OnClickGiveReward>(r.ToString(), ui.Find("FollowUs"), typeof(BoxCollider)).type = r;
		// The e-mail field the player types into, showing the placeholder address until then.
		var email = ui.Find("RegisterEmail").GetComponent<RegisterEmailDialog>();
		email.emailField = Comp<UILabel>("emailField", email.transform, typeof(UIInput));
		email.emailField.GetComponent<UIInput>().label = email.emailField;
		email.emailField.text = RegisterEmailDialog.DEFAULT_EMAIL;
		Dlg<ReportInvalidWordsDialog>("ReportInvalidWords", ui).invalidWordItemPrefab = Prefab<InvalidWordItem>("InvalidWordItem", typeof(UIDragScrollView));
		foreach (var friends in new SelectableFriendsRowDialogBase[] { summary.friendsBeatenDialog = Dlg<FriendsBeatenDialog>("FriendsBeaten", ui), Dlg<FriendsJoinedDialog>("FriendsJoined", ui) })
			friends.friendItemPrefab = Prefab<SelectableFriendItem>("SelectableFriendItem", typeof(UIDragScrollView));
		var rate = Comp<RateGameManager>("RateGameManager", null);
		rate.likeGameDialog = Screen("LikeGame", ui, typeof(Dialog));
		rate.rateGameDialog = Screen("RateGame", ui, typeof(Dialog));
		Also(Close(rate.likeGameDialog, 2), rate.gameObject, "OnClosedLikeGameDialogMsg");
		Also(Close(rate.rateGameDialog, 3), rate.gameObject, "OnClosedRateGameDialogMsg");
		var review = Comp<ReviewInvalidWordsButton>("ReviewInvalidWords", menu.mainMenuScreen.transform, typeof(BoxCollider));
		review.count = Comp<LabelWithScalingBackground>("count", review.transform);
		Obj("Achievements", menu.mainMenuScreen.transform, typeof(BoxCollider), typeof(AchievementsButton));
		Obj("LoginOrGuest", menu.mainMenuScreen.transform, typeof(LoginToFacebookOrPlayAsGuestDialog));
		var map = menu.GetComponent<MapViewManager>();
		map.pinchPan = Comp<PinchPan>("PinchPan", ui);
		map.pinchPan.pivot = Obj("Pivot", map.pinchPan.transform).transform;
		map.closeButton = Screen("MapCloseButton", ui);
		Back("Back", map.closeButton.transform, 1, menu.gameObject, "OnBackButtonClickedMsg");
		foreach (Transform root in new[] { ui, menu.transform })
			Art(root.gameObject);
		// Indicators the game only toggles start hidden.
		foreach (GameObject shown in new[] { duel.multiplayerStateHUD.connectionError, map.syncProgressIndicator, map.syncErrorIndicator })
			shown.SetActive(false);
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

	// A blocker shows its tiers left on a child label.
	static BlockerPlaceHolder Blocker()
	{
		var blocker = Prefab<BlockerPlaceHolder>(nameof(PlaceHolderType.Blocker), typeof(BoxCollider));
		Obj("tiersLeft", blocker.transform, typeof(UILabel));
		return blocker;
	}

	// A button sending its message to the target.
	static GameObject Button(string name, Transform parent, GameObject target, string message) =>
		Also(Obj(name, parent, typeof(BoxCollider)), target, message);

	// The button also sends that message to that target on the same click.
	static GameObject Also(GameObject button, GameObject target, string message)
	{
		var send = button.AddComponent<UIButtonMessage>();
		send.target = target;
		send.functionName = message;
		return button;
	}

	// A dialog's close button, which the back key clicks too (see Back).
	static GameObject Close(Component dialog, float layer, string message = "ClosedByPlayerMsg") =>
		Back("Close", dialog.transform, layer, dialog.gameObject, message);

	// A button the Android back key clicks when it is the nearest (higher layers lie nearer the camera).
	static GameObject Back(string name, Transform parent, float layer, GameObject target, string message)
	{
		GameObject go = Button(name, parent, target, message);
		go.AddComponent<AndroidBackButton>();
		go.transform.localPosition = new Vector3(0f, 0f, -layer);
		return go;
	}

	static GridVector[] Cells(params string[] names) => names.Select(n => new GridVector(n[0] - 'a', n[1] - '1')).ToArray();

	// A level tutorial: its steps, and the letters its first matches turn into.
	static LevelTutorial Tutorial(string letters, params TutorialStep[] steps) => new LevelTutorial
	{
		steps = steps,
		startWithTiles = new TilePositionAndType[0],
		mustHavePowerUps = new TypocalyptoInventoryItem[0],
		characterBufferOverrides = new[] { new LevelTutorial.CharactersBufferOverride { language = "English", buffer = letters } },
	};

	static TutorialStep Message(string key) =>
		new TutorialStep { textKey = key, actionType = TutorialStep.ActionType.MessageOnly, enableContinueButton = true };

	// Level 2's tutorial: swap g2 left for three blues in row 2, spell the letters they turn into,
	// press the word button, then read on. From level 11 the tip to ask friends for help.
	static void Tutorials(TutorialManager manager, Transform processWord)
	{
		manager.tutorials = new[] { Tutorial("cat",
			new TutorialStep { textKey = "tutorial.swap", actionType = TutorialStep.ActionType.Swipe, swipeFrom = Cells("g2")[0], swipeTo = Cells("f2")[0],
				highlightTiles = Cells("d2", "e2", "f2", "g2"), handPosition = TutorialStep.HandPosition.FromBottomRight },
			new TutorialStep { textKey = "tutorial.spell", actionType = TutorialStep.ActionType.SelectLetters, exactWord = "cat", highlightTiles = Cells("d2", "e2", "f2") },
			new TutorialStep { textKey = "tutorial.process", actionType = TutorialStep.ActionType.PointToGameObject, toBePointed = processWord },
			Message("tutorial.objectives")) };
		manager.tutorials[0].levelIndex = 1;
		manager.askForHelpFromFriendsTutorial = Tutorial("", Message("tutorial.askFriendsForHelp"));
	}

	// A component whose Awake or OnEnable reads its references: added while its object is inactive,
	// wired, then woken as a loaded scene would.
	static T Wired<T>(string name, Transform parent, Action<T> wire) where T : Component
	{
		GameObject go = Obj(name, parent);
		go.SetActive(false);
		T c = go.AddComponent<T>();
		wire(c);
		Art(go);
		go.SetActive(true);
		return c;
	}

	static PoolObject TilePrefab(TileColor color, TileMode mode, Type type)
	{
		Tile tile = Prefab<Tile>(color + "_" + mode, type);
		tile.tileColor = color;
		tile.tileMode = mode;
		// Special tiles fire when matched instead of turning into letters.
		tile.canSwitchToLetter = mode == TileMode.Normal;
		// A golden letter's shimmer.
		tile.goldLetterTileShimmer.AddComponent<UISpriteAnimation>();
		return tile;
	}

	// A bring-to-bottom tile: its character rides down in the prop and opens its door.
	static BringToBottomTile BringToBottom()
	{
		var tile = (BringToBottomTile)TilePrefab(TileColor.Unset, TileMode.BringToBottom, typeof(BringToBottomTile));
		tile.character = Comp<Character>("character", tile.transform);
		tile.animationPropPrefab = Prefab<PoolObject>("BringToBottomAnimationProp", typeof(BringToBottomAnimationProp));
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
			// An icon for each colour, indexed by the objective's colour.
			row.streamTileIcons = Enumerable.Range(0, 6).Select(c => Obj("stream" + (TileColor)c, row.transform)).ToArray();
			row.bombTileIcons = Enumerable.Range(0, 6).Select(c => Obj("bomb" + (TileColor)c, row.transform)).ToArray();
			return row;
		}).ToArray();

	// A screen starts hidden, or active when its own code listens from Awake and hides it.
	static ScreenBase Screen(string name, Transform parent, params Type[] more)
	{
		ScreenBase screen = Comp<ScreenBase>(name, parent, more);
		screen.gameObject.SetActive(more.Intersect(HideThemselves).Any());
		return screen;
	}

	static readonly Type[] HideThemselves = { typeof(LevelInfo), typeof(GameOverSummary), typeof(ModalDialog), typeof(OfferToContinuePlayingDialog), typeof(InfoBar),
		typeof(NeedsMoreVirtualCurrencyDialog), typeof(NeedsToBuyPowerUpDialog), typeof(SaleOfferDialog) };

	// The coin shop, a pack for each coin product, and the store console's listing of the game's
	// products: each coin pack at its price, its discounted forms that much cheaper.
	static void CoinShop(Transform ui)
	{
		Store.Clear();
		foreach (TypocalyptoProduct p in Enum.GetValues(typeof(TypocalyptoProduct)))
		{
			string[] parts = p.ToString().Split('_');
			if (parts.Length < 2 || !int.TryParse(parts[1], out int n))
				continue;
			decimal price = Math.Round(PackPrices[n - 1] * (parts.Length > 2 ? 100 - int.Parse(parts[2].Substring(8)) : 100) / 100, 2);
			Store.List(new Product { productId = p.ToString(), title = p.ToString(), price = "$" + price.ToString(CultureInfo.InvariantCulture), priceDecimal = price, currencyCode = "USD" });
		}
		Obj("GenericStoreManager", null, typeof(GenericStoreManager<TypocalyptoProduct>));
		var shop = Screen("CoinShop", ui, typeof(Dialog), typeof(NeedsMoreVirtualCurrencyDialog)).GetComponent<NeedsMoreVirtualCurrencyDialog>();
		shop.packs = Enumerable.Range(1, PackPrices.Length).Select(n =>
		{
			var pack = Comp<VirtualCurrencyPack>("Pack" + n, shop.transform, typeof(BoxCollider), typeof(DisableButtonOnClick));
			pack.product = Enum.Parse<TypocalyptoProduct>("coins_" + n);
			pack.dialog = shop.GetComponent<Dialog>();
			pack.buttonCollider = pack.GetComponent<BoxCollider>();
			pack.disableButtonOnClick = pack.GetComponent<DisableButtonOnClick>();
			return pack;
		}).ToArray();
		Close(shop, 4);
	}

	static readonly decimal[] PackPrices = { 0.99m, 1.99m, 4.99m, 9.99m, 19.99m, 49.99m };

	// The chest dialog: the carousel's four prize slots side by side, the fourth out of view.
	static OpenChestDialog Chest(Transform ui)
	{
		var chest = Screen("OpenChest", ui, typeof(Dialog), typeof(OpenChestDialog), typeof(ChestPrizesScrollAnimation), typeof(OpenChestAnimation));
		var scroll = chest.GetComponent<ChestPrizesScrollAnimation>();
		ChestPrize[] prizes = Enumerable.Range(0, 4).Select(i => Comp<ChestPrize>("Prize" + i, chest.transform)).ToArray();
		for (int i = 0; i < 4; i++)
			prizes[i].transform.localPosition = new Vector3((i - 1) * 300, 0);
		(scroll.prize0, scroll.prize1, scroll.prize2, scroll.prize3) = (prizes[0], prizes[1], prizes[2], prizes[3]);
		// The chest's look for each kind, and its close button, shown once the prize is picked.
		var dialog = chest.GetComponent<OpenChestDialog>();
		(dialog.bronzeMaterial, dialog.silverMaterial, dialog.goldMaterial) = (new Material { name = "bronze" }, new Material { name = "silver" }, new Material { name = "gold" });
		dialog.buttons = new[] { Also(Close(chest, 4, "OnChestClosedMsg"), chest.gameObject, "ClosedByPlayerMsg") };
		return dialog;
	}

	// A node for each shipped level (src/Resources/level_<n>.bytes), five to an island.
	static void BuildMap()
	{
		var view = Obj("Map1", null, typeof(CurrentMapViewManager)).GetComponent<CurrentMapViewManager>();
		view.currentLevelGlowTransform = Obj("CurrentLevelGlow", view.transform, typeof(FadeWidgetsController)).transform;
		view.avatarPrefab = Prefab<AvatarRepresentation>("Avatar");
		view.workInProgressNode = Comp<WorkInProgressClick>("WorkInProgress", view.transform);
		// The offers' buttons with their countdowns; each hides itself when its offer is not running.
		Comp<ViewSaleOfferButton>("SaleOfferButton", view.transform, typeof(BoxCollider));
		Comp<FreeHeartsButton>("FreeHeartsButton", view.transform);
		Obj("Atlas", view.transform, typeof(AtlasTextureManager));
		int levels = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), "level_*.bytes").Length;
		view.islandSelectors = Enumerable.Range(1, (levels + 4) / 5).Select(i =>
		{
			IslandSelector island = Comp<IslandSelector>("Selector" + i, view.transform);
			island.nodesCluster = Comp<NodesCluster>("Island" + i, view.transform);
			return island;
		}).ToArray();
		var nodes = Enumerable.Range(0, levels).Select(n => Comp<LevelNode>("Node" + (n + 1), view.islandSelectors[n / 5].nodesCluster.transform)).ToList();
		// What the HUD shows and its tap target lie under graphics, hidden once the week is won.
		Wired<WeeklyChallengeMapState>("WeeklyChallengeHud", view.transform, w =>
		{
			w.weeklyChallengeDialog = _weeklyDialog;
			Transform graphics = (w.graphics = Obj("graphics", w.transform)).transform;
			w.character = Comp<CharacterMaskSetter>("character", graphics);
			(w.letter, w.counter, w.timeLeft) = (Comp<UILabel>("letter", graphics), Comp<UILabel>("counter", graphics), Comp<UILabel>("timeLeft", graphics));
			w.checkmark = Obj("checkmark", graphics);
			Button("button", graphics, w.gameObject, "OnClick");
		});
		Art(view.gameObject);
		nodes.ForEach(n => Array.ForEach(n.stars, s => s.SetActive(false)));
	}
}
