// Stand-in for the Prime31 Google Play billing plug-in (Prime31.GooglePurchase): one purchase as the store
// reports it.
namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased
		}

		public string productId;
		public string orderId;
		public string originalJson;
		public GooglePurchaseState purchaseState;
	}
}
