using UnityEngine;

/// <summary>
/// A bundle of power-ups offered for coins: its items, the price and the saving. Buying with too
/// few coins opens the coin shop.
/// </summary>
public class BuyBundleItem : MonoBehaviour
{
	public UISprite[] itemIcons;
	public UILabel[] itemCounts;
	public UILabel priceLabel;
	public UILabel undiscountedPriceLabel;
	public UILabel savingLabel;
	public Dialog dialog;

	private PowerUpBundle _bundle;

	/// <summary>
	/// There must be an icon and a count label for each item of the bundle; the spare ones hide.
	/// </summary>
	public void Set(PowerUpBundle bundle)
	{
		_bundle = bundle;
		for (int i = 0; i < itemIcons.Length; i++)
		{
			bool hasItem = i < bundle.items.Length;
			itemIcons[i].gameObject.SetActive(hasItem);
			itemCounts[i].gameObject.SetActive(hasItem);
			if (hasItem)
			{
				itemIcons[i].spriteName = bundle.items[i].item.GetSpriteName();
				itemCounts[i].text = "x" + bundle.items[i].quantity;
			}
		}
		priceLabel.text = bundle.priceInCoins.ToString();
		undiscountedPriceLabel.text = bundle.undiscountedPriceInCoins.ToString();
		savingLabel.text = bundle.savingPercent + "%";
	}

	public void OnBuyClickedMsg()
	{
		if (VirtualCurrency.Amount < _bundle.priceInCoins)
		{
			NotificationCenter.Post(NotificationType.NeedsMoreVirtualCurrency, new NeedsMoreVirtualCurrencyInfo("BuyingBundle", _bundle.priceInCoins, "bundle"));
			return;
		}

		for (int i = 0; i < _bundle.items.Length; i++)
		{
			GenericInventoryManager<TypocalyptoInventoryItem>.Instance.AddToItem(_bundle.items[i].item, _bundle.items[i].quantity);
		}
		VirtualCurrency.IncrementBy(-_bundle.priceInCoins);
		NotificationCenter.Post(NotificationType.PurchasedBundle, _bundle);

		dialog.ClosedByPlayerMsg();
	}
}
