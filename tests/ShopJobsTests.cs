using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using UnityEngine;
using Xunit;

// Jobs 8, 9, 10, 11 and 17 of JOBS.md from the start's scene: lives, the coin shop and what coins
// buy, the continue offer, chests and ads; then the rules they rest on. The player starts with 20
// coins, 5 lives and one of each game-start power-up.
public class ShopJobsTests : GameTest
{

	static GenericInventoryManager<TypocalyptoInventoryItem> Inventory => GenericInventoryManager<TypocalyptoInventoryItem>.Instance;
	static int Count(TypocalyptoInventoryItem item) => Inventory.GetItemCount(item);
	static int Cost(TypocalyptoInventoryItem item, int stack) => GameplaySettings.Instance.GetPowerUpSetting(item).cost * stack;
	static string Ends => Mixpanel.GetTimeStampInUtc(DateTime.UtcNow.AddDays(1));

	static void RunIAPOffer(string bundles, string mappings = "coins_1,coins_2,coins_3,coins_4,coins_5,coins_6") =>
		LeanplumWrapper.Instance.IAPOffers.ParseFromLeanplum(new Dictionary<string, object>
		{
			{ "isEnabled", true }, { "ends", Ends }, { "bundles", bundles }, { "iapsMappings", mappings },
		});

	[Fact]
	public void ALevelTakesALifeAndOutOfLivesTheDialogSellsAStackForCoins()
	{
		Boot();
		Play(ToLevel1);
		Assert.Equal(4, LiveManager.Instance.Lives);
		Play("MenuManager OnPauseButtonClickedMsg", "wait 1", "Paused OnGoToMapButtonMsg", "wait 1", "ModalDialog OnOkClickedMsg", "wait 5");
		for (int i = 0; i < 4; i++)
			LiveManager.Instance.ConsumeLife();

		Play("Node1 OnClick", "wait 1", "LevelInfo OnPlayClickedMsg", "wait 1");

		Assert.True(Shown("NoMoreLives"));
		Assert.Equal(MenuManager.MenuState.ViewingMap, MenuManager.Instance.CurrentState);
		int stack = LeanplumWrapper.Instance.LivesStackSize, price = Cost(TypocalyptoInventoryItem.lives, stack);
		VirtualCurrency.IncrementBy(price);

		Play("NoMoreLives OnBuyClickedMsg", "wait 2");

		Assert.False(Shown("NoMoreLives"));
		Assert.Equal(20, VirtualCurrency.Amount);
		Assert.Equal(MenuManager.MenuState.Playing, MenuManager.Instance.CurrentState);
		Assert.Equal(stack - 1, LiveManager.Instance.Lives);
	}

	// The gem costs more than the player has: the shop opens; an unpaid pack credits nothing, a paid
	// one its coins and bundled jokers, once; then the gem is bought. A paying player sees no
	// interstitials any more.
	[Fact]
	public void ShortOfCoinsTheShopSellsAPackOnlyWhenPaidAndThenThePowerUpIsBought()
	{
		Boot();
		Play(ToMap);
		RunIAPOffer("coins_3_2_joker");
		Inventory.AddToItem(TypocalyptoInventoryItem.beginWithGem, -1);
		int jokers = Count(TypocalyptoInventoryItem.joker);
		Play("Node1 OnClick", "wait 1", "LevelInfo/Gem OnClick", "wait 1", "NeedsToBuyPowerUp OnBuyClickedMsg", "wait 1");
		Assert.True(Shown("CoinShop/Pack3/bundle"));
		Assert.Equal("$4.99", Text("CoinShop/Pack3/priceLabel"));

		Play("CoinShop/Pack3 OnBuyClickedMsg", "wait 1");
		Assert.True(Shown("CoinShop"));
		Assert.Equal(20, VirtualCurrency.Amount);
		Assert.True(AdsManager.AreInterstitialAdsEnabled);

		Store.AnswerPaidForTests = true;
		Play("CoinShop/Pack3 OnBuyClickedMsg", "wait 2");
		Assert.False(Shown("CoinShop"));
		Assert.Equal(620, VirtualCurrency.Amount);
		Assert.Equal(jokers + 2, Count(TypocalyptoInventoryItem.joker));
		Assert.False(AdsManager.AreInterstitialAdsEnabled);

		Play("ModalDialog OnOkClickedMsg", "wait 1");
		int stack = LeanplumWrapper.Instance.PowerUpStackSize;
		Assert.Equal(620 - Cost(TypocalyptoInventoryItem.beginWithGem, stack), VirtualCurrency.Amount);
		Assert.Equal(stack, Count(TypocalyptoInventoryItem.beginWithGem));
		Assert.Equal(jokers + 2, Count(TypocalyptoInventoryItem.joker));
		Store.Clear();
	}

	// A running sale opens its dialog when the map shows; its bundle is bought for coins.
	[Fact]
	public void ASaleOfferSellsItsBundleForCoins()
	{
		Boot();
		Play("wait 6");
		LeanplumWrapper.Instance.SaleOffer.ParseFromLeanplum(new Dictionary<string, object>
		{
			{ "items", "joker,findLongestWord" }, { "itemCounts", "3,2" }, { "price", 15 }, { "ends", Ends }, { "durationHours", 24 },
		});
		int jokers = Count(TypocalyptoInventoryItem.joker), longest = Count(TypocalyptoInventoryItem.findLongestWord);

		Play("MenuManager OnMainMenuPlayButtonClickedMsg", "wait 2");
		Assert.True(Shown("SaleOffer"));
		Assert.True(Shown("SaleOfferButton"));
		Assert.Equal("15", Text("SaleOffer/Bundle/priceLabel"));

		Play("SaleOffer/Bundle OnBuyClickedMsg", "wait 1");
		Assert.False(Shown("SaleOffer"));
		Assert.Equal(5, VirtualCurrency.Amount);
		Assert.Equal(jokers + 3, Count(TypocalyptoInventoryItem.joker));
		Assert.Equal(longest + 2, Count(TypocalyptoInventoryItem.findLongestWord));
	}

	// The Facebook store creates its payment on the payments server first; offline, nothing is
	// paid or credited.
	[Fact]
	public void AFacebookPurchaseEndsUnpaidAtThePaymentsServer()
	{
		Boot();
		Play(ToMap);
		FacebookHelper.Instance.LogIn();
		Play("wait 2");
		int paid = 0;
		NotificationCenter.AddListener(note => paid++, NotificationType.PurchaseSuccessful);

		FacebookStoreManager.Instance.Purchase("coins", 100);
		Play("wait 2");

		Assert.Contains(WWW.Requests, r => r.url.EndsWith("CreatePayment.php"));
		Assert.Equal(0, paid);
		Assert.Equal(20, VirtualCurrency.Amount);
	}

	[Fact]
	public void OutOfMovesTheOfferSellsExtraMovesForCoinsAndPlayGoesOn()
	{
		Boot();
		Play(ToLevel1);
		VirtualCurrency.IncrementBy(GameplaySettings.Instance.continueGameOfferPrice);
		MovesConstraint.Instance.SetMovesLeftForRestoringLevel(1);

		Play("drag f7 0 -40", "wait 3");
		Assert.True(Shown("OfferToContinue"));
		Assert.Equal("Get 5 more moves for 90 coins?", Text("OfferToContinue/label"));

		Play("OfferToContinue OnAcceptedOfferMsg", "wait 3");
		Assert.False(Shown("OfferToContinue"));
		Assert.Equal(20, VirtualCurrency.Amount);
		Assert.Equal(GameplaySettings.Instance.continueGameExtraMoves, MovesConstraint.Instance.MovesLeft);
		Assert.Equal(MenuManager.MenuState.Playing, MenuManager.Instance.CurrentState);
	}

	// Every kind of chest adds one prize of its loot table to the inventory and shows its buttons.
	[Fact]
	public void EachChestAddsAPrizeOfItsLootToTheInventory()
	{
		Boot();
		Play(ToMap);
		OpenChestDialog chest = MenuManager.Instance.gameOverScreen.GetComponent<GameOverSummary>().openChestDialog;
		var items = Enum.GetValues<TypocalyptoInventoryItem>();
		foreach (ChestType type in Enum.GetValues<ChestType>())
		{
			int[] before = items.Select(Count).ToArray();

			chest.Show(type);
			Play("wait 10");

			var won = items.Select((item, i) => (item, count: Count(item) - before[i])).Where(p => p.count != 0).ToArray();
			Assert.Single(won);
			Assert.Contains(GameplaySettings.Instance.GetChestLoot(type), l => l.prize.item == won[0].item && l.prize.count == won[0].count);
			Assert.True(chest.buttons.All(b => b.activeSelf));
			Play("OpenChest OnChestClosedMsg", "wait 1");
		}
	}

	[Fact]
	public void VideosRewardALifeAndABoostAndTheOfferwallCreditsCoins()
	{
		Boot();
		Play(ToMap);
		LiveManager.Instance.ConsumeLife();

		Play("AdsManager OnWatchAdForLifeMsg", "wait 1", "AdsManager OnWatchAdForBoostMsg", "wait 1");
		Assert.Equal(5, LiveManager.Instance.Lives);
		Assert.Equal(1, AdsManager.OptInAdsForLifeViewedToday);
		Assert.Equal(2, Count(TypocalyptoInventoryItem.beginWithGem));

		Supersonic.Agent.AddOfferwallCredits(50);
		Play("AdsManager OnShowOfferWallButtonMsg", "wait 2");
		Assert.Equal(70, VirtualCurrency.Amount);
		Assert.True(Shown("ModalDialog"));
	}

	// A player past the first levels and session, on every second win, sees an interstitial on
	// the map after the win.
	[Fact]
	public void AfterAWinTheMapShowsAnInterstitial()
	{
		Boot();
		Play(ToLevel1);
		AVPrefs.SetInt("numOfLevelsCompleted", 4);
		AVPrefs.SetInt("session_id", 2);
		StatsManager.TotalWins = 1;
		int shown = 0;
		SupersonicEvents.onInterstitialShowSuccessEvent += () => shown++;

		Play("drag f7 0 -40", "wait 3", "a3 OnPress true", "a2 OnPress true", "c1 OnPress true", "ProcessWord OnProcessWordMsg", "wait 3",
			"e6 OnPress true", "d6 OnPress true", "h5 OnPress true", "ProcessWord OnProcessWordMsg", "wait 30");
		Assert.Equal(0, shown);
		Play("GameOver OnNextClickedMsg", "wait 5");

		Assert.Equal(MenuManager.MenuState.ViewingMap, MenuManager.Instance.CurrentState);
		Assert.Equal(1, shown);
	}

	// A power-up the videos may pay for: the buy dialog offers a video until the 20-minute cap.
	[Fact]
	public void TheBuyDialogOffersAVideoForAPowerUpOnlyWithinTheCap()
	{
		Boot();
		Play(ToMap);
		int jokers = Count(TypocalyptoInventoryItem.joker);
		NotificationCenter.Post(NotificationType.NeedsToBuyPowerUpPack, TypocalyptoInventoryItem.joker);
		Play("wait 1");
		Assert.True(Shown("NeedsToBuyPowerUp/buttonAreaWithOptInVideoButton"));

		Play("NeedsToBuyPowerUp/WatchAd OnClick", "wait 2");
		Assert.Equal(jokers + 1, Count(TypocalyptoInventoryItem.joker));
		Assert.False(Shown("NeedsToBuyPowerUp"));

		NotificationCenter.Post(NotificationType.NeedsToBuyPowerUpPack, TypocalyptoInventoryItem.joker);
		Play("wait 1");
		Assert.False(Shown("NeedsToBuyPowerUp/buttonAreaWithOptInVideoButton"));
		Assert.True(Shown("NeedsToBuyPowerUp/buttonAreaWithoutOptInVideoButton"));
	}

	// While an IAP offer maps a pack to a cheaper product, the pack shows the saving and buys that
	// product, which still pays the pack's coins.
	[Fact]
	public void AnIAPOfferSellsAPackAsItsDiscountedProduct()
	{
		Boot();
		Play(ToMap);
		RunIAPOffer("", "coins_1,coins_2,coins_3,coins_4_discount50,coins_5,coins_6");
		NotificationCenter.Post(NotificationType.NeedsMoreVirtualCurrency, new NeedsMoreVirtualCurrencyInfo("BuyingLives", 1000, "lives"));
		Play("wait 1");
		Assert.Equal("$5.00", Text("CoinShop/Pack4/priceLabel"));
		Assert.Equal("$9.99", Text("CoinShop/Pack4/prevPrice"));

		Store.AnswerPaidForTests = true;
		Play("CoinShop/Pack4 OnBuyClickedMsg", "wait 2");
		Assert.Equal(20 + GameplaySettings.Instance.coinPacks[3], VirtualCurrency.Amount);
		Store.Clear();
	}

	[Fact]
	public void AChestNeverPicksAPrizeOfWeightZero()
	{
		var scroll = new GameObject("Chest").AddComponent<ChestPrizesScrollAnimation>();
		ChestLoot Loot(int weight) => new ChestLoot { prize = new ChestPrizeData { item = TypocalyptoInventoryItem.coins, count = 1 }, weight = weight };
		ChestLoot[] loot = { Loot(0), Loot(3), Loot(0), Loot(1) };

		int[] picks = Enumerable.Range(0, 200).Select(i => scroll.GetRandomLootIndex(loot)).ToArray();

		Assert.DoesNotContain(0, picks);
		Assert.DoesNotContain(2, picks);
		Assert.Contains(3, picks);
	}
}
