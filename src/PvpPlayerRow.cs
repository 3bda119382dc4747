/*
 * Fills one row of a PvP leaderboard list. The row shows either a player entry or a reward band.
 * Both init paths first call SetContainers, which caches the main loop in master and switches the
 * two content roots, so later lines in InitAsPlayer and InitAsReward depend on it. The local
 * player's row is detected by id and stored as a null player. That null player turns on the
 * highlight, hides the info button and makes InfoClicked do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

// PvpPlayerRow - a row for pvp leaderboard list.

public class PvpPlayerRow : MonoBehaviour {
    public GameObject rewardContent;
    public GameObject[] rewardRowSeparator;

    public GameObject tokenRewardContainer;
    public GameObject cashRewardContainer;
    
    public Text rewardTokens;
    public Text rewardCash;
    public Text rewardAlliancePoints;

    public GameObject rankGainedReward;
    public SmallItemImage rankGainedIcon;

    public GameObject playerContent;
    public GameObject[] rewardSectionIndicator;

    public Text positionLabel;
    public Text playerAliasLabel;
    public Text playerTrophyLabel;
    public Collection playerLevelCollection;
    public NanoButton infoButton;
    public Text allianceNameLabel;
    public GameObject ownRowHilite;
    
    private NanoOtherPlayer player;
    private NanoMainLoop master;

    public void InitAsPlayer(int pos, NanoOtherPlayer plr, int rewardSection) {
        SetContainers(false);

        // A matching id clears plr, so the branches below read the local player's own data instead
        // of the leaderboard entry.
        if (plr.pid == master.meta.playerId) plr = null;
        player = plr;
        
        // pos is zero-based, so index 0 shows as "1".
        positionLabel.text = (pos + 1).ToString();
        ownRowHilite.SetActive(player == null);
        infoButton.gameObject.SetActive(plr != null);
        if (plr == null) {
            var pd = NanoMainLoop.instance.pdata;
            playerAliasLabel.text = NanoMainLoop.instance.meta.playerAlias;
            playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(pd.PlayerLevel());
            playerTrophyLabel.text = master.pdata.pvpTrophies.ToString();
        }
        else {
            playerAliasLabel.text = plr.@alias;
            playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(plr.teamLevel);
            playerTrophyLabel.text = plr.pvpTrophies.ToString();
        }
        // Only the indicator whose index equals rewardSection is shown; a section outside the
        // array hides all of them.
        for(var i=0; i<rewardSectionIndicator.Length; i++) rewardSectionIndicator[i].SetActive(i==rewardSection);
    }

    public void InitAsReward(int rewardSection, int tokens, int cash, int guildPoints) {
        SetContainers(true);

        tokenRewardContainer.SetActive(tokens > 0);
        if(tokens > 0) rewardTokens.text = tokens.ToString();
        cashRewardContainer.SetActive(cash > 0);
        if(cash > 0) rewardCash.text = cash.ToString();
        rewardAlliancePoints.text = guildPoints.ToString();

        // Section 0 also shows the next rank icon (current rank + 1), but not once the player
        // already holds pvpMaxRank.
        if (rewardSection == 0 && master.pdata.pvpRank < Config.Multiplayer.pvpMaxRank) {
            rankGainedReward.SetActive(true);
            rankGainedIcon.InitAsRankIcon(master.pdata.pvpRank + 1);
        }
        else {
            rankGainedReward.SetActive(false);
        }
        
        // Same single-match rule as the section indicators in InitAsPlayer.
        for(var i=0; i<rewardRowSeparator.Length; i++) rewardRowSeparator[i].SetActive(i==rewardSection);
    }

    private void SetContainers(bool isReward) {
        master = NanoMainLoop.instance;
        playerContent.SetActive(!isReward);
        rewardContent.SetActive(isReward);
    }
    
    public void InfoClicked() {
        if (player != null) PlayerDetailsPopup.ActivateInPvp(player);
    }
}
