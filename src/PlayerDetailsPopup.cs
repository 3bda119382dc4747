/*
 * Singleton popup that shows another player's profile: alias, level, trophies, an optional PvP
 * rank and an alliance role. For members of the viewer's own alliance it also shows alliance stats
 * and management buttons. The static Activate methods call Fill with the player and a context,
 * then ask the popup manager to show it, so Prepare must already have set the static instance.
 * Button handlers act only while the popup is shown and pass the action to the alliances system.
 * Leaving and leader handover go through a confirmation popup first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerDetailsPopup : PanelWindow
{
	public PlayerDetailsPopup()
	{
	}

	public override void Prepare()
	{
		// Sets the static instance that the Activate methods depend on.
		PlayerDetailsPopup.instance = this;
		base.Prepare();
	}

	/// <summary>
	/// Every widget is set again on each call, because the one instance is reused for different
	/// players and contexts.
	/// </summary>
	private void Fill(NanoOtherPlayer plr, bool hideRank, Alliance alliance)
	{
		this.player = plr;
		this.nameLabel.text = this.player.alias;
		this.allianceNameLabel.text = ((alliance == null) ? string.Empty : alliance.name);
		this.playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(this.player.teamLevel);
		// Used only to decide whether the leave button appears, by comparing the player with the
		// local player id.
		bool isSelf = plr == null || plr.pid == this.master.meta.playerId;
		this.pvpRankContainer.SetActive(!hideRank);
		if (!hideRank)
		{
			// The rank is clamped into 1..pvpMaxRank before the icon is chosen, so a rank of 0
			// shows the rank 1 icon.
			this.rankImage.InitAsRankIcon(Mathf.Clamp(this.player.pvpRank, 1, Config.Multiplayer.pvpMaxRank));
		}
		this.pvpTrophiesLabel.text = plr.pvpTrophies.ToString();
		bool isMyAlliance = alliance != null && alliance.IsMine();
		// The role line appears only when the alliance carries details. The text key is built by
		// appending the player's alliance rank number.
		this.roleLabel.gameObject.SetActive(alliance != null && alliance.hasDetails);
		if (alliance != null && alliance.hasDetails)
		{
			this.roleLabel.text = LS.Get("w.alliance.text.rank_" + plr.allianceRank);
		}
		// Stats and buttons appear only for the viewer's own alliance. Each action's visibility
		// comes from the matching Alliance.my permission check for this player.
		this.allianceDataContainer.SetActive(isMyAlliance);
		this.buttonsContainer.SetActive(isMyAlliance);
		if (isMyAlliance)
		{
			this.alliancePointsCurrentLabel.text = plr.currentPoints.ToString();
			this.alliancePointsTotalLabel.text = plr.totalPoints.ToString();
			this.hacksDonatedCurrentLabel.text = "?";
			this.hacksDonatedTotalLabel.text = "?";
			this.kickPlayerContainer.SetActive(Alliance.my.CanKick(this.player));
			this.promotePlayerContainer.SetActive(Alliance.my.CanPromote(this.player));
			this.makeLeaderContainer.SetActive(Alliance.my.CanMakeLeader(this.player));
			this.demotePlayerContainer.SetActive(Alliance.my.CanDemote(this.player));
			this.leaveContainer.SetActive(isSelf);
		}
	}

	public void LeaveClicked()
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("### LEAVE ###");
		}
		if (base.isShown)
		{
			// Leaving is not done directly; confirming in the popup runs ReallyLeave.
			ConfirmGenericPopup.instance.Activate(LS.Get("w.player.title.leave_alliance"), LS.Format("w.player.text.leave_alliance", this.player.alias), new Action(this.ReallyLeave), 0);
		}
	}

	public void ReallyLeave()
	{
		// Reached only through the confirmation callback. It leaves the local player's alliance
		// and closes this popup.
		this.master.alliances.LeaveAlliance();
		this.master.popups.Pop(PopupId.playerDetails);
	}

	public void KickPlayerClicked()
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("### KICK ###");
		}
		if (base.isShown)
		{
			this.master.alliances.KickPlayer(this.player);
			// Kick closes through CloseMeClick, while the other actions pop the popup id directly.
			this.CloseMeClick();
		}
	}

	public void PromotePlayerClicked()
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("### PROMOTE ###");
		}
		if (base.isShown)
		{
			this.master.alliances.PromotePlayer(this.player);
			this.master.popups.Pop(PopupId.playerDetails);
		}
	}

	public void MakeLeaderClicked()
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("### MAKE LEADER ###");
		}
		if (base.isShown)
		{
			// Confirming runs ReallyMakeLeader, which calls PromotePlayer for this player.
			ConfirmGenericPopup.instance.Activate(LS.Get("w.player.title.make_leader"), LS.Format("w.player.text.make_leader_X", this.player.alias), new Action(this.ReallyMakeLeader), 0);
		}
	}

	public void ReallyMakeLeader()
	{
		this.master.alliances.PromotePlayer(this.player);
		this.master.popups.Pop(PopupId.playerDetails);
	}

	public void DemotePlayerClicked()
	{
		if (NanoMeta.debugLogging)
		{
			Debug.Log("### DEMOTE ###");
		}
		if (base.isShown)
		{
			this.master.alliances.DemotePlayer(this.player);
			this.master.popups.Pop(PopupId.playerDetails);
		}
	}

	public static void ActivateInPvp(NanoOtherPlayer plr)
	{
		// PvP context: the rank is shown and there is no alliance, so role, stats and buttons are
		// all hidden.
		PlayerDetailsPopup.instance.Fill(plr, true, null);
		PlayerDetailsPopup.instance.master.popups.Show(PopupId.playerDetails, true);
	}

	public static void ActivateInAlliance(NanoOtherPlayer plr, Alliance alliance)
	{
		// Alliance context: the rank is hidden, and stats and buttons depend on whether the
		// alliance is the viewer's own.
		PlayerDetailsPopup.instance.Fill(plr, false, alliance);
		PlayerDetailsPopup.instance.master.popups.Show(PopupId.playerDetails, true);
	}

	public Text nameLabel;

	public Text allianceNameLabel;

	public Text roleLabel;

	public Collection playerLevelCollection;

	public GameObject pvpRankContainer;

	public Text pvpTrophiesLabel;

	public SmallItemImage rankImage;

	public GameObject allianceDataContainer;

	public Text alliancePointsTotalLabel;

	public Text alliancePointsCurrentLabel;

	public Text hacksDonatedTotalLabel;

	public Text hacksDonatedCurrentLabel;

	public GameObject buttonsContainer;

	public GameObject leaveContainer;

	public GameObject kickPlayerContainer;

	public GameObject promotePlayerContainer;

	public GameObject makeLeaderContainer;

	public GameObject demotePlayerContainer;

	/// <summary>
	/// Player currently displayed; every action targets this player.
	/// </summary>
	private NanoOtherPlayer player;

	private bool closing;

	private static PlayerDetailsPopup instance;
}
