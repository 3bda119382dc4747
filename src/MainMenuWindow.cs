/*
 * Main dashboard window. On show it refreshes the HUD, resets the help notification badge and,
 * half a second later, opens at most one extra popup. ExtraUpdate polls the help notification
 * count every frame and updates the badge only when the count changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuWindow : PanelWindow
{
	public GameObject helpShiftReadyIndicator;
	public Text helpShiftCountLabel;
	public ShopTile shopTile;
	public TitanMissionsTile titanMissionsTile;
	public MultiplayerTile multiplayerTile;

	int prevHelpshiftNotifs;

	public static MainMenuWindow instance;

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	protected override void ExtraShow()
	{
		master.metaHud.Refresh(false);
		Time.timeScale = 1f;
		// -1 never equals a real count, so the first ExtraUpdate always sets the badge.
		prevHelpshiftNotifs = -1;
		helpShiftReadyIndicator.SetActive(false);

		if(!master.pdata.InTutorial())
			CloudHub.instance.Init();	// it does nothing if already initialized

		// The delay lets the menu finish showing before any follow-up popup opens.
		Invoke("OpenExtraPopup", 0.5f);
	}

	protected override void ExtraUpdate()
	{
		var helpNotifs = master.helpshiftNotifications;
		if (helpNotifs != prevHelpshiftNotifs)
		{
			if (helpNotifs > 0)
			{
				helpShiftReadyIndicator.SetActive(true);
				helpShiftCountLabel.text = helpNotifs.ToString();
			}
			else
			{
				helpShiftReadyIndicator.SetActive(false);
			}
		}

		prevHelpshiftNotifs = helpNotifs;
	}

	/// <summary>
	/// The checks run in priority order and only the first one that matches runs.
	/// </summary>
	public void OpenExtraPopup()
	{
		// ANTI-PIRACY
		if (Application.genuineCheckAvailable && !Application.genuine)
		{
			// When the platform reports a non-genuine build, the window is popped and nothing else
			// runs.
			master.popups.Pop();

			Debug.LogError("Non-genuine app detected");

			return;
		}

		if (master.meta.NeedToSetEmail())
		{
			EnterEmailWindow.instance.Activate(null);		//starting email prior to tos, windows were displaying weird)
		}
		else if (master.pdata.NeedPlayerLevelCatchup())
		{
			// Returns early, so firstWindow is not cleared and the notification count is not
			// requested on this pass.
			PlayerLevelPopup.Activate();
			return;
		}
		else if (master.meta.firstWindow == "opentrader")
		{
			shopTile.Clicked();
		}
		else if (master.meta.firstWindow == "openmissions")
		{
			titanMissionsTile.Clicked();
		}
		else if (master.meta.firstWindow == "openarena")
		{
			multiplayerTile.Clicked();
		}
		else if (master.meta.BadAlias() && !master.meta.debugMode && master.pdata.lastOpenMapNo > NanoWorld.lastTrainingMapNo + 20)
		{
			master.popups.Show(PopupId.editAvatar);
		}
		else if (RateThisAppPopup.Supported() && master.pdata.ShouldRate(master))
		{
			master.popups.Show(PopupId.rateThisAppPopup, true);
		}

		// The request is cleared so the same redirect does not run the next time the menu is
		// shown.
		master.meta.firstWindow = string.Empty;

		if (NanoMeta.help != null)
			NanoMeta.help.getNotificationCount(true);
	}

	public void SettingsClicked()
	{
		// The click sound plays even when the main menu is not the active popup.
		master.nanoAudio.ButtonClicked(false);

		if (!master.popups.IsActive(PopupId.mainMenu))
			return;

		master.popups.Show(PopupId.settings, false);
	}
}
