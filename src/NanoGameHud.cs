/*
 * Drives the in-game HUD: the time-left display, the hero icons, boost targeting, map number and
 * stars, configure mode, and match replay. Init must run first because it caches NanoMainLoop in
 * master and builds botIcons, which later calls use. While the map runs, Update refreshes the
 * timer each frame. The phase calls SetConfigureState, StartCountdown, PrepareForAttack,
 * StartAttack and EndAttack switch which parts are visible. Replay plays frames through one chain
 * of NextFrame coroutines, stored in replayCoroutine so pause and drag can stop it. Slider value
 * changes display the matching frame.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class NanoGameHud : MonoBehaviour {
	// Set by inspector
	public Text versionLabel;
	public Transform buildingIconPrefab;
    public Transform buildingIconsContainer;

	public Button pauseButton;
	public GameObject configureHeaderBar;

	public GameObject botsContainer;
	public Collection[] botIconsCollection;
    InventoryIcon[] botIcons;
	
	public GameObject boostTargetingContainer;
	public Text boostTargetingTip;
	public Collection targetingIconCollection;

    public GameObject mapInfoAndStars;
    public Text mapNoLabel;
    public GameObject[] stars;

	float guiXPerGridSquare;
  
	float guiYPerGridSquare;

    public GameStats gameStats;

    public GameObject gameTimerContainer;
    public Text gameTimeLeftLabel;
    public Text gameTimeCountdownLabel;
    public GameObject countdownLabel;
    /// <summary>
    /// This holds the last whole second shown, so the label, fill and punch change only when the
    /// integer second changes.
    /// </summary>
    int lastSecondsLeft;
    public Image gameTimeLeftFill;
	public Animator gameTimeLeftAnimator;

    public GameObject bigWaveComingWarningContainer;

    void Update() {
        if (master.map.Running()) {
			UpdateTimeLeft();
		}
    }

	void UpdateTimeLeft() {
		int secondsLeft = master.map.SecondsLeft();
		// The countdown label's visibility is set every frame and is on only in the last ten
		// seconds.
		gameTimeCountdownLabel.gameObject.SetActive(secondsLeft <= 10);
		if (secondsLeft != lastSecondsLeft) {
			gameTimeLeftLabel.text = PUtils.CooldownToMinSecString(secondsLeft);
			
			float nextFill = master.map.PercentageTimeLeft();
			gameTimeLeftFill.fillAmount = nextFill;
			lastSecondsLeft = secondsLeft;
			
			// Below a quarter of the time left, the warning animation is triggered on each new
			// second.
			if (nextFill < 0.25f) {
				gameTimeLeftAnimator.SetTrigger("play");
			}
			if (secondsLeft <= 10) {
				gameTimeCountdownLabel.text = secondsLeft.ToString();
				GameObject go = gameTimeCountdownLabel.gameObject;
				// The running punch is stopped and the scale reset before a new punch, so punches
				// on consecutive seconds do not add up.
				iTween.Stop(go);
				go.transform.localScale = Vector3.one;
				iTween.PunchScale(go, Vector3.one * 1.7f, 0.8f);
			}
		}
	}
	
	public void Init() {
        // There is one icon per collection, taken from its first InventoryIcon. SetBotIcon writes
        // slots 2n and 2n+1 for hero n, so slots 0–3 are used.
        botIcons = new InventoryIcon[botIconsCollection.Length];
    	for (int n=0; n < botIconsCollection.Length; n++) {
            botIcons[n] = botIconsCollection[n].GetFirstObject<InventoryIcon>();
        }

        master = NanoMainLoop.instance;

		PUtils.DestroyChildren(buildingIconsContainer);
        configureHeaderBar.gameObject.SetActive(false);
		
		// The version string is shown only in development builds.
		versionLabel.text = master.meta.DevelopmentBuild() ? master.meta.fullVersionString : String.Empty;
        countdownLabel.gameObject.SetActive(false);
        gameTimeLeftLabel.text = String.Empty;
		
		DisableBoostTargeting();

		// Activate hud here only, otherwise Awake/Start calls won't work as expected in inner UI pieces.
		gameObject.SetActive(true);

        // The countdown label's tween component is set up before UpdateTimeLeft punches it.
        iTween.Init(gameTimeCountdownLabel.gameObject);

		// The HUD starts with its content hidden until Show(true).
		Show(false);
	}
	
	public void Show(bool show) {
		content.SetActive(show);
		
		// A hacky way to update fps counter text on idle screen
        if (show && master.popups.fpsCounterCanvas != null) {
            master.popups.fpsCounterCanvas.enabled = false;
            master.popups.fpsCounterCanvas.enabled = true;
        }
	}

    public void RepositionHud(Camera camera, Transform botField) {
    }

	public Vector2 IconPositionByGridPos(Pos pos) {
        // This maps a grid cell to HUD coordinates at 15 units per cell, with x shifted by 20 and
        // y by 0.5. For example, cell (21,1) maps to (15, 7.5).
        return new Vector2((pos.x - 20.5f + 0.5f) * 15, (pos.y - 0.5f) * 15);
	}
	
	public BuildingIcon AddBuildingIcon(Building building) {
        // Icons are parented to buildingIconsContainer, and both Init and UnloadMap destroy them
        // from there.
        Transform iconTransform = Instantiate(buildingIconPrefab);
        iconTransform.SetParent(buildingIconsContainer);
        BuildingIcon buildingIcon = iconTransform.GetComponent<BuildingIcon>();
        buildingIcon.Init(building);
        return buildingIcon;
	}

    public void SetConfigureState(bool isActive) {
        configureHeaderBar.SetActive(isActive);
        // Configure mode swaps the header bar in for the timer, the bots and the stats. The hack
        // collections are hidden either way.
        gameTimerContainer.SetActive(!isActive);
        botsContainer.SetActive(!isActive);
        gameStats.gameObject.SetActive(!isActive);

        master.map.mapRoot.ShowConfigMapBg(isActive);
        bottomBgVignete.SetActive(!isActive);
        attackerHackCollection.gameObject.SetActive(false);
        defenderHackCollection.gameObject.SetActive(false);

        // These items are hidden only when entering configure mode; PrepareForAttack and
        // StartAttack restore them when leaving it.
        if (isActive) {
            pauseButton.gameObject.SetActive(false);
            bigWaveComingWarningContainer.SetActive(false);
            countdownLabel.gameObject.SetActive(false);
			buildingIconsContainer.gameObject.SetActive(true);
        }
    }

    public void PrepareForAttack() {
        SetConfigureState(false);

        int secondsLeft = master.map.SecondsLeft();
        // The timer is shown only if time remains and is refreshed at once rather than waiting for
        // Update.
        gameTimerContainer.SetActive(secondsLeft > 0);
        UpdateTimeLeft();

        InitPlayerBotIcons();

        pauseButton.gameObject.SetActive(false);
        bigWaveComingWarningContainer.SetActive(false);

        mapInfoAndStars.SetActive(!master.pdata.InTutorial());
        SetNumberOfStars(0);
        if (master.map.activeMap.IsSpecial()) {
            mapNoLabel.text = "??";
        } else {
            // In a warp, the number counts warp maps won plus one, so 2 wins show 3. Special maps
            // show "??" instead.
            int mapNo = master.map.inWarp ? master.pdata.warpMapsWonThisTime + 1 : master.map.activeMap.no;
            mapNoLabel.text = mapNo.ToString();
        }

        countdownLabel.gameObject.SetActive(false);
        bottomHud.SetActive(true);

        PausePopup.instance.InitItems();
    }

    public void InitPlayerBotIcons() {
        NanoBotModel[] heroes = master.pdata.activeItems.HeroesAsArray();

        // Heroes - 2 sets of icons for each hero (attack and boost)
        SetBotIcon(0, heroes[0]);
        SetBotIcon(1, heroes[1]);
    }

    void SetBotIcon(int index, NanoBotModel model) {
		// In a warp, a hero whose warp damage has reached the full-damage limit is shown as none.
		if (master.map.inWarp && model.warpDamage >= Config.MetaBalance.warpFullDamage) {
			// Disabled due to warp
			model = NanoBotModel.none;
		}

        botIcons[index * 2].InitAsIngameIcon(model, false);
		// The even slot's cooldown is initialised with no bot, and the odd slot's cooldown is
		// disabled.
		botIcons[index * 2].iconCoolDown.Init(null);

        botIcons[index * 2 + 1].InitAsIngameIcon(model, true);
		botIcons[index * 2 + 1].iconCoolDown.SetDisabled();
    }

	// Currently not in use
	public void DisableHeroButton(NanoBotModel model) {
		FindIconOfHero(model, false).iconCoolDown.SetDisabled();
	}

	// Toggle hero on/off, enable/disable essentially
    public void SpawningAHero(NanoBot hero) {
		// The icon found with the isAttack flag true gets its cooldown bound to the spawned hero.
		FindIconOfHero(hero, true).iconCoolDown.Init(hero);
    }

    public void KillingAHero(NanoBot hero) {
		// Enemy heroes have no HUD icon, so only the player's heroes are disabled.
		if (!hero.isEnemy) {
			FindIconOfHero(hero, true).iconCoolDown.SetDisabled();
		}
    }

    public void StartCountdown() {
        pauseButton.gameObject.SetActive(false);
        countdownLabel.SetActive(true);
        SetNumberOfStars(0);
        DisableBoostTargeting();
    }
	
    public void StartAttack() {
        pauseButton.gameObject.SetActive(true);
    }

    public void EndAttack() {
		DisableBoostTargeting();
    }
	
	public void DisableBoostTargeting() {
		ShowHeroesHud(true);
		boostTargetingContainer.SetActive(false);
	}
	
	public void EnableBoostTargeting(NanoBotModel heroModel, bool asAttack) {
		targetingIconCollection.GetFirstObject<InventoryIcon>().InitAsBot(heroModel, false);
		boostTargetingTip.text = asAttack ? LS.Get("ingame.text.point_attack") : LS.Get("ingame.text.drop_hero");
		ShowHeroesHud(false);
		boostTargetingContainer.SetActive(true);
	}

	/// <summary>
	/// A CanvasGroup is added to botsContainer on the first call and reused after that.
	/// </summary>
	CanvasGroup HeroesHudCanvasGroup;
	void ShowHeroesHud(bool show) {
		if (HeroesHudCanvasGroup == null) {
			HeroesHudCanvasGroup = botsContainer.AddComponent<CanvasGroup>();
		}
		// Hiding uses alpha 0 and blocks input and raycasts, so the layout is kept.
		HeroesHudCanvasGroup.alpha = (float)(show ? 1 : 0);
		HeroesHudCanvasGroup.interactable = show;
		HeroesHudCanvasGroup.blocksRaycasts = show;
	}

    public void WarnAboutBigWave() {
        bigWaveComingWarningContainer.SetActive(true);
    }

    public void UnloadMap() {
		PUtils.DestroyChildren(buildingIconsContainer);
    }

    public void SetNumberOfStars(int n) {
        // Stars with index below n are shown. For example, n = 2 with three stars shows the first
        // two.
        for (int i=0; i<stars.Length; i++) {
            stars[i].SetActive(i < n);
        }
    }

	/// <summary>
	/// This returns the first icon whose item matches the hero's model and whose flag matches
	/// isAttack, or null if none matches.
	/// </summary>
	InventoryIcon FindIconOfHero(NanoBot hero, bool isAttack) {
		foreach (InventoryIcon botIcon in botIcons) {
			if (botIcon.item == hero.model && botIcon.isAttack == isAttack) {
				return botIcon;
			}
		}
		return null;
	}

	InventoryIcon FindIconOfHero(NanoBotModel model, bool isAttack) {
		foreach (InventoryIcon botIcon in botIcons) {
			if (botIcon.item == model && botIcon.isAttack == isAttack) {
				return botIcon;
			}
		}
		return null;
	}

	// Match replay -----------------------------

	public GameObject replayHud;
    /// <summary>
    /// InventoryIcon prefab for attacker hacks.
    /// </summary>
	public Collection attackerHackCollection;
    /// <summary>
    /// InventoryIcon prefab for defender hacks. Not in use atm.
    /// </summary>
	public Collection defenderHackCollection;
    public Slider replaySlider;
    public NanoButton replayPlayButton;
    public NanoButton replayPauseButton;

	/// <summary>
	/// Hide all hud items that are not needed in replay mode and show replay hud.
	/// </summary>
    /// <param name="attackerHack">What was the strongest hack purchased by attacker.</param>
	public void PrepareForReplay(int attackerHack) {
		replayHud.SetActive(true);

		gameTimerContainer.SetActive(false);
		gameStats.gameObject.SetActive(false);

        // The attacker's hack icon appears only for a valid hack number.
        if (NanoPart.ValidHackNo(attackerHack)) {
            PartIcon icon = attackerHackCollection.GetFirstObject<PartIcon>();
        	icon.Init(attackerHack, false);
		    attackerHackCollection.gameObject.SetActive(true);
        } else {
		    attackerHackCollection.gameObject.SetActive(false);
        }
		defenderHackCollection.gameObject.SetActive(false);
		
        bottomHud.SetActive(false);

        replaySlider.minValue = 0;
        // The maximum is frames.Count − 1, so each integer slider value is a frame index; 50
        // frames give 0–49.
        replaySlider.maxValue = MatchReplay.instance.frames.Count - 1;
        replaySlider.value = 0;

        ShowPauseButton(false);
	}

    public void PlayReplayClicked() {
        // Pressing play at the last frame rewinds to the first.
        if (replaySlider.value == replaySlider.maxValue) {
            replaySlider.value = 0;
        }
        PlayReplay();
        ShowPauseButton(true);
    }

    public void PauseReplayClicked() {
        PauseReplay();
        ShowPauseButton(false);
    }

    IEnumerator NextFrame(int index) {
        replaySlider.value = index;
        // The delay between frames is the capture interval scaled by the play multiplier. The
        // chain then starts a new coroutine for the next index and stores it so PauseReplay can
        // stop it. After the last frame it pauses and shows the play button.
        yield return new WaitForSeconds(MatchReplay.playFrameIntervalMultiplier * MatchReplay.captureFrameInterval);
        index ++;
        if (index < MatchReplay.instance.frames.Count) {
            replayCoroutine = NextFrame(index);
            StartCoroutine(replayCoroutine);
        } else {
            PauseReplay();
            ShowPauseButton(false);
        }
    }

    void ShowPauseButton(bool pause) {
        replayPauseButton.gameObject.SetActive(pause);
        replayPlayButton.gameObject.SetActive(!pause);
    }

    public void ReplaySliderBeginDrag() {
        PauseReplay();
    }
    
    public void ReplaySliderEndDrag() {
        // A visible pause button means playback was running before the drag, so it resumes.
        if (replayPauseButton.gameObject.activeSelf) {
            PlayReplay();
        }
    }

    IEnumerator replayCoroutine;
    void PlayReplay() {
        // The null check keeps a second chain from starting while one runs; playback starts from
        // the rounded slider value.
        if (replayCoroutine == null) {
            replayCoroutine = NextFrame(PUtils.RoundToInt(replaySlider.value));
            StartCoroutine(replayCoroutine);
        }
    }

    void PauseReplay() {
        if (replayCoroutine != null) {
            StopCoroutine(replayCoroutine);
            replayCoroutine = null;
        }
    }

    public void OnReplaySliderValueChanged(float value) {
        // The float slider value is rounded to a frame index before display.
        MatchReplay.instance.DisplayFrame(PUtils.RoundToInt(value));
    }

    public GameObject bottomBgVignete;
    public GameObject bottomHud;

    public void ReplayBackClicked() {
        replayHud.SetActive(false);
        // Back hides the replay HUD, ends replay mode on the map and stops any running playback
        // chain.
        master.map.EndReplayMode();
        PauseReplay();
    }

	// --------------------------------------------
	
	public GameObject content;
	NanoMainLoop master;
}
