/*
 * Fills a stat panel for a bot with immunity icons, attack, body and speed, attack type and range,
 * and attack frequency. For each stat it compares a base value, taken at level 1 as a non-enemy,
 * with the final value for the given side. SetBonusAndFinal shows the bonus and total only when
 * the final value is higher.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemStats : MonoBehaviour {
	public Text atkLabel;
	public Text defLabel;
	public Text spdLabel;

	public Text atkBonusLabel;
	public Text defBonusLabel;
	public Text spdBonusLabel;

	public Text atkFinalLabel;
	public Text defFinalLabel;
	public Text spdFinalLabel;

	public Text dpsLabel;

	public Text attackTypeLabel;
	public Text attackRangeLabel;

	public GameObject acidIcon;
	public GameObject empIcon;
	public GameObject turretIcon;
	public GameObject thickIcon;

	/// <summary>
	/// With base 40 and final 55 this shows +15 and 55; a final equal to or below the base blanks
	/// both labels.
	/// </summary>
	void SetBonusAndFinal(int baseValue, int finalValue, Text bonusLabel, Text finalLabel) {
		if (finalValue > baseValue) {
			bonusLabel.text = PUtils.SignedInt(finalValue - baseValue);
			finalLabel.text = "" + finalValue;
		} else {
			bonusLabel.text = string.Empty;
			finalLabel.text = string.Empty;
		}
	}
	public void Init(NanoBotModel bot, bool isEnemy) {
		acidIcon.SetActive(bot.IsImmuneToAcid());
		empIcon.SetActive(bot.IsImmuneToEMP());
		turretIcon.SetActive(bot.IsImmuneToTurrets());
		thickIcon.SetActive(bot.IsThick());
		int baseAtk = bot.FinalAtk(1, false);
		int finalAtk = bot.FinalAtk(isEnemy);
		atkLabel.text = "" + baseAtk;
		SetBonusAndFinal(baseAtk, finalAtk, atkBonusLabel, atkFinalLabel);
		int baseDef = bot.FinalBody(1, false);
		int finalDef = bot.FinalBody(isEnemy);
		defLabel.text = "" + baseDef;
		SetBonusAndFinal(baseDef, finalDef, defBonusLabel, defFinalLabel);
		int baseSpd = bot.FinalSpeed(1, false);
		int finalSpd = bot.FinalSpeed(isEnemy);
		spdLabel.text = "" + baseSpd;
		SetBonusAndFinal(baseSpd, finalSpd, spdBonusLabel, spdFinalLabel);
		attackTypeLabel.text = bot.HeroAttackInfo();
		float range = bot.AttackRange(isEnemy);
		if (range > NanoBotModel.MELEE) {
			attackRangeLabel.text = LS.Format("w.summary.text.attack_range_X", range.ToString("0.0"));
		} else attackRangeLabel.text = LS.Get("w.summary.text.attack_melee");
		// Frequency is the reciprocal of reload time, so a reload of 0.5 shows 2.0.
		dpsLabel.text = LS.Format("w.summary.text.freq_X", 
			(1f / bot.BasicAttackReloadTime(isEnemy)).ToString("0.0")) ;
	}
}
