/// <summary>
/// Payload of NeedsMoreVirtualCurrency: who asks, how many coins the purchase costs, and what was
/// being bought.
/// </summary>
public class NeedsMoreVirtualCurrencyInfo
{
	public string source;
	public int amount;
	public string item;

	public NeedsMoreVirtualCurrencyInfo(string source, int amount, string item)
	{
		this.source = source;
		this.amount = amount;
		this.item = item;
	}
}
