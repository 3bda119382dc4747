/*
 * Scene root for a battle map. Awake switches to the boot scene if the game core isn't loaded,
 * recording this scene as the map to load; otherwise it hides the start content and starts the
 * cloud animation. Start registers the map with the main loop and adds effect prefabs for the
 * active world on high quality. Update hides the configuration background effects once the map can
 * be stored. ToPos turns transforms into grid cells measured from a tagged field root.
 */
using UnityEngine;

public class MapRoot : MonoBehaviour {

	public enum SpecialRule {
		none,
		rareBiggerWaves,
		commonBiggerWaves
	}

	public static readonly Vector3 gizmoOffset = new Vector3(0.5f, 0.5f); // so that it lines up with MapRoot.ToPos result

	public Color ambientColor;
	public float ambientIntensity;

	public GameObject cameraContainer;

	public GameObject cloudAnimation;

	public GameObject[] sharedWorldEffects;

	public GameObject[] trainingWorldEffects;
	public GameObject[] firstWorldEffects;
	public GameObject[] titansWorldEffects;
	public GameObject[] breakableWorldEffects;
	public GameObject[] turretsWorldEffects;
	public GameObject[] advancedWorldEffects;
	public GameObject[] acidWorldEffects;
	public GameObject[] trickyWorldEffects;
	public GameObject[] finalWorldEffects;
	public GameObject[] warpWorldEffects;

	public Transform mapObjectsRoot;

	public GameObject onGameStartContent;
	public Transform particlesContainer;

	public CC_BrightnessContrastGamma irCamGamaCorrection;

	public GameObject configMapBg;
	public GameObject configMapBgEffect1;
	public GameObject configMapBgEffect2;

	[Space(30f)]
	public SpecialRule specialRule;

	[Range(0, 10)]
	public int enemyTechLevel;

	[Range(0, 99)]
	public int enemyInitialBonusScrap;

	public int mapNoForTesting;

	GameMap map;
	/// <summary>
	/// Set the first time the configured map becomes storable; ShowConfigMapBg clears it so the
	/// effects can be hidden again.
	/// </summary>
	bool hasBeenFine;

	void OnDrawGizmos() {
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(transform.position + gizmoOffset, new Vector3(GameMap.XSIZE, GameMap.YSIZE, 0f));
	}

	void Awake() {
		if(NanoMeta.instance == null) {
			NanoMeta.mapToLoad = Application.loadedLevelName;
			Debug.Log("Loading HUD and game core...");
			Application.LoadLevel("nano-boot");
		} else {
			if(onGameStartContent != null) {
				onGameStartContent.SetActive(false);
			}

			iTween.Init(cameraContainer);

			EnableStartAnimation();
		}
	}

	void Start() {
		NanoMainLoop loop = NanoMainLoop.instance;
		if(loop != null) {
			Camera cam = cameraContainer.GetComponentInChildren<Camera>();
			loop.hud.RepositionHud(cam, loop.map.nanoBotField);

			loop.map.LevelLoaded(this);

			// Gamma correction is off only in the "turrets" world.
			irCamGamaCorrection.enabled = loop.map.activeWorld.worldId != "turrets";

			// World effects appear only on high quality: the shared set for every world, plus the
			// set whose id matches the active world, each parented to this root.
			if(NanoQuality.qualityLevel == NanoQuality.NanoQualityLevel.high) {
				InstantiateWorldEffect(sharedWorldEffects);

				if(loop.map.activeWorld.worldId == "training") {
					InstantiateWorldEffect(trainingWorldEffects);
				}
				
				if(loop.map.activeWorld.worldId == "first") {
					InstantiateWorldEffect(firstWorldEffects);
				}

				if(loop.map.activeWorld.worldId == "titans") {
					InstantiateWorldEffect(titansWorldEffects);
				}

				if(loop.map.activeWorld.worldId == "breakable") {
					InstantiateWorldEffect(breakableWorldEffects);
				}

				if(loop.map.activeWorld.worldId == "turrets") {
					InstantiateWorldEffect(turretsWorldEffects);
				}

				if(loop.map.activeWorld.worldId == "advanced") {
					InstantiateWorldEffect(advancedWorldEffects);
				}

				if(loop.map.activeWorld.worldId == "acid") {
					InstantiateWorldEffect(acidWorldEffects);
				}

				if(loop.map.activeWorld.worldId == "tricky") {
					InstantiateWorldEffect(trickyWorldEffects);
				}

				if(loop.map.activeWorld.worldId == "final") {
					InstantiateWorldEffect(finalWorldEffects);
				}

				if(loop.map.activeWorld.worldId == "warp") {
					InstantiateWorldEffect(warpWorldEffects);
				}
			}
		}
	}

	void Update() {
		if(map == null && NanoMainLoop.instance != null) {
			map = NanoMainLoop.instance.map;
		}

		if(map != null && map.IsConfiguring()) {
			// Fires once per configuring period: the first frame the map can be stored, both
			// background effects are hidden until ShowConfigMapBg shows them again.
			if(!hasBeenFine && map.CanStore()) {
				hasBeenFine = true;

				configMapBgEffect1.SetActive(false);
				configMapBgEffect2.SetActive(false);
			}
		}
	}

	public void Show(bool show) {
		gameObject.SetActive(show);

		if(show) {
			// We reactivate the self lightning
			RenderSettings.ambientLight = ambientColor;
			RenderSettings.ambientIntensity = ambientIntensity;
		}
	}

	void InstantiateWorldEffect(GameObject[] prefabs) {
		for(int i=0; i<prefabs.Length; i++) {
			PUtils.CleanInstantiate(prefabs[i], transform, false);
		}
	}

	public void EnableStartAnimation() {
		if(cloudAnimation != null) {
			if(NanoMeta.debugLogging) {
				Debug.Log("Enabling camera animation...");
			}
			cloudAnimation.SetActive(true);
		}
	}

	public void SetBulletTimeEnabled(bool enabled) {
		if(cloudAnimation != null) {
			// Not allowed 2 enabled cloud animations at the same time!
			cloudAnimation.SetActive(false);
		}
	}

	public void StartAttack() {
		if(onGameStartContent != null) {
			onGameStartContent.SetActive(true);
		}
	}

	// to position helper
	public static Pos ToPos(Transform t) {
		// Walks up at most ten parents looking for the "fieldPositionRoot" tag and measures the
		// position from it. With the root at (10,0) and the transform at (13,5), the offset is
		// (3,5) before rounding. If no root is found, the raw world position is used; missing
		// parents warn only once scenes are loaded, while ten untagged parents always warn.
		Transform ancestor = t;
		Vector3 localPosition = t.position;

		for(int i=0; i<10; i++) {
			ancestor = ancestor.parent;
			
			if(ancestor == null) {
				if(NanoMeta.scenesLoaded) {
					Debug.LogWarning("Cannot find fieldPositionRoot from parents for transform " + t.name);
				}
				break;
			}

			if(ancestor.tag == "fieldPositionRoot") {
				localPosition = t.position - ancestor.position;
				break;
			} else {
				if(i == 9) {
					Debug.LogWarning("Cannot find fieldPositionRoot for transform " + t.name);
				}
			}
		}

		int x = PUtils.RoundToInt(localPosition.x);
		int y = PUtils.RoundToInt(localPosition.y);
		return new Pos(x, y);
	}

	public void ShowConfigMapBg(bool show) {
		configMapBg.SetActive(show);

		// show effect again
		if(show) {
			configMapBgEffect1.SetActive(true);
			configMapBgEffect2.SetActive(true);

			// Re-arms Update so the effects hide again once the map becomes storable.
			hasBeenFine = false;
		}
	}
}
