/// <summary>
/// A store's price record for one product: productId is the SKU (a TypocalyptoProduct name on
/// mobile), price the text shown to the player and priceDecimal its number in currencyCode.
/// </summary>
public class IAPProduct
{
	public string productId;
	public string title;
	public string price;
	public decimal priceDecimal;
	public string description;
	public string currencyCode;
	public int quantity = 1;

	public IAPProduct(string productId, string title, string price, decimal priceDecimal, string description, string currencyCode)
	{
		this.productId = productId;
		this.title = title;
		this.price = price;
		this.priceDecimal = priceDecimal;
		this.description = description;
		this.currencyCode = currencyCode;
	}
}
