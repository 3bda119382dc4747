/*
 * Asks the player to rate the game. Either choice marks the player as having rated and closes the
 * popup; rating also opens the store page.
 */
using UnityEngine;

public class RateThisAppPopup : PanelWindow
{
	public RateThisAppPopup()
	{
	}

	public override void Prepare()
	{
		instance = this;
		base.Prepare();
	}

	public static bool Supported()
	{
		return true;
	}

	public void RateClicked()
	{
		this.master.pdata.Rated(this.master);
		this.CloseMeClick();
		Application.OpenURL("market://details?id=com.example.game");
	}

	public void NoThanksClicked()
	{
		this.master.pdata.Rated(this.master);
		this.CloseMeClick();
	}

	public static RateThisAppPopup instance;
}
