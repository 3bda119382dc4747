/*
 * Daily token chest popup: the text says how many tokens the chest gives and how many chests
 * remain, and claiming requires a valid server time.
 */
using UnityEngine; 
using UnityEngine.UI;
	
public class DailyRewardPopup : PanelWindow 
{
	public Text mainText;

	protected override void ExtraShow()
	{
		// The chest being claimed is excluded: with 3 chests the text reports 2 left; with 1 it
		// shows the last-chest message.
		int chestsLeft = NanoPart.PartCount(NanoPart.Core.daily_tokens) - 1;
		if (chestsLeft > 0) mainText.text = LS.Format("w.daily.text.mined_x_y_left", Config.MetaBalance.tokensFromDailyTokenChest, chestsLeft);
		else mainText.text = LS.Format("w.daily.text.mined_x_last", Config.MetaBalance.tokensFromDailyTokenChest);
	}


	public void ClaimClicked()
	{
		int now = master.meta.ServerTimeNow();
		// A server time of 0 or less leaves the popup open and claims nothing.
		if (now > 0)
		{
			master.pdata.ClaimDailyTokens(now);
			CloseMeClick();
		}
	}
}
