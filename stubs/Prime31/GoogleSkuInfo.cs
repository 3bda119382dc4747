// Stand-in for the Prime31 Google Play billing plug-in (Prime31.GoogleSkuInfo): one product as the store
// lists it.
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string price;
		public long priceAmountMicros;
		public string priceCurrencyCode;

		public override string ToString()
		{
			return productId + " " + title + " " + price;
		}
	}
}
