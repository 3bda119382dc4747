/*
 * Drives a building's floating HUD icon: the health bar with dividers, spawn-progress and big-wave
 * sliders, the elite reserve count, the timer fill and the spawn-speed arrows. Init binds the
 * building, places the icon from its grid position and sets the starting bars. While the map runs,
 * Update hides the icon for an inactive building, runs InitForGame once on the first active frame
 * and refreshes the bars every frame. UpdateSpawnBar is called separately and redraws the arrows
 * only when their count changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingIcon : MonoBehaviour {

	public GameObject eliteLevelContainer;
	public Text eliteLevelLabel;
	public Image damageSlider;
	public Image[] damageBarDividers;
	public GameObject spawnSlider;
	public Image spawnStateSlider;
	public GameObject bigWaveSlider;
	public Image bigWaveStateSlider;
	public Image[] spawnSpeedIndicators;
	public GameObject buildingTimer;
	public Image timeLeftImage;

	private NanoMainLoop master;
	private Building building;
	private RectTransform hpBarRT;
	private bool initedForGame;
	private int oldArrows;

	/// <summary>
	/// Width of the bar at full health, in UI units; the health width and the divider positions are
	/// scaled from it.
	/// </summary>
	private readonly float BAR_WIDTH = 80;

	void Awake() {
		hpBarRT = damageSlider.gameObject.GetComponent<RectTransform>();
	}

	void Start() {
		transform.localScale = Vector3.one;
	}
	
	void Update() {
		// if destroyed, return silently needed for calls where nobody has canceled the execution (=instakills)
		if (building == null) {
			Destroy (gameObject);
			return;
		}
		if (master.map.Running ()) {
			// An inactive building hides the icon.
			if (!building.IsActive()) {
				gameObject.SetActive(false);
			} else {
				if (!initedForGame) {
					InitForGame();
				}
				if (building.IsSpawnPoint()) {
					// Scrap over the spawn threshold, clamped to 0..1. Both sliders get the same
					// fill, but only the one matching spawningBiggerWave is shown.
					spawnStateSlider.fillAmount = Mathf.Clamp01(building.scrap / building.SpawnThreshold());
					bigWaveStateSlider.fillAmount = Mathf.Clamp01(building.scrap / building.SpawnThreshold());
					spawnSlider.SetActive(!building.spawningBiggerWave);
					bigWaveSlider.SetActive(building.spawningBiggerWave);
					// The bot reserve count is hidden during the nuke aftermath.
					if (building.botReserve > 0 && !master.map.OnNukeAftermath()) {
						eliteLevelContainer.SetActive(true);
						eliteLevelLabel.text = "" + building.botReserve;
					} else {
						eliteLevelContainer.SetActive(false);
					}
				}
				float fill = building.TimePercentLeft(master.map.turn);
				// A negative result leaves the timer image as it was.
				if (fill >= 0f) {
					timeLeftImage.fillAmount = fill;
				}
				UpdateHPBar(building.DamageValue());
			}
		}
	}

	public void UpdateHPBar(float health) {
		// health is a fraction; for example 0.25 gives a width of 20, and values outside 0..1 are
		// clamped.
		hpBarRT.sizeDelta = new Vector2(Mathf.Clamp01(health) * BAR_WIDTH, hpBarRT.sizeDelta.y);
	}

	private void SetHPBar() {
		hpBarRT.sizeDelta = new Vector2(BAR_WIDTH, hpBarRT.sizeDelta.y);
		int installedHp = building.body;
		int noOfDividers = 0;
		float normalHpMultiplier = 1f;
		if (installedHp > 1100) {
			// One divider per extra 1000 hp above 1100. For example, body 3100 gives
			// ceil(3000/1000)-1 = 2 dividers and a multiplier of 3.1, so they sit at about 25.8
			// and 51.6.
			noOfDividers = Mathf.CeilToInt((installedHp - 100f)/1000f) - 1;
			normalHpMultiplier = installedHp / 1000f;
		}
		for (int i=0; i<damageBarDividers.Length; i++) {
			damageBarDividers[i].gameObject.SetActive(i < noOfDividers);
			if (i < noOfDividers) {
				damageBarDividers[i].GetComponent<RectTransform>().anchoredPosition = new Vector2((i + 1f)*BAR_WIDTH/normalHpMultiplier, 0);
			}
		}
	}

	private void InitForGame() {
		eliteLevelContainer.SetActive (false);
		spawnStateSlider.fillAmount = 0;
		SetHPBar();
		buildingTimer.SetActive(building.TimePercentLeft (master.map.turn) > 0f);
		gameObject.SetActive (true);
		initedForGame = true;
	}

	public void UpdateSpawnBar() {
		if (building.IsSpawnPoint()) {
			// For example, secondsToSpawn 11 gives round(44/11)-1 = 3 arrows; the result is
			// clamped to 0..5.
			int arrows = Mathf.Clamp(PUtils.RoundToInt(44f/building.secondsToSpawn) - 1, 0, 5);
			// oldArrows is set to -99 in Init, so the first call always draws. A non-positive
			// secondsToSpawn changes nothing.
			if (arrows != oldArrows && building.secondsToSpawn > 0) {
				for (int i=0; i<spawnSpeedIndicators.Length; i++) {
					spawnSpeedIndicators[i].gameObject.SetActive(i < arrows);
				}
				oldArrows = arrows;
			}
		}
	}

	private void SetPosition() {
		int x = building.pos.x;
		int y = building.pos.y;
		Vector3 iconOffset = building.ingameIconPointer.localPosition;
		// The icon pointer's local offset is rounded and added to the building's grid position
		// before the HUD converts it to an anchored position.
		gameObject.GetComponent<RectTransform>().anchoredPosition = master.hud.IconPositionByGridPos(new Pos(x+PUtils.RoundToInt(iconOffset.x), y+PUtils.RoundToInt(iconOffset.y)));
	}

	public void Init(Building building) {
		master = NanoMainLoop.instance;
		this.building = building;
		initedForGame = false;
		oldArrows = -99;
		damageSlider.gameObject.SetActive(true);
		buildingTimer.SetActive(false);
		spawnSlider.gameObject.SetActive(building.IsSpawnPoint());
		bigWaveSlider.SetActive(false);
		UpdateSpawnBar();
		SetHPBar();
		spawnStateSlider.fillAmount = Mathf.Clamp01(building.scrap / building.SpawnThreshold());
		bigWaveStateSlider.fillAmount = Mathf.Clamp01(building.scrap / building.SpawnThreshold());
		// The initial bot cloud size is labelled only for spawn points while the map is
		// configuring.
		bool hasEliteLevel = building.IsSpawnPoint() && master.map.IsConfiguring();
		eliteLevelContainer.SetActive(hasEliteLevel);
		if (hasEliteLevel) {
			eliteLevelLabel.text = "" + building.initialBotCloudSize;
		}
		SetPosition ();
		gameObject.SetActive(building.IsActive());
	}

}
