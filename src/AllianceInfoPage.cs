/*
 * Fills a detail page for one alliance and handles its edit and join buttons. Show stores the
 * alliance and sets the header fields at once. When member details are already present, the member
 * rows are built straight away. Otherwise a loading indicator replaces the list and a details
 * request starts; the public PopulateDetails then fills the rows.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllianceInfoPage : MonoBehaviour {
	public Text nameLabel;
	public Text descriptionLabel;
	public Text rankLabel;
	public Text totalTrophiesLabel;
	public Text memberCountLabel;
	public Collection guildEmblemCollection;
	public Collection minPlayerLevelCollection;

	public ScrollingUI scrollingUI;

	public Collection memberRowCollection;
	public GameObject loadingMembers;

	public GameObject editButton;
	public NanoButton joinButton;

	Alliance alliance;

	public void Show(Alliance a) {
		alliance = a;

		editButton.SetActive(a.CanEdit());
		joinButton.gameObject.SetActive(!a.IsMine());
		joinButton.SetHighlighted(alliance.CanJoin(NanoMainLoop.instance.pdata));

		nameLabel.text = a.name;
		scrollingUI.StartScrolling(a.description);

		memberCountLabel.text = a.MemberCount().ToString() + "/" + AllianceWindow.instance.guildMaxMembers;
		minPlayerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(a.minLevelToJoin);

		// A rank of zero or less shows as "?", and zero trophies shows as blank text.
		rankLabel.text = a.rank > 0 ? a.rank.ToString() : "?";
		totalTrophiesLabel.text = a.trophies > 0 ? a.trophies.ToString() : string.Empty;

		GuildEmblem emblem = guildEmblemCollection.GetFirstObject<GuildEmblem>();
		emblem.Init(a.guildId, a.level);

		if(a.hasDetails) {
			PopulateDetails();
		} else {
			memberRowCollection.gameObject.SetActive(false);
			loadingMembers.SetActive(true);

			NanoMainLoop.instance.alliances.InitiateGetDetails(a);
		}
	}

	/// <summary>
	/// Rebuilds all member rows, passing each row its index in the member list along with the
	/// alliance.
	/// </summary>
	public void PopulateDetails() {
		memberRowCollection.gameObject.SetActive(true);
		loadingMembers.SetActive(false);

		memberRowCollection.Clear(false);

		for(int i=0; i<alliance.members.Count; i++) {
			NanoOtherPlayer p = alliance.members[i];

			AllianceMemberRow row = memberRowCollection.GetNewObject<AllianceMemberRow>();

			row.InitAsPlayer(i, p, alliance);
		}
	}

	public void EditClicked() {
		EditAlliancePopup.Activate(alliance);
	}

	public void JoinClicked() {
		// Checks run in order and the first failure shows a message and stops: level first, then
		// capacity. For example, level 4 against a minimum of 5 stops here. Only a player already
		// in an alliance is asked to confirm leaving before joining.
		if(NanoMainLoop.instance.pdata.PlayerLevel() < alliance.minLevelToJoin) {
			GenericPopup.instance.Activate(
				LS.Get("w.alliance.title.no_min_level"),
				LS.Format("w.alliance.text.no_min_level_X", alliance.minLevelToJoin));

			return;
		}

		if(alliance.MemberCount() >= NanoMainLoop.instance.alliances.guildMaxMembers) {
			GenericPopup.instance.Activate(
				LS.Get("w.alliance.title.alliance_full"),
				LS.Get("w.alliance.text.alliance_full"));

			return;
		}

		if(Alliance.my != null) {
			ConfirmGenericPopup.instance.Activate(
				LS.Get("w.player.title.leave_alliance"),
				LS.Get("w.player.text.leave_alliance"),
				ReallyJoin);
		} else {
			ReallyJoin();
		}
	}

	void ReallyJoin() {
		NanoMainLoop.instance.alliances.InitiateJoinAlliance(alliance);
	}
}
