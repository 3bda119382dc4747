/*
 * Grays out a special-ability icon and fills its timer background while a cooldown runs, either
 * for a hero's special or, when no hero is given, for the map's hero-spawn cooldown. Update polls
 * the time left each frame: a positive value starts the cooldown, and zero ends it and plays the
 * ready animation. Freezing grays the icon separately, and the gray lifts only when neither the
 * cooldown nor the freeze still holds.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconCooldown : MonoBehaviour {
	public Image cooldownTimerBg;
	public Image iconImage;
	public Image iconImageBg;
	public Material grayedOut;
	public Color grayedOutColor;
	public float disabledAlpha;
	public CanvasGroup groupToDisable;
	public Animator animator;
	NanoBot hero;
	bool inCooldown;
	bool isGrayedOut;
	bool grayedBecauseFrozen;
	NanoMainLoop master;

	/// <summary>
	/// Until Init supplies the main loop the icon hides itself, because Update needs master for the
	/// spawn cooldown.
	/// </summary>
	void Awake() {
		if (master == null) {
			gameObject.SetActive(false);
		}
	}

	void Update() {
		if (hero != null && hero.IsFrozen()) {
			grayedBecauseFrozen = true;
			MakeGrayedout();
		}
		if (inCooldown) {
			UpdateIcon();
			if (GetTimeLeft() == 0) EndCooldown();
		} else {
			if (GetTimeLeft() > 0) StartCooldown();
			else if (grayedBecauseFrozen && hero != null && !hero.IsFrozen()) {
				RemoveGrayedOut();
				grayedBecauseFrozen = false;
			}
		}
	}
	public bool isDisabled { get; private set; }
	public void SetDisabled() {
		MakeGrayedout();
		groupToDisable.alpha = disabledAlpha;
		// Hero and master are cleared, so Init must run again before the icon can show.
		gameObject.SetActive(false);
		hero = null;
		master = null;
		isDisabled = true;
	}
	public void Init(NanoBot hero = null) {
		master = NanoMainLoop.instance;
		this.hero = hero;
		cooldownTimerBg.gameObject.SetActive(true);
		gameObject.SetActive(true);
		RemoveGrayedOut();
		groupToDisable.alpha = 1;
		UpdateIcon();
		inCooldown = false;
		isDisabled = false;
	}
	void StartCooldown() {
		MakeGrayedout();
		inCooldown = true;
	}
	void MakeGrayedout() {
		// The flag stops material and color from being reassigned every frame while frozen.
		if (!isGrayedOut) {
			isGrayedOut = true;
			iconImage.material = grayedOut;
			iconImage.color = grayedOutColor;
			iconImageBg.material = grayedOut;
			iconImageBg.color = grayedOutColor;
		}
	}
	void RemoveGrayedOut() {
		isGrayedOut = false;
		iconImage.material = null;
		iconImage.color = Color.white;
		iconImageBg.material = null;
		iconImageBg.color = Color.white;
	}
	void EndCooldown() {
		if (hero == null || !hero.IsFrozen()) RemoveGrayedOut();
		animator.gameObject.SetActive(true);
		animator.SetTrigger("play");
		inCooldown = false;
		cooldownTimerBg.fillAmount = 0;
	}
	void UpdateIcon() {
		cooldownTimerBg.fillAmount = GetFillAmount();
	}
	float GetFillAmount() {
		if (hero == null) return master.map.SpawnHeroCooldownPercent();
		return hero.SpecialCooldownLeftPercent();
	}
	float GetTimeLeft() {
		if (hero == null) return master.map.SpawnHeroCooldownSeconds();
		return hero.SpecialCooldownLeftSeconds();
	}
}
