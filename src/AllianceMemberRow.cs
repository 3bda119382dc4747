/*
 * Shows one alliance member in the member list. InitAsPlayer takes alias, trophies, level and role
 * rank from the local player's data when the row is the player's own, and from the other-player
 * record otherwise. The two buttons forward to the player details popup and to leaving the
 * alliance.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Alliance member row component for VfG. An alliance member row represents a member of an alliance in the Alliance window.
/// </summary>
public class AllianceMemberRow : MonoBehaviour
{
    #region Temp Variables
    public Text positionLabel;
    public Text playerAliasLabel;
    public Text playerRoleLabel;
    public Collection playerLevelCollection;
    public Text currentStateLabel;
    public Text reputationLabel;
    public GameObject ownRowHilite;

    private NanoOtherPlayer player;
    private bool me;
    private Alliance alliance;
    private NanoMainLoop master;
    #endregion

    public void InitAsPlayer(int index, NanoOtherPlayer plr, Alliance alliance)
    {
        this.master = NanoMainLoop.instance;
        // A null player counts as the local player, so the else branch below never receives null.
        this.me = plr == null || plr.pid == master.meta.playerId;
        this.alliance = alliance;
        this.player = plr;

        // index is zero-based and the shown position starts at 1, so index 0 shows "1".
        positionLabel.text = (index + 1).ToString();
        ownRowHilite.SetActive(me);

        int rank = 0;
        if (me)
        {
            playerAliasLabel.text = master.meta.playerAlias;
            reputationLabel.text = master.pdata.pvpTrophies.ToString();
            playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(master.pdata.PlayerLevel());
            rank = Alliance.myRank;
        }
        else
        {
            playerAliasLabel.text = plr.alias;
            reputationLabel.text = plr.pvpTrophies.ToString();
            playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(plr.teamLevel);
            rank = plr.allianceRank;
        }

        // For a null player, which is the local player's row, the points label stays empty.
        currentStateLabel.text = (plr != null) ? plr.currentPoints.ToString() : string.Empty;
        // The role text key is built from the numeric rank; rank 2, for example, reads the key
        // ending in "rank_2".
        playerRoleLabel.text = LS.Get("w.alliance.text.rank_" + rank);
    }

    #region Button Functions

    public void InfoClicked()
    {
        PlayerDetailsPopup.ActivateInAlliance(player, alliance);
    }

    public void LeaveClicked()
    {
        master.alliances.LeaveAlliance();
    }
    #endregion
}
