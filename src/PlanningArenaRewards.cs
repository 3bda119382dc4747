/*
 * Shows the trophy reward and the extra own bots for attacking the active defense, both 0 for the
 * player's own defense. When there is reinforcement, the labels first show the values for one
 * fewer attempt and then animate to the current ones.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlanningArenaRewards : MonoBehaviour
{
	public Text rewardLabel;
	public Text reinforcementLabel;

	int reward;
	int reinforcement;

	void Awake()
	{
		iTween.Init(rewardLabel.gameObject);
		iTween.Init(reinforcementLabel.gameObject);
	}

	public void Show()
	{
		NanoMainLoop master = NanoMainLoop.instance;
		PlayerDefense defense = master.map.activeDefense;
		int timesTried = defense.timesTriedToWin;
		reward = defense.IsOwn() ? 0 : Config.Multiplayer.AttackerTrophyMod(master.pdata.pvpTrophies, defense.defender.pvpTrophies, 1, timesTried);
		reinforcement = defense.IsOwn() ? 0 : Config.Multiplayer.ExtraOwnBots(timesTried);

		// Resets scale in case an earlier punch was cut short.
		rewardLabel.transform.localScale = Vector3.one;
		reinforcementLabel.transform.localScale = Vector3.one;

		if (reinforcement > 0)
		{
			// The previous attempt count is kept at 0 or above for the reward formula.
			int previousTimesTried = Mathf.Max(0, timesTried - 1);
			int previousReward = Config.Multiplayer.AttackerTrophyMod(master.pdata.pvpTrophies, defense.defender.pvpTrophies, 1, previousTimesTried);
			int previousReinforcement = Config.Multiplayer.ExtraOwnBots(timesTried - 1);
			rewardLabel.text = previousReward.ToString();
			reinforcementLabel.text = previousReinforcement.ToString();
			// AnimateIn reveals the new values: after 0.7 s the reinforcement label punches and
			// updates, and 0.6 s later the reward label does.
			StartCoroutine(AnimateIn());
		}
		else
		{
			rewardLabel.text = reward.ToString();
			reinforcementLabel.text = reinforcement.ToString();
		}
	}

	IEnumerator AnimateIn()
	{
		yield return new WaitForSeconds(0.7f);
		reinforcementLabel.transform.localScale = Vector3.one;
		iTween.PunchScale(reinforcementLabel.gameObject, Vector3.one * 3f, 0.9f);
		reinforcementLabel.text = reinforcement.ToString();
		yield return new WaitForSeconds(0.6f);
		rewardLabel.transform.localScale = Vector3.one;
		iTween.PunchScale(rewardLabel.gameObject, Vector3.one * 3f, 0.9f);
		rewardLabel.text = reward.ToString();
	}
}
