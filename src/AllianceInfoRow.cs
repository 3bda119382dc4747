/*
 * Shows one alliance in a ranked list. Init fills the rank, name, member count against the
 * window's maximum, minimum join level, trophies and emblem, then activates the row. A row for the
 * player's own alliance is highlighted and has no info button. Start hides a row whose master was
 * never set, because only Init sets it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Alliance info row component for VfG. An alliance info row represents an alliance in the Alliance window.
/// </summary>
public class AllianceInfoRow : MonoBehaviour
{
    #region Temp Variables
    public Text positionLabel;
    public Collection guildEmblemCollection;
    public Text nameLabel;
    public Text memberCountLabel;
    public Text totalTrophiesLabel;
    public Collection playerLevelCollection;
    public GameObject ownRowHilite;
    public NanoButton infoButton;

    private Alliance alliance;
    private bool my;
    private NanoMainLoop master;
    #endregion

    #region Start/Update

    private void Start()
    {
        if (master == null)
        {
            gameObject.SetActive(false);
        }
    }

    #endregion

    public void Init(int rank, Alliance a)
    {
        this.master = NanoMainLoop.instance;
        // The check for the player's own alliance compares names only, and with no current
        // alliance no row is marked as own.
        this.my = Alliance.my != null && a.name == Alliance.my.name;
        this.alliance = a;

        // A rank of zero or below is shown as a question mark.
        positionLabel.text = (rank > 0) ? rank.ToString() : "?";
        ownRowHilite.SetActive(my);

        infoButton.gameObject.SetActive(!my);

        // An alliance with zero trophies gets an empty label instead of "0".
        totalTrophiesLabel.text = (a.trophies > 0) ? a.trophies.ToString() : string.Empty;

        nameLabel.text = a.name;
        memberCountLabel.text = a.MemberCount().ToString() + "/" + AllianceWindow.instance.guildMaxMembers;
        playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(a.minLevelToJoin);

        GuildEmblem emblem = guildEmblemCollection.GetFirstObject<GuildEmblem>();
        emblem.Init(a.guildId, a.level);

        gameObject.SetActive(true);
    }

    #region Button Functions

    public void InfoClicked()
    {
        master.alliances.ShowAllianceInfo(alliance);
    }

    #endregion
}
