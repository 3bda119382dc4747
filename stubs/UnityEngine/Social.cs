// Stand-in for the Unity engine's social API (UnityEngine.SocialPlatforms): the platform that
// PlayGamesPlatform.Activate makes active, the Google Play Games stand-in, answers its calls.
using System;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static readonly ILocalUser s_LocalUser = new LocalUser();

		public static ILocalUser localUser { get { return s_LocalUser; } }

		/// <summary>
		/// Calls go straight to PlayGamesPlatform.Instance, whether Activate ran or not; Unity
		/// sends them to whatever platform Social.Active holds.
		/// </summary>
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			PlayGamesPlatform.Instance.ReportScore(score, board, callback);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			PlayGamesPlatform.Instance.ReportProgress(achievementID, progress, callback);
		}

		public static void ShowAchievementsUI()
		{
			PlayGamesPlatform.Instance.ShowAchievementsUI();
		}

		sealed class LocalUser : ILocalUser
		{
			public void Authenticate(Action<bool> callback)
			{
				PlayGamesPlatform.Instance.Authenticate(callback);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value) { }
	}
}
