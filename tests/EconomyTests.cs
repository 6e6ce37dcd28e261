/*
 * Drives the lives economy and a stored integer through the game's singletons. After a boot, a
 * consumed life that refills because its time is forced to pass posts no BoughtLives note, while a
 * life added through the inventory posts one. The stored integer reads back under the same key,
 * and once its stored string is overwritten it reads back the last constructor argument.
 */
using UnityEngine;
using Xunit;

public class EconomyTests : GameTest
{
	static GenericInventoryManager<TypocalyptoInventoryItem> Inventory
	{
		get { return GenericInventoryManager<TypocalyptoInventoryItem>.Instance; }
	}

	[Fact]
	public void ALifeIsConsumedAndRechargesWhileOnlyBoughtLivesPostBoughtLives()
	{
		Boot();
		int bought = 0;
		NotificationCenter.AddListener(note => bought++, NotificationType.BoughtLives);
		int full = LiveManager.Instance.Lives;
		Assert.True(LiveManager.Instance.IsFull);

		LiveManager.Instance.ConsumeLife();
		Assert.Equal(full - 1, LiveManager.Instance.Lives);
		Assert.False(LiveManager.Instance.IsFull);
		// Forcing exactly the seconds left to refill makes the refill due at once.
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

		// Writing the key's string directly stands for an edit made outside SecureIntValue.
		PlayerPrefs.SetString("test", "99|0");
		Assert.Equal(5, new SecureIntValue("test", 3, 7, 5).Value);
	}
}
