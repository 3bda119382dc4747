/*
 * Shows end-of-season PvP results and grants the rewards at the moment it is shown. ExtraShow
 * works out token, cash and alliance-point rewards from the bracket and the current rank, may
 * raise the rank, awards tokens and cash, fills the labels, and marks the season claimed. The
 * claim button only closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PvpSeasonEndPopup : PanelWindow
{
	public PvpSeasonEndPopup()
	{
	}

	protected override void ExtraShow()
	{
		// playerPosition counts from zero, so position 0 in a pool of 50 shows as 1/50.
		this.finalRankLabel.text = string.Format("{0}/{1}", this.master.pvp.playerPosition + 1, this.master.pvp.poolSize);
		int playerBracket = this.master.pvp.playerBracket;
		// All rewards use the rank from before the possible increase below.
		int tokens = Config.Multiplayer.SeasonTokenReward(playerBracket, this.master.pdata.pvpRank);
		int cash = Config.Multiplayer.SeasonCashReward(playerBracket, this.master.pdata.pvpRank);
		int alliancePoints = this.master.alliances.AlliancePointsFromBracket(playerBracket, this.master.pdata.pvpRank);
		// Only bracket 0 gains a rank, and never beyond pvpMaxRank.
		if (playerBracket == 0 && this.master.pdata.pvpRank < Config.Multiplayer.pvpMaxRank)
		{
			this.master.pdata.pvpRank++;
			this.rankGainedImage.InitAsRankIcon(this.master.pdata.pvpRank);
			this.rankGainedContainer.SetActive(true);
		}
		else
		{
			this.rankGainedContainer.SetActive(false);
		}
		this.tokenReward.SetActive(tokens > 0);
		if (tokens > 0)
		{
			this.master.pdata.AwardTokens(tokens, AnalyticsHub.GAIN_PVP_SEASON_END);
			this.tokenRewardLabel.text = tokens.ToString();
		}
		this.cashReward.SetActive(cash > 0);
		if (cash > 0)
		{
			this.master.pdata.AwardCash(cash, AnalyticsHub.GAIN_PVP_SEASON_END);
			this.cashRewardLabel.text = cash.ToString();
		}
		// Alliance points are only displayed here, and only to players who are in an alliance.
		bool showAlliancePoints = alliancePoints > 0 && Alliance.my != null;
		this.alliancePointsReward.SetActive(showAlliancePoints);
		if (showAlliancePoints)
		{
			this.alliancePointsRewardLabel.text = alliancePoints.ToString();
		}
		// The season is marked claimed on show, so closing the popup does not hold back the
		// rewards.
		this.master.pvp.LastSeasonClaimed();
	}

	public void ClaimClicked()
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("Claim!");
		}
		this.CloseMeClick();
	}

	public GameObject rankGainedContainer;

	public SmallItemImage rankGainedImage;

	public Text finalRankLabel;

	public GameObject tokenReward;

	public GameObject cashReward;

	public GameObject alliancePointsReward;

	public Text tokenRewardLabel;

	public Text cashRewardLabel;

	public Text alliancePointsRewardLabel;
}
