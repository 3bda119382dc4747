/*
 * Connecting overlay that waits while the backend reports synchronous processing. DoActivate
 * pauses a running map and shows the popup; LateUpdate polls each frame, cycles loading hints, and
 * on completion pops the overlay, resumes the game and reopens the pause popup when the map was in
 * use.
 */
using UnityEngine;
using UnityEngine.UI;
	
public class ConnectingWindow : PanelWindow
{
	public Text hintLabel;
	public Text stateDebugLabel;
	public GameObject goOfflineContainer;

	public static ConnectingWindow instance;
	public bool connecting {get; private set;}
	private float time = 0f;
	private bool postPause = false;
	private bool addHint = false;

	void LateUpdate()
	{
		if (master.meta.DevelopmentBuild()) stateDebugLabel.text = "State: " + master.meta.CommStateString();
		if (connecting)
		{
			if (!master.meta.SynchronousProcessing())
			{
				connecting = false;
				master.popups.Pop(PopupId.connecting);
				master.ResumeAfterConnecting();
				// postPause is set by DoActivate when the map was running or a game had been
				// played.
				if (postPause) master.popups.Show(PopupId.paused, false);
			}
			else if (Time.unscaledTime > time + 3f)
			{
				time = Time.unscaledTime;
				if (addHint)
				{
					hintLabel.text = LoadingWindow.instance.NextHint();
					addHint = false;
				}
				else addHint = true;
			}
		}
		else master.popups.Pop(PopupId.connecting);
	}

	public override void Prepare()
	{
		instance = this;
		stateDebugLabel.text = string.Empty;
		
		base.Prepare();
	}

	private void DoActivate(bool initial)
	{
		hintLabel.text = string.Empty;
		// Starting the clock 1 s back makes the first 3 s tick come after about 2 s.
		time = Time.unscaledTime - 1f;
		connecting = true;
		// The go-offline button appears only on the initial connect, in development builds, while
		// initial data is loading.
		goOfflineContainer.SetActive(initial && master.meta.DevelopmentBuild() && master.meta.LoadingInitialData());
		if (master.map.Running())
		{
			master.map.SetPaused(true);
			postPause = true;
		}
		else if (master.map.GamePlayed())
		{
			postPause = true;
		}
		else postPause = false;
		master.popups.Show(PopupId.connecting, !initial);
	}

	public static void Activate(bool initial)
	{
		instance.DoActivate(initial);
	}

	public void GoOfflineClicked()
	{
		master.popups.Pop(PopupId.none);
		master.GoOffline();
	}
}
