// Stand-in for the Fyber ads plug-in (FyberPlugin.FyberCallback): the SDK's static events. As from the
// SDK, they reach the game on a later frame, never inside the call that caused them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FyberPlugin
{
	public static class FyberCallback
	{
		public static event Action<Ad> AdAvailable;
		public static event Action<Ad> AdStarted;
		public static event Action<AdResult> AdFinished;
		public static event Action<AdFormat> AdNotAvailable;
		public static event Action<RequestError> RequestFail;
		public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;
		public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;

		internal static void RaiseAdAvailable(Ad ad)
		{
			FyberCallbackRunner.Later(() => AdAvailable?.Invoke(ad));
		}

		internal static void RaiseAdStarted(Ad ad)
		{
			FyberCallbackRunner.Later(() => AdStarted?.Invoke(ad));
		}

		internal static void RaiseAdFinished(AdResult result)
		{
			FyberCallbackRunner.Later(() => AdFinished?.Invoke(result));
		}

		/// <summary>The SDK's listeners end with the app.</summary>
		internal static void Clear()
		{
			AdAvailable = null;
			AdStarted = null;
			AdFinished = null;
			AdNotAvailable = null;
			RequestFail = null;
			VirtualCurrencySuccess = null;
			VirtualCurrencyError = null;
		}
	}

	/// <summary>Delivers the queued callbacks in its next Update.</summary>
	internal class FyberCallbackRunner : MonoBehaviour
	{
		private static FyberCallbackRunner runner;
		private readonly List<Action> pending = new List<Action>();

		internal static void Later(Action callback)
		{
			if (runner == null) {
				var go = new GameObject("FyberCallback");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<FyberCallbackRunner>();
			}
			runner.pending.Add(callback);
		}

		private void Update()
		{
			Action[] due = pending.ToArray();
			pending.Clear();
			foreach (Action callback in due)
				callback();
		}

		// Kept across loads, the runner goes only when the app does (the engine's reset for a new start).
		private void OnDestroy()
		{
			FyberCallback.Clear();
		}
	}
}
