// Stand-in for the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform) and its service, which
// Unity's Social API (stubs/UnityEngine/Social.cs) hands on to: a sign-in always succeeds (a local
// player) and holds until sign-out; achievement progress and leaderboard scores reported while signed
// in are kept in memory, the best of each, and answered as done; showing the achievements or a
// leaderboard logs what is kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform instance = new PlayGamesPlatform();

		private bool signedIn;
		private readonly Dictionary<string, double> progress = new Dictionary<string, double>();
		private readonly Dictionary<string, long> scores = new Dictionary<string, long>();

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return instance; }
		}

		public static PlayGamesPlatform Activate()
		{
			return instance;
		}

		// A new start of the app: nobody signed in, nothing kept.
		internal static void Reset()
		{
			instance = new PlayGamesPlatform();
		}

		internal void Authenticate(Action<bool> callback)
		{
			signedIn = true;
			if (callback != null) callback(true);
		}

		public bool IsAuthenticated()
		{
			return signedIn;
		}

		public void SignOut()
		{
			signedIn = false;
		}

		internal void ReportProgress(string achievementId, double percent, Action<bool> callback)
		{
			Report(progress, achievementId, percent, callback);
		}

		internal void ReportScore(long score, string leaderboardId, Action<bool> callback)
		{
			Report(scores, leaderboardId, score, callback);
		}

		// Kept if signed in and better than what is kept; refused when signed out.
		private void Report<T>(Dictionary<string, T> kept, string id, T value, Action<bool> callback) where T : IComparable<T>
		{
			T best;
			if (signedIn && (!kept.TryGetValue(id, out best) || value.CompareTo(best) > 0))
				kept[id] = value;
			if (callback != null) callback(signedIn);
		}

		internal void ShowAchievementsUI()
		{
			List<string> shown = new List<string>();
			foreach (KeyValuePair<string, double> achievement in progress)
				shown.Add(achievement.Key + " " + achievement.Value.ToString("0.#", CultureInfo.InvariantCulture) + "%");
			Debug.Log("Play Games achievements: " + (shown.Count > 0 ? string.Join(", ", shown) : "none reported"));
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			long score;
			Debug.Log("Play Games leaderboard " + leaderboardId + ": " + (scores.TryGetValue(leaderboardId, out score) ? "best score " + score : "no score"));
		}
	}
}
