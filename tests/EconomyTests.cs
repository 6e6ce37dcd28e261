using Billing;
using UnityEngine;
using Xunit;

public class EconomyTests
{
	static GenericInventoryManager<TypocalyptoInventoryItem> Inventory
	{
		get { return GenericInventoryManager<TypocalyptoInventoryItem>.Instance; }
	}

	// The managers the economy needs, on a fresh install.
	static void NewInstall()
	{
		PlayerLoop.Reset();
		NotificationCenter.Reset_USE_ONLY_FOR_UNIT_TESTS();
		PlayerPrefs.DeleteAll();
		new GameObject("Managers", typeof(LeanplumWrapper), typeof(InventoryManager), typeof(LiveManager), typeof(SocialManager), typeof(AnalyticsHelper), typeof(GenericStoreManager<TypocalyptoProduct>), typeof(MultiplayerManager), typeof(EndlessModeManager));
		PlayerLoop.Wait(1);
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name, typeof(T));
		go.transform.parent = parent.transform;
		return go.GetComponent<T>();
	}

	static VirtualCurrencyPack CoinPack(TypocalyptoProduct product)
	{
		var shop = new GameObject("Shop", typeof(ScreenBase), typeof(Dialog));
		var go = new GameObject("Pack", typeof(BoxCollider), typeof(DisableButtonOnClick));
		go.transform.parent = shop.transform;
		go.SetActive(false);
		var pack = go.AddComponent<VirtualCurrencyPack>();
		pack.product = product;
		pack.dialog = shop.GetComponent<Dialog>();
		pack.buttonCollider = go.GetComponent<Collider>();
		pack.disableButtonOnClick = go.GetComponent<DisableButtonOnClick>();
		pack.coinsLabel = Child<UILabel>(go, "Coins");
		pack.priceLabel = Child<UILabel>(go, "Price");
		pack.commentLabel = Child<UILabel>(go, "Comment");
		pack.commentBg = Child<UISprite>(go, "CommentBg");
		pack.prevPrice = Child<UILabel>(go, "PrevPrice");
		pack.bundledItemSprite = Child<UISprite>(go, "BundledItem");
		pack.bundledItemCount = Child<UILabel>(go, "BundledCount");
		pack.bundle = pack.bundledItemSprite.gameObject;
		go.SetActive(true);
		pack.RegisterListeners();
		return pack;
	}

	[Fact]
	public void CoinPackCreditsCoinsOnlyForAPaidPurchaseAndOnlyOnce()
	{
		Store.Clear();
		Store.List(new Product { productId = "coins_1", title = "Coins", price = "$0.99", priceDecimal = 0.99m, currencyCode = "USD" });
		NewInstall();
		VirtualCurrencyPack pack = CoinPack(TypocalyptoProduct.coins_1);
		int coins = VirtualCurrency.Amount;
		int failures = 0;
		NotificationCenter.AddListener(note => failures++, NotificationType.PurchaseFailed);

		pack.OnBuyClickedMsg();
		PlayerLoop.Wait(1);
		Assert.Equal(1, failures);
		Assert.Equal(coins, VirtualCurrency.Amount);

		Store.AnswerPaidForTests = true;
		pack.OnBuyClickedMsg();
		PlayerLoop.Wait(1);
		Assert.Equal(coins + GameplaySettings.Instance.GetCoinsForCoinPack(TypocalyptoProduct.coins_1), VirtualCurrency.Amount);
		Assert.Equal(1, failures);
		Store.Clear();
	}

	[Fact]
	public void ALifeIsConsumedAndRechargesWhileOnlyBoughtLivesPostBoughtLives()
	{
		NewInstall();
		int bought = 0;
		NotificationCenter.AddListener(note => bought++, NotificationType.BoughtLives);
		int full = LiveManager.Instance.Lives;
		Assert.True(LiveManager.Instance.IsFull);

		LiveManager.Instance.ConsumeLife();
		Assert.Equal(full - 1, LiveManager.Instance.Lives);
		Assert.False(LiveManager.Instance.IsFull);
		Inventory.ForceTimePassedForUnitTestsOnly(TypocalyptoInventoryItem.lives, LiveManager.Instance.SecondsLeftToReplenishALife);
		Assert.Equal(full, LiveManager.Instance.Lives);
		Assert.Equal(0, bought);

		LiveManager.Instance.ConsumeLife();
		Inventory.AddToItem(TypocalyptoInventoryItem.lives, 1);
		Assert.Equal(full, LiveManager.Instance.Lives);
		Assert.Equal(1, bought);
	}

	[Fact]
	public void SecureIntValueKeepsItsValueAcrossAReloadButNotAnEditedOne()
	{
		PlayerPrefs.DeleteAll();
		new SecureIntValue("test", 3, 7, 0).Value = 42;
		Assert.Equal(42, new SecureIntValue("test", 3, 7, 0).Value);

		PlayerPrefs.SetString("test", "99|0");
		Assert.Equal(5, new SecureIntValue("test", 3, 7, 5).Value);
	}
}
