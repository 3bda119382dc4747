/*
 * Shows one info popup at a time (a skill, part or tip box) next to the UI element that was
 * pointed at, with a full-screen clicker to dismiss it. SetType activates only the box for the
 * current type, and the clicker whenever any box is shown. Each Init method centers the box's
 * outer rect on the pointed element, then shifts the inner box sideways toward the middle so it
 * stays on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoOverlay : MonoBehaviour {
	/// <summary>
	/// Reference canvas width; positions are scaled by this over the screen height to get canvas
	/// units.
	/// </summary>
	const float SCREEN_WIDTH = 1136;

	public GameObject dismissClicker;
	public RectTransform skillBox;
	public RectTransform skillMainBox;
	public Text skillTitle;
	public Text skillDescription;
	public GameObject upgradeData;
	public Text skillUpgradeEffect;

	public RectTransform partBox;
	public RectTransform partMainBox;
	public Text partTitle;
	public Text partDescription;

	public RectTransform tipBox;
	public RectTransform tipMainBox;
	public Text tipDescription;

	enum Type {
		none,
		skillInfo,
		partInfo,
		tip,
	}

	Type currentType;

	void Awake() {
		SetType(Type.none);
	}

	void SetType (Type itype) {
		currentType = itype;
		dismissClicker.SetActive(!(itype == Type.none));
		skillBox.gameObject.SetActive(itype == Type.skillInfo);
		partBox.gameObject.SetActive(itype == Type.partInfo);
		tipBox.gameObject.SetActive(itype == Type.tip);
	}
	public bool IsActive() {
		return currentType != Type.none;
	}
	public void DismissClicked() {
		SetType(Type.none);
	}
	/// <summary>
	/// Scales the pointed element's center by 1136 over the screen height and returns the scaled x;
	/// at a height of 640 the factor is 1.775.
	/// </summary>
	float CenterAndFindColumn(GameObject pointed, RectTransform rect) {
		var center = PUtils.CenterOfRectInWorld(pointed);
		float factor = SCREEN_WIDTH / Screen.height;
		float xInUI = center.x * factor;
		rect.anchoredPosition = new Vector2(xInUI, center.y * factor);
		return xInUI;
	}
	public void InitForTip(GameObject pointed, string text) {
		// Turning the object off and on makes OnDisable and OnEnable run again on it and its
		// children each time a tip is shown.
		gameObject.SetActive(false);
		gameObject.SetActive(true);
		SetType(Type.tip);
		float column = CenterAndFindColumn(pointed, tipBox);
		// 320 minus the column pulls the inner box back toward the middle, clamped to 200 either
		// way; a column of 600 gives -280, which is clamped to -200.
		tipMainBox.anchoredPosition = new Vector2(Mathf.Clamp(320 - column, -200, 200), tipMainBox.anchoredPosition.y);
		tipDescription.text = text;
	}
	void InitSkillBox(GameObject pointed) {
		SetType(Type.skillInfo);
		float column = CenterAndFindColumn(pointed, skillBox);
		// Unlike the tip and part boxes, the skill box offset is not clamped.
		skillMainBox.anchoredPosition = new Vector2(320 - column, skillMainBox.anchoredPosition.y);
		gameObject.SetActive(false);
		gameObject.SetActive(true);
	}
	public void InitForSkill(GameObject pointed, NanoBotModel model, int skillIndex, bool isEnemy, bool showUpgrade) {
		InitSkillBox(pointed);
		skillTitle.text = LS.ToMyUpper(model.HeroSkillTitle(skillIndex));
		skillDescription.text = model.HeroSkillLongInfo(skillIndex, model.HeroSkillLevel(isEnemy, skillIndex));
		upgradeData.SetActive(showUpgrade);
		if (showUpgrade) skillUpgradeEffect.text = model.SkillUpgradeEffect(skillIndex);
	}
	public void InitForBuilding(GameObject pointed, Building building) {
		if (building.isEnemy && building.IsSpawnPoint()) {
			string prefix = building.buildingType == Building.MainType.toughEnemy ?
				LS.Get("info.minimap.enemy_tough_spawn") : LS.Get("info.minimap.enemy_weak_spawn");
			InitForTip(pointed, prefix + " " + LS.Get("info.minimap." + building.spawnSpeed));
		} else {
			InitForTip(pointed, LS.Get("info.building." + building.buildingType + ".desc"));
		}
	}
	public void InitForSimpleTip(GameObject pointed, int partId, bool showInventory) {
		SetType(Type.partInfo);
		float column = CenterAndFindColumn(pointed, partBox);
		partMainBox.anchoredPosition = new Vector2(Mathf.Clamp(320 - column, -300, 300), partMainBox.anchoredPosition.y);
		partTitle.text = LS.ToMyUpper(NanoPart.Name(partId));
		partDescription.text = NanoPart.LongInfo(partId);
		gameObject.SetActive(false);
		gameObject.SetActive(true);
	}
}
