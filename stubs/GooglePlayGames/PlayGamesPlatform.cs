// Stand-in for the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform): the player is never
// signed in; the leaderboard it would show is logged.
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return instance; }
		}

		public static PlayGamesPlatform Activate()
		{
			return instance;
		}

		public bool IsAuthenticated()
		{
			return false;
		}

		public void SignOut()
		{
			// Never signed in, so there is nothing to sign out of.
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			Debug.Log("Play Games would show leaderboard " + leaderboardId);
		}
	}
}
