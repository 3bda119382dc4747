/*
 * Grants every pending donation when the popup shows: each donation id is logged as claimed, its
 * hack parts are added, and a row displays it. The list is then emptied so a later show cannot
 * grant the same donations again, and the player data is flagged for saving.
 */
using UnityEngine;

public class AllianceHacksClaimPopup : PanelWindow {
	public Collection claimedHackCollection;

	protected override void ExtraShow() {
		int hacksToClaim = Alliance.HacksToClaim(master.meta.seasonStartTs);

		if(hacksToClaim == 0 && NanoMeta.debugLogging) {
			Debug.Log("No hacks to claim, after all!");
		}

		HackDonationRow[] rows = claimedHackCollection.Create<HackDonationRow>(Alliance.my.donations.Count, false);
		for(int i=0; i<Alliance.my.donations.Count; i++) {
			HackDonation donation = Alliance.my.donations[i];
		
			// For tracking
			master.pdata.claimedHacks.Add(donation.donationId);
			
			NanoPart.AddPart(donation.hackPartNo, donation.amount);

			rows[i].Init(donation);
		}

		Alliance.my.donations.Clear();

		master.pdata.shouldSerialize = true;
	}
}
