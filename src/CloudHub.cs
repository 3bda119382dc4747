/*
 * Wraps Google Play Games sign-in and the reporting of achievements and the warp leaderboard
 * through Unity's Social API. Init moves state from notReady to initializing, and the
 * authentication callback then sets ready or cannotUse. Report calls are dropped unless state is
 * ready. A PlayerPrefs flag records whether the last sign-in succeeded or the player signed out,
 * and Init signs in automatically only when the flag is absent or 1.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;

public class CloudHub : MonoBehaviour {
	
	public enum State {
		notReady,initializing,cannotUse,ready
	}
	
	State state;
	
	public static CloudHub instance;

	/// <summary>
	/// PlayerPrefs key: absent means try to sign in, 1 means the last sign-in succeeded, 0 means it
	/// failed or the player signed out.
	/// </summary>
	readonly string PLAY_AUTOSIGN = "AndroidSocialResponse";

	readonly string lboard = "robocide.scores.warp";

	readonly string lboardAndroid = "YOUR_LEADERBOARD_ID";
	
	void Start() {
		instance = this;
		state = State.notReady;
	}
	
	/// <summary>
	/// Takes effect once; later calls return because state has left notReady. Non-production builds
	/// outside the editor stop at cannotUse.
	/// </summary>
	public void Init() {
		if (state != State.notReady)
			return;
		
		if (NanoMeta.debugLogging)
			Debug.Log("+++ Initializing SOCIAL");
		
		state = State.initializing;
		
		GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
	
		if (NanoMeta.instance.buildMode != NanoMeta.BuildMode.production && !Application.isEditor) {
			if (NanoMeta.debugLogging)
				Debug.Log("...GC disabled as not in production mode (bundle)");
			state = State.cannotUse;
			return;
		}
			
		if (NanoMeta.debugLogging)
			PlayGamesPlatform.DebugLogEnabled = true;

		if (PlayerPrefs.HasKey(PLAY_AUTOSIGN)) {
			if (PlayerPrefs.GetInt(PLAY_AUTOSIGN) == 1)
				PlayGamesSignIn();
		} else {
			PlayGamesSignIn();
		}
	}
	
	/// <summary>
	/// A failure writes 0 only if the flag is absent, which PlayGamesSignIn ensures by deleting it
	/// first.
	/// </summary>
	void AuthenticateDone(bool ok) {
		if (NanoMeta.debugLogging)
			Debug.Log ("--SOCIAL Authentication ok?: " + ok);

		if (ok) {
			state = State.ready;
			PlayerPrefs.SetInt(PLAY_AUTOSIGN, 1);
			SettingsWindow.instance.SignInButtonRefresh();
		} else {
			state = State.cannotUse;
			if (!PlayerPrefs.HasKey(PLAY_AUTOSIGN))
				PlayerPrefs.SetInt(PLAY_AUTOSIGN, 0);
		}
	}
	
	public bool ReadyForReporting() {
		return state == State.ready;
	}
	
	/// <summary>
	/// Deleting the key first lets AuthenticateDone record a failure as 0.
	/// </summary>
	public void PlayGamesSignIn() {
		PlayerPrefs.DeleteKey(PLAY_AUTOSIGN);
		
		PlayGamesPlatform.Activate();
		Social.localUser.Authenticate(AuthenticateDone);
	}
	
	public void PlayGamesSignOut() {
		PlayGamesPlatform.Instance.SignOut();
		state = State.cannotUse;
		PlayerPrefs.SetInt(PLAY_AUTOSIGN, 0);
	}
	
	void ReportingDone(bool ok, string msg) {
		if (NanoMeta.debugLogging)
			Debug.Log ("--Reporting achievement/score succeeded? "+ok+", msg="+msg);
	}
	
	void ReportingDone(bool ok) {
		if (NanoMeta.debugLogging)
			Debug.Log ("--Reporting Android achievement/score succeeded? "+ok);
	}
	
	/// <summary>
	/// Sends only scores above 0 and below 9999999, and never from the editor.
	/// </summary>
	public void ReportWarpResult(int shards) {
		if (state == State.ready && !Application.isEditor) {
			if (shards > 0 && shards < 9999999) {
				if (NanoMeta.debugLogging)
					Debug.Log("::: Report shards to Play Games Services: "+ shards);
				Social.ReportScore(shards, lboardAndroid, ReportingDone);
			}
		}
	}
	
	/// <summary>
	/// Sends the Android id with FillPercent scaled and clamped to 1..100: 0.25 becomes 25, 0 is
	/// raised to 1, and claimed entries send 100. gcaId appears only in log messages.
	/// </summary>
	public void ReportAchievement(Achievement a) {
		if (state == State.ready) {
			string gcaId = "robocide."+a.stringId;
			float progress = a.FillPercent();
			if (!Application.isEditor) {
				if (PlayGamesPlatform.Instance.IsAuthenticated()) {
					if (NanoMeta.debugLogging)
						Debug.Log("::: Report "+a.androidId+" (" + gcaId + ") with percent " + progress);
					
					Social.ReportProgress(a.androidId, Mathf.Clamp(progress*100f, 1f, 100f), ReportingDone);
				}
			} else {
				Debug.Log("EDITOR ignoring to report "+gcaId +" with "+progress);
			}
		}
	}
}
