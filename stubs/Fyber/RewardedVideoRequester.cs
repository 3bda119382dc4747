// Stand-in for the Fyber ads plug-in (FyberPlugin.RewardedVideoRequester): every request finds a rewarded
// video.
namespace FyberPlugin
{
	public class RewardedVideoRequester
	{
		private static int placements;

		public static RewardedVideoRequester Create()
		{
			return new RewardedVideoRequester();
		}

		public RewardedVideoRequester NotifyUserOnCompletion(bool notifyUser)
		{
			return this;
		}

		public void Request()
		{
			FyberCallback.RaiseAdAvailable(new Ad("rewarded-video-" + ++placements));
		}
	}
}
