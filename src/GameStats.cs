using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle HUD's score panel: the scrap points each side has gathered in the battle.
/// </summary>
public class GameStats : MonoBehaviour {
	public Text playerPointsLabel;
	public Text enemyPointsLabel;

	// A bot hauling a corpse earns this much for each drag step.
	const float DRAGGING_POINTS = 1f;

	float playerPoints;
	float enemyPoints;

	public void Init() {
		playerPoints = 0f;
		enemyPoints = 0f;
		playerPointsLabel.text = "0";
		enemyPointsLabel.text = "0";
	}

	public void AddPoints(float points, bool isEnemy) {
		if (isEnemy) {
			enemyPoints += points;
			enemyPointsLabel.text = PUtils.RoundToInt(enemyPoints).ToString();
		} else {
			playerPoints += points;
			playerPointsLabel.text = PUtils.RoundToInt(playerPoints).ToString();
		}
	}

	public void AddDraggingPoints(bool isEnemy) {
		AddPoints(DRAGGING_POINTS, isEnemy);
	}
}
