/*
 * Shows a player name and a team level badge for one best-score row.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarpBestScoreNode : MonoBehaviour
{
	// Inspector
	public Text nameLabel;
	public Collection playerLevelCollection;

	public void Init(string name, int teamLevel)
	{
		nameLabel.text = name;
		playerLevelCollection.GetFirstObject<PlayerLevelBadge>().ShowLevel(teamLevel);
	}
}
