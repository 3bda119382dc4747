// Stand-in for the Fyber ads plug-in (FyberPlugin): the result and error types its events carry.
namespace FyberPlugin
{
	public class AdResult
	{
		public string Status { get; internal set; }
		public string Message { get; internal set; }
	}

	public enum AdFormat
	{
	}

	public class RequestError
	{
		public string Description { get; internal set; }
	}

	public class VirtualCurrencyResponse
	{
		public double DeltaOfCoins { get; internal set; }
	}

	public class VirtualCurrencyErrorResponse
	{
		public string Message { get; internal set; }
	}
}
