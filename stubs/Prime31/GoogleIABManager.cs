// Stand-in for the Prime31 Google Play billing plug-in (Prime31.GoogleIABManager): the store's events,
// raised by the GoogleIAB stand-in.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		/// <summary>
		/// Never raised here, nor queryInventoryFailedEvent; the plug-in raises both on failure.
		/// </summary>
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		/// <summary>
		/// Raised inside the caller's call; the plug-in's arrive later as Unity messages from
		/// Android.
		/// </summary>
		internal static void RaiseBillingSupported() { billingSupportedEvent?.Invoke(); }
		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos) { queryInventorySucceededEvent?.Invoke(purchases, skuInfos); }
		internal static void RaisePurchaseCompleteAwaitingVerification(string originalJson, string signature) { purchaseCompleteAwaitingVerificationEvent?.Invoke(originalJson, signature); }
		internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
		internal static void RaisePurchaseFailed(string error, int response) { purchaseFailedEvent?.Invoke(error, response); }
		internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
		internal static void RaiseConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
	}
}
