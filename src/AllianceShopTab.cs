/*
 * With an alliance, shows its name, emblem and progress toward the next alliance level, and a full
 * bar with no label at max level. The hack sale icons are rebuilt on every refresh from the meta
 * list, using alliance level 0 when the player has none.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllianceShopTab : MonoBehaviour {

	public Text allianceNameLabel;

	public Collection guildEmblemCollection;

	public Image alliancePointsBar;
	public Text alliancePointsLabel;

	public Collection hacksForSaleCollection;

	public GameObject noAllianceContainer;

	NanoMainLoop master;

	public void Refresh() {
		master = NanoMainLoop.instance;

		Alliance al = Alliance.my;

		noAllianceContainer.SetActive(al == null);

		int allianceLevel = 0;

		if(al != null) {
			allianceLevel = al.level;

			allianceNameLabel.text = al.name;

			GuildEmblem emblem = guildEmblemCollection.GetFirstObject<GuildEmblem>();
			emblem.Init(al.guildId, allianceLevel);

			int thisLevelPointNeed = master.alliances.AllianceLevelPointNeed(allianceLevel);
			int nextLevelPointNeed = master.alliances.AllianceLevelPointNeed(allianceLevel+1);

			if(master.alliances.IsMaxLevel(allianceLevel)) {
				alliancePointsBar.fillAmount = 1f;
				alliancePointsLabel.text = string.Empty;
			} else {
				// Progress counts only points earned within the current level, and 1f forces float
				// division. With 150 points, a current level at 100 and the next at 300, the bar
				// fills 50/200 = 0.25 and reads "50/200".
				alliancePointsBar.fillAmount = 1f*(al.guildPoints-thisLevelPointNeed) / (nextLevelPointNeed-thisLevelPointNeed);
				alliancePointsLabel.text = (al.guildPoints-thisLevelPointNeed) + "/" + (nextLevelPointNeed-thisLevelPointNeed);
			}
		}

		PartIcon[] icons = hacksForSaleCollection.Create<PartIcon>(master.meta.guildHacks.Length);
		for(int i=0; i<icons.Length; i++) {
			HackForSale sale = master.meta.guildHacks[i];
			icons[i].InitAsHackForSale(sale, allianceLevel);
		}
	}
}
