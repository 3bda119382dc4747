/*
 * Animates one hero's experience bar on a reward screen. Init shows the hero's icon at its old
 * level, sets the bar to the start fill and stores the target; Update then grows the fill each
 * frame while the loot window's showXp flag is set. When the bar reaches full, the level-up
 * containers appear and the icon switches to the model's current level.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroRewardIcon : MonoBehaviour {
	public GameObject levelUpContainer1;
	public GameObject levelUpContainer2;
	public GameObject maxedContainer;
	public Image xpBarFill;
	public Text xpAmountLabel;
	public Collection inventoryIconCollection;
	InventoryIcon icon;
	NanoBotModel model;
	float targetFill;
	/// <summary>
	/// Fraction of the bar filled per real second, so a full bar takes 2 seconds and 0.2 to 0.8
	/// takes 1.2 seconds; unscaled time keeps it moving even when the time scale is 0.
	/// </summary>
	static readonly float fillPercentPerSecond = 0.5f;

	void Update() {
		if (xpBarFill.fillAmount < targetFill && LootWindow.instance.showXp) {
			xpBarFill.fillAmount = Mathf.Clamp(xpBarFill.fillAmount + Time.unscaledDeltaTime * fillPercentPerSecond,
			                                   0, targetFill);
			// Fill is clamped to the target, so this fires only when the target is 1, and only
			// once, because the bar then stops growing.
			if (xpBarFill.fillAmount == 1) {
				levelUpContainer1.SetActive(true);
				levelUpContainer2.SetActive(true);
				icon.UpdateForcedLevel(model.level);
			}
		}
	}
	public void Init(NanoBotModel model, int oldLevel, int xp, float startFill, float targetFill) {
		this.model = model;
		if (NanoMeta.debugLogging) Debug.Log("Fill " + model.Name() + " xp from " + startFill + " to " + targetFill);
		icon = inventoryIconCollection.GetCollection<InventoryIcon>()[0];
		icon.Init(model, isAttack:false, forcedLevel:oldLevel);
		levelUpContainer1.SetActive(false);
		levelUpContainer2.SetActive(false);
		maxedContainer.SetActive(startFill == 1);
		xpAmountLabel.text = LS.Format("ui.generic.more_xp", xp);
		xpBarFill.fillAmount = startFill;
		this.targetFill = targetFill;
	}
}
