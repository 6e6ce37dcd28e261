// Stands in for the Android billing service (Google Play in-app purchases) that the game's
// GenericStoreManager<T> calls; no store is reached. The API, for the store manager:
// - Store.QueryProducts(string[] productIds, Action<Product[]> done) answers on a later frame with
//   the listed products among those ids (Product: productId, title, description, price text,
//   priceDecimal, currencyCode). The listing starts empty; Store.List(product) adds one.
// - Store.Purchase(string productId, Action<PurchaseResult> done) answers on a later frame.
//   PurchaseResult: paid, productId, and, when paid, orderId, receipt (the purchase data, JSON)
//   and signature; when not paid, error. Every purchase answers not paid, unless a test has set
//   Store.AnswerPaidForTests (nothing else may set it) and the product is listed.
// - Store.Clear() empties the listing and unsets AnswerPaidForTests (for tests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Billing
{
	public class Product
	{
		public string productId;
		public string title;
		public string description;
		public string price;
		public decimal priceDecimal;
		public string currencyCode;
	}

	public class PurchaseResult
	{
		public bool paid;
		public string productId;
		public string orderId;
		public string receipt;
		public string signature;
		public string error;
	}

	public static class Store
	{
		/// <summary>Only a test's own code sets this; then purchases of listed products answer paid.</summary>
		public static bool AnswerPaidForTests;

		private static readonly Dictionary<string, Product> _listed = new Dictionary<string, Product>();
		private static int _lastOrder;

		public static void List(Product product)
		{
			_listed[product.productId] = product;
		}

		public static void Clear()
		{
			_listed.Clear();
			AnswerPaidForTests = false;
		}

		public static void QueryProducts(string[] productIds, Action<Product[]> done)
		{
			Product[] found = productIds.Where(id => _listed.ContainsKey(id)).Select(id => _listed[id]).ToArray();
			StandInRunner.Later(() => done(found));
		}

		public static void Purchase(string productId, Action<PurchaseResult> done)
		{
			PurchaseResult result = new PurchaseResult { productId = productId };
			if (!_listed.ContainsKey(productId))
			{
				result.error = "Item unavailable: " + productId;
			}
			else if (!AnswerPaidForTests)
			{
				result.error = "Payment declined: no purchase can be paid here";
			}
			else
			{
				_lastOrder++;
				result.paid = true;
				result.orderId = "LOCAL." + _lastOrder;
				result.receipt = PlainJson.Write(new Dictionary<string, object>
				{
					{ "orderId", result.orderId }, { "productId", productId }, { "purchaseToken", "local-purchase-" + _lastOrder },
				});
				result.signature = Convert.ToBase64String(Encoding.UTF8.GetBytes(result.orderId));
			}
			StandInRunner.Later(() => done(result));
		}
	}
}
