using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Converts store prices to US dollars for analytics, from a fixed table of rates.
/// </summary>
public class CurrencyConverter
{
	private const double NO_RATE = -1;
	private const double UNPARSEABLE_PRICE = -2;

	private static CurrencyConverter _instance;

	// US dollars per unit of each currency.
	private Dictionary<string, double> _usdPerUnit = new Dictionary<string, double>
	{
		{"USD", 1.0}, {"EUR", 1.08}, {"GBP", 1.26}, {"CAD", 0.73}, {"AUD", 0.66}, {"JPY", 0.0067},
		{"CHF", 1.12}, {"SEK", 0.095}, {"NOK", 0.094}, {"DKK", 0.145}, {"BRL", 0.2}, {"MXN", 0.058},
		{"INR", 0.012}, {"RUB", 0.011}, {"TRY", 0.031}, {"PLN", 0.25}, {"ILS", 0.27}, {"KRW", 0.00075}
	};

	public static CurrencyConverter Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CurrencyConverter();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Returns the price in USD, NO_RATE (-1) for an unknown currency, or UNPARSEABLE_PRICE (-2)
	/// when the product carries no readable price.
	/// </summary>
	public double ConvertToCurrencyUSD(IAPProduct product, string currencyCode)
	{
		double rate;
		if (currencyCode == null || !_usdPerUnit.TryGetValue(currencyCode.ToUpperInvariant(), out rate))
		{
			return NO_RATE;
		}

		double price = (double)product.priceDecimal;
		if (price <= 0)
		{
			// "$4.99" or "4.99 €": the number is read without the currency sign.
			string text = (product.price ?? string.Empty).Trim(' ', '$', '€', '£', '¥');
			if (!double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out price))
			{
				return UNPARSEABLE_PRICE;
			}
		}
		return price * rate;
	}
}
