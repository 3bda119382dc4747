/*
 * Singleton popup for the player's level. When a level-up is waiting, it shows the token reward
 * and the spawn HP gain; otherwise it shows progress toward the next level. Activate fills the
 * popup, then shows it. Fill records whether a reward is pending and when the popup opened, and
 * DismissClicked uses both values to apply the level catch-up before closing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelPopup : PanelWindow
{
	public PlayerLevelPopup()
	{
	}

	public override void Prepare()
	{
		PlayerLevelPopup.instance = this;
		base.Prepare();
	}

	private void Fill()
	{
		int level = this.master.pdata.PlayerLevel();
		// True while a level-up has not yet been applied through CatchUpPlayerLevel.
		this.reward = this.master.pdata.NeedPlayerLevelCatchup();
		this.timeOpened = this.master.meta.ServerTimeNow();
		this.playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(level);
		this.newLevelIndicator.SetActive(this.reward);
		this.oldLevelContent.SetActive(!this.reward);
		int hpLevel = level;
		if (this.reward)
		{
			this.newLevelTokenRewardLabel.text = Config.MetaBalance.TokensFromNewLevel(level).ToString();
			hpLevel--;
			// With a pending reward, the base label shows the previous level's HP and this label
			// shows the gain. For example, 500 at level 5 and 450 at level 4 give "450" and "+
			// 50".
			this.homeSpawnNewLevelExtraHpLabel.text = string.Format("+ {0}", Config.Map.PlayerSpawnHp(level) - Config.Map.PlayerSpawnHp(hpLevel));
		}
		else
		{
			int xpNeeded = Config.MetaBalance.XpToNextLevel(level);
			this.xpNeedLabel.text = LS.Format("w.playerlevel.text.need_X_of_Y", this.master.pdata.playerXp, xpNeeded);
			// Current XP over the XP needed; for example, 30 of 120 fills a quarter of the bar.
			this.xpBarNeed.fillAmount = (float)this.master.pdata.playerXp / (float)xpNeeded;
			this.homeSpawnNewLevelExtraHpLabel.text = string.Empty;
		}
		this.homeSpawnHpLabel.text = Config.Map.PlayerSpawnHp(hpLevel).ToString();
		this.homeSpawnHpLabel.transform.localScale = Vector3.one;
	}

	private void UpdateHp()
	{
		// Shows spawn HP for the current level with a punch effect, for example once the catch-up
		// has raised it.
		this.homeSpawnHpLabel.text = Config.Map.PlayerSpawnHp(this.master.pdata.PlayerLevel()).ToString();
		PUtils.PunchGO(this.homeSpawnHpLabel.gameObject, 1.2f);
	}

	public void DismissClicked()
	{
		// While a reward is shown, dismissal is ignored for 2 server-time units after opening.
		if (this.reward && this.master.meta.ServerTimeNow() < this.timeOpened + 2)
		{
			return;
		}
		// Pending catch-up is checked again before it is applied, and reward is cleared so it is
		// applied once.
		if (this.reward && this.master.pdata.NeedPlayerLevelCatchup())
		{
			this.master.pdata.CatchUpPlayerLevel();
			this.reward = false;
		}
		this.CloseMeClick();
	}

	public static void Activate(GameObject pointed = null)
	{
		PlayerLevelPopup.instance.Fill();
		PlayerLevelPopup.instance.SetZoomInOrigin(pointed);
		PlayerLevelPopup.instance.master.popups.Show(PopupId.playerLevel, true);
	}

	public Collection playerLevelCollection;

	public GameObject newLevelIndicator;

	public GameObject oldLevelContent;

	public Text xpNeedLabel;

	public Image xpBarNeed;

	public Text homeSpawnHpLabel;

	public Text homeSpawnNewLevelExtraHpLabel;

	public Text newLevelTokenRewardLabel;

	private bool reward;

	private int timeOpened;

	public static PlayerLevelPopup instance;
}
