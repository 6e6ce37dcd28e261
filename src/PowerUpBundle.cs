using System;
using System.Text;

/// <summary>
/// Items sold together for one coin price, as the sale offer builds it.
/// </summary>
[Serializable]
public class PowerUpBundle
{
	public int priceInCoins;
	public PowerUpBundleItem[] items;
	public int savingPercent;
	public int undiscountedPriceInCoins;

	/// <summary>
	/// Names the price and contents, e.g. "300:joker x3,findLongestWord x3"; the sale offer's id
	/// includes it, so a changed bundle counts as a new offer.
	/// </summary>
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(priceInCoins).Append(':');
		for (int i = 0; items != null && i < items.Length; i++)
		{
			if (i > 0)
			{
				sb.Append(',');
			}
			sb.Append(items[i].item).Append(" x").Append(items[i].quantity);
		}
		return sb.ToString();
	}
}
