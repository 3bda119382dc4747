/*
 * Shows the level number and activates one background for it: level 1 uses the first, and levels
 * beyond the last background use the last.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelBadge : MonoBehaviour
{
	public Text playerLevelLabel;
	public GameObject[] playerLevelBackgrounds;

	public void ShowLevel(int level)
	{
		playerLevelLabel.text = level.ToString();
		int skin = Mathf.Clamp(level - 1, 0, playerLevelBackgrounds.Length - 1);
		for (int i = 0; i < playerLevelBackgrounds.Length; i++)
		{
			playerLevelBackgrounds[i].SetActive(i == skin);
		}
	}
}
