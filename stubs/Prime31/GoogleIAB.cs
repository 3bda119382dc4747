// Stand-in for the Prime31 Google Play billing plug-in (Prime31.GoogleIAB): a store that answers unpaid.
// Billing is supported, the inventory lists the asked skus with no purchases, and a purchase fails unless
// a test's own call of PayNextPurchase made the next one pay. Events fire at once, inside the call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Prime31
{
	public static class GoogleIAB
	{
		private static bool payNext;
		private static readonly HashSet<string> paidOrders = new HashSet<string>();
		private static readonly List<GooglePurchase> unconsumed = new List<GooglePurchase>();

		/// <summary>Test-only hook: the next purchaseProduct succeeds.</summary>
		public static void PayNextPurchase()
		{
			payNext = true;
		}

		/// <summary>Whether this store made that paid order.</summary>
		public static bool IsPaidOrder(string orderId)
		{
			return orderId != null && paidOrders.Contains(orderId);
		}

		public static void enableLogging(bool shouldEnable)
		{
			// Nothing is logged by this store.
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
			// Signatures are checked by the backend's purchase check, not here.
		}

		public static void init(string publicKey)
		{
			GoogleIABManager.RaiseBillingSupported();
		}

		public static void queryInventory(string[] skus)
		{
			var skuInfos = new List<GoogleSkuInfo>();
			foreach (string sku in skus) {
				// Store SKUs end in their price tier ("x.y.5" costs 4.99); others cost 0.99.
				long micros = 990000;
				int tier;
				if (int.TryParse(sku.Substring(sku.LastIndexOf('.') + 1), out tier))
					micros = tier * 1000000L - 10000;
				skuInfos.Add(new GoogleSkuInfo {
					productId = sku,
					title = sku + " (Game)",
					price = "$" + (micros / 1000000.0).ToString("0.00", CultureInfo.InvariantCulture),
					priceAmountMicros = micros,
					priceCurrencyCode = "USD"
				});
			}
			GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), skuInfos);
		}

		public static void purchaseProduct(string sku)
		{
			if (!payNext) {
				GoogleIABManager.RaisePurchaseFailed("Purchase not paid", 1);
				return;
			}
			payNext = false;
			string orderId = "GPA." + Guid.NewGuid().ToString("N");
			string originalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + sku + "\",\"purchaseTime\":"
				+ DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0}";
			string signature;
			using (SHA256 sha = SHA256.Create())
				signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(originalJson)));
			var purchase = new GooglePurchase {
				productId = sku,
				orderId = orderId,
				originalJson = originalJson,
				purchaseState = GooglePurchase.GooglePurchaseState.Purchased
			};
			paidOrders.Add(orderId);
			unconsumed.Add(purchase);
			GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(originalJson, signature);
			GoogleIABManager.RaisePurchaseSucceeded(purchase);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = unconsumed.Find(p => p.productId == sku);
			if (purchase == null) {
				GoogleIABManager.RaiseConsumePurchaseFailed("No unconsumed purchase of " + sku);
				return;
			}
			unconsumed.Remove(purchase);
			GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
		}
	}
}
