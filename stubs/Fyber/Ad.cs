// Stand-in for the Fyber ads plug-in (FyberPlugin.Ad): a found video ad; starting it reports it started,
// then finished as watched to the end ("CLOSE_FINISHED").
namespace FyberPlugin
{
	public class Ad
	{
		public string PlacementId { get; private set; }

		internal Ad(string placementId)
		{
			PlacementId = placementId;
		}

		public void Start()
		{
			FyberCallback.RaiseAdStarted(this);
			FyberCallback.RaiseAdFinished(new AdResult { Status = "OK", Message = "CLOSE_FINISHED" });
		}
	}
}
