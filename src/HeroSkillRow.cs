/*
 * Shows one skill of a hero bot as a row with its level, title, description and upgrade button,
 * and spends a skill point when an upgrade is allowed. Init reads the level and unassigned points
 * from the bot model. UpgradeClicked re-checks both against the bot's current maximum skill level,
 * then either calls ReallyUpgrade or plays a failure animation with a reason. ReallyUpgrade raises
 * the level directly on the model, refreshes defense, flags, the skills popup and inventory, and
 * marks the save as pending.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroSkillRow : MonoBehaviour {
	public SmallItemImage skillImage;
	public CanvasGroup skillContent;
	public NanoButton skillUpgradeButton;
	public Text skillUpgradeButtonLabel;
	public GameObject newUnlockPossibilityIndicator;
	public Text skillLevelLabel;
	public Text skillTitleLabel;
	public Text skillDescriptionLabel;
	public GameObject specialCooldownTimes;
	public Text specialLoadTime;
	public Text specialReloadTime;
	public Animator failedUpgradeAnimator;
	public Text failedLabel;
	public Animator skillPickedAnimator;

	NanoBotModel bot;
	int skillIndex;
	int skillLevel;
	NanoMainLoop master;

	public void Init(NanoBotModel bot, int skillIndex) {
		master = NanoMainLoop.instance;
		this.bot = bot;
		this.skillIndex = skillIndex;
		skillLevel = bot.HeroSkillLevel(false, skillIndex);
		skillImage.InitAsSkill(bot, skillIndex);
		int skillPoints = bot.UnassignedSkillPoints();

		// A locked skill (level 0) with no points to spend is dimmed to half alpha; a locked skill
		// with points gets the new-unlock indicator instead.
		bool isDisabled = (skillLevel == 0) && skillPoints == 0;

		skillContent.alpha = isDisabled ? 0.5f : 1;
		skillLevelLabel.text = "" + skillLevel;
		skillUpgradeButtonLabel.text = LS.ToMyUpper((skillLevel == 0 ? LS.Get("w.skills.button.unlock") : LS.Get("w.skills.button.upgrade")));

		newUnlockPossibilityIndicator.SetActive((skillLevel == 0) && skillPoints > 0);
		skillTitleLabel.text = (bot.HeroSkillTitle(skillIndex));
		int level = bot.HeroSkillLevel(false, skillIndex);
		skillDescriptionLabel.text = (bot.HeroSkillShortDescription(skillIndex, level));
		// The button is hidden only at the configured absolute maximum; below it, it stays visible
		// and is highlighted only when a point is free and the level is under the bot's current
		// cap.
		skillUpgradeButton.gameObject.SetActive(level < Config.Stats.skillMaxLevel);
		skillUpgradeButton.SetHighlighted(skillPoints > 0 && level < bot.MaxSkillLevel());
		// Only skill 0 of an elite bot shows load and reload times; cooldowns are counted in
		// turns, so with 10 turns per second a cooldown of 30 turns shows as 3.0s.
		bool hasCooldown = (skillIndex == 0) && bot.Elite();
		specialCooldownTimes.SetActive(hasCooldown);
		if(hasCooldown) {
			specialLoadTime.text = "" + (((bot.HeroSpecialCooldown(false, true) / GameMap.TURNS_PER_SECOND_FLOAT)).ToString("0.0") + "s");
			specialReloadTime.text = "" + (((bot.HeroSpecialCooldown(false, false) / GameMap.TURNS_PER_SECOND_FLOAT)).ToString("0.0") + "s");
		}
		failedUpgradeAnimator.gameObject.SetActive(false);
	}
	public void SkillClicked() {
		NanoMainLoop.instance.infoOverlay.InitForSkill(skillImage.gameObject, bot, skillIndex, false, true);
	}
	public void UpgradeClicked() {
		int skillLevel = bot.HeroSkillLevel(false, skillIndex);
		if (bot.UnassignedSkillPoints() > 0 && skillLevel < bot.MaxSkillLevel()) {
			ReallyUpgrade();
		} else {
			if (NanoMeta.debugLogging) Debug.Log("---- cannot upgrade");
			failedUpgradeAnimator.gameObject.SetActive(true);
			failedUpgradeAnimator.SetTrigger("play");
			// Below the cap the missing piece is skill points, which come with the bot's upgrades;
			// at the cap (two above the lowest skill) the other skills must be upgraded first.
			if (skillLevel < bot.MaxSkillLevel()) {
				failedLabel.text = LS.ToMyUpper(LS.Format("w.skills.text.requires_bot_upgrade"));
			} else {
				failedLabel.text = LS.ToMyUpper(LS.Format("w.skills.text.requires_other_upgrade"));
			}
		}
	}
	public void ReallyUpgrade() {
		bot.skillLevel[skillIndex]++;
		master.pvp.UpdateDefense();
		bot.UpdateFlags();
		SkillsPopup.instance.Refresh();
		Inventory.instance.Refresh(false);
		master.meta.lazySave = true;
		AnalyticsHub.TrackSkillUpgrade((int)bot.btype, skillIndex, bot.skillLevel[skillIndex]);
		PlaySkillUpAnimation();
	}
	void PlaySkillUpAnimation() {
		skillPickedAnimator.gameObject.SetActive(true);
		skillPickedAnimator.SetTrigger("play");
	}
}
