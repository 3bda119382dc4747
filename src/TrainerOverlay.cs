/*
 * Shows tutorial tips over the game: a text box plus a darkened background that is either plain or
 * cut out around a circle or rectangle. Update chooses tips in two modes. During a played map it
 * checks the map number and elapsed turns and fires timed tips; otherwise it reacts to each change
 * of the active popup by hiding the overlay and possibly queuing a delayed tip. Activate pauses a
 * running map, picks the highlight position for the tip and calls ShowTrainer, which records the
 * id in the shown list, loads the text and applies the state. Hide clears the tip and unpauses a
 * played map. The shown list keeps most tips to one appearance until Reset clears it.
 */
using System.Collections.Generic;
using PlayerPrefs = PreviewLabs.PlayerPrefs;
using UnityEngine;
using UnityEngine.UI;

public class TrainerOverlay : MonoBehaviour
{
	/// <summary>
	/// Member names form the localization key in ShowTrainer as "trainer." plus the name, so
	/// renaming a member changes which text is loaded.
	/// </summary>
	public enum Id
	{
		none,
		training_1_init,
		training_1_later,
		movement_hint,
		training_2_init,
		training_2_later,
		fight_at_home,
		training_5_init,
		training_5_hero,
		drop_hint,
		control_tip,
		base_under_attack,
		killer_under_attack,
		bonus_building_hint,
		dashboard_first,
		starmap_first,
		starmap_second,
		plan_first,
		warpzone_first,
		post_training,
		tank_needed,
		hangar_first,
		too_many_defeats,
		how_to_get_part,
		surround,
		warpzone_first_win,
		warpzone_back_home,
		warpzone_health,
		warpzone_first_defeat,
		warpzone_second_defeat,
		warpzone_more_shards,
		alliance_first,
		arena_config_defense,
		arena_reinforcements,
		arena_leagues,
		arena_rewards,
		arena_opened,
		first_loot,
		force_killer_skill,
	};

	/// <summary>
	/// Each state decides which background, highlight and text box are visible in SetState;
	/// transparent shows only the click-catching background while a tip waits.
	/// </summary>
	enum State
	{
		hidden,
		transparent,
		fullDark,
		circleHilite,
		rectHilite,
	};

	// Inspector
	public GameObject transparentBackground;
	public GameObject fullDarkBackground;
	public RectTransform singleCircleHilite;
	public RectTransform rectHilite;
	public GameObject trainerBox;
	public NanoButton continueButton;
	public NanoButton forceKillerSkillButton;
	public Text trainingText;
	public Text hashText;
	public Text timeText;

	// Private
	State state;
	/// <summary>
	/// Tip currently on screen, or none after Hide.
	/// </summary>
	Id current;
	/// <summary>
	/// Tip queued by ActivateDelayed; Activate clears it as soon as any tip is shown.
	/// </summary>
	Id nextShown;
	/// <summary>
	/// Ids already displayed; PossiblyStartIngameTrainer, ActivateDelayed and Activate with
	/// onceOnly all skip ids found here.
	/// </summary>
	List<Id> shown;
	/// <summary>
	/// Unscaled time at which the queued tip appears; zero means none is pending.
	/// </summary>
	float appearAt;
	/// <summary>
	/// Set once the hero tip has shown on map 5, enabling the drop and control tips there; cleared
	/// whenever no map is being played.
	/// </summary>
	bool killer;
	/// <summary>
	/// Armed on opening the arena popup with no attacks yet, and fired once the arena pool holds
	/// more than five entries.
	/// </summary>
	bool possiblePvpRankTip;
	/// <summary>
	/// Last map turn processed, so a timed tip fires only in the frame its turn is first reached.
	/// </summary>
	int turnHandled;
	/// <summary>
	/// Popup seen in the previous frame; a tip decision is made only when it changes.
	/// </summary>
	PopupId lastWindow;
	/// <summary>
	/// True while the text box is hidden behind a pause, loading or connection popup, so it can be
	/// restored afterwards.
	/// </summary>
	bool hideTemporally;
	NanoMainLoop master;

	void Awake()
	{
		gameObject.SetActive(true);
		Hide();
		shown = new List<Id>();
	}

	void Update()
	{
		if (master == null)
			master = NanoMainLoop.instance;
		if (master != null)
		{
			// While any of these blocking popups is active, the box is hidden and no tip logic
			// runs.
			if (master.popups.IsActive(PopupId.paused) || master.popups.IsActive(PopupId.loading) || master.popups.IsActive(PopupId.connecting) || master.popups.IsActive(PopupId.clickToReconnectPopup))
			{
				if (!hideTemporally && IsActive())
				{
					trainerBox.SetActive(false);
					hideTemporally = true;
				}
				return;
			}

			if (hideTemporally)
			{
				hideTemporally = false;
				// On return the box reappears only for states that show it.
				trainerBox.SetActive(state != State.hidden && state != State.transparent);
			}

			// Queued tips appear when their time comes even without a click on the background.
			if (appearAt > 0 && Time.unscaledTime >= appearAt)
				Activate(nextShown);

			if (master.map.GamePlayed())
			{
				int curMapNo = master.map.activeMap.no;

				// some tips stand for themselves in specially crafted places
				if (curMapNo <= NanoWorld.lastTrainingMapNo)
					if (!IsActive() && master.map.player.home.DamageValue() < 0.85f)
						Activate(Id.base_under_attack, true);

				if (curMapNo == 1)
				{
					if (master.pdata.lastOpenMapNo < 2)
					{
						PossiblyStartIngameTrainer(Id.training_1_init, 2);
						PossiblyStartIngameTrainer(Id.training_1_later, 10);
					}
					// This fires while the player target is still the home position, as a hint to
					// move.
					if (master.map.currentPlayerTargetPos == master.map.player.home.pos)
						PossiblyStartIngameTrainer(Id.movement_hint, 8);
				}

				else if (curMapNo == 2)
				{	
					if (master.pdata.lastOpenMapNo < 3)
					{
						PossiblyStartIngameTrainer(Id.training_2_init, 3);
						if (master.map.player.home.ScrapPercent() > 0.9f)
							Activate(Id.training_2_later, true);
					}
				}

				else if (curMapNo == 3)
				{
					if (master.pdata.lastOpenMapNo < 4)
					{
						PossiblyStartIngameTrainer(Id.fight_at_home, 10);
					}
				}

				else if (curMapNo == 4)
				{
					if (master.pdata.lastOpenMapNo < 5)
					{
						PossiblyStartIngameTrainer(Id.surround, 12);
					}
				}

				else if (curMapNo == 5)
				{
					if (master.pdata.lastOpenMapNo < 6)
					{
						PossiblyStartIngameTrainer(Id.training_5_init, 2);
						PossiblyStartIngameTrainer(Id.training_5_hero, 10);
	
						NanoBot hero = master.map.FindHero(NanoBotModel.killer);
						if (!IsActive() && hero != null && hero.DamageValue() < 0.7f)
							Activate(Id.killer_under_attack, true);
	
						if (killer)
						{
							// The drop hint only fires while the hero has spawned no waves.
							if (NanoBotModel.killer.wavesSpawned == 0)
								PossiblyStartIngameTrainer(Id.drop_hint, 15);
							if (hero != null && hero.SpecialCooldownLeftSeconds() < 0.5f)
								Activate(Id.control_tip, true);
						}
					}
				}
				else if (curMapNo > NanoWorld.lastTrainingMapNo && master.pdata.totalStarmapStars <= 2)
				{
					PossiblyStartIngameTrainer(Id.bonus_building_hint, 13);
				}

				// Recording the turn after all checks lets PossiblyStartIngameTrainer compare
				// against the previous frame's turn.
				turnHandled = master.map.turn;
			}
			else
			{
				// Leaving gameplay resets the turn so timed tips fire again from the start of the
				// next map.
				turnHandled = 0;
				killer = false;

				PopupId window = master.popups.ActiveId();
				if (window != lastWindow)
				{
					lastWindow = window;
					// Hide also clears appearAt, so a tip still waiting for the previous popup is
					// dropped.
					Hide();

					// Branches are tested in order and only the first match queues a tip per popup
					// change.
					if (window == PopupId.mainMenu)
					{
						if (master.pdata.lastOpenMapNo == 2)
							ActivateDelayed(Id.dashboard_first);
						else if (master.pdata.pvpDefensesWon == 0 && master.pdata.pvpDefensesLost == 0 && master.pdata.pvpAttacksWon == 0 && master.pdata.pvpAttacksLost == 0
							&& master.pvp.Unlocked() && !master.pvp.NotReady() && !master.pvp.HasPool())
							ActivateDelayed(Id.arena_opened);
					}
					else if (window == PopupId.mapSelection && master.pdata.lastOpenMapNo == 2)
						ActivateDelayed(Id.starmap_first);
					else if (window == PopupId.gamePlanning && master.pdata.lastOpenMapNo == 2)
						ActivateDelayed(Id.plan_first);
					else if (window == PopupId.equipPopup && EquipPopup.instance.showingHowToGetWithNoEquip && master.pdata.PlayerLevel() < 5)
						ActivateDelayed(Id.how_to_get_part);
					else if (window == PopupId.inventory && Inventory.instance.selected == NanoBotModel.killer && !NanoBotModel.killer.HasAnyFittedPart() && NanoBotModel.killer.level == 1)
						ActivateDelayed(Id.hangar_first);
					else if (window == PopupId.warpEntry && master.pdata.warpsOpened == 1 && master.pdata.warpMapsWonThisTime == 0)
						ActivateDelayed(Id.warpzone_first);
					else if (window == PopupId.warpEntry && master.pdata.warpsOpened == 1 && master.pdata.warpMapsWonThisTime == 1 && master.map.record.won)
						ActivateDelayed(Id.warpzone_back_home);
					else if (window == PopupId.gamePlanning && master.pdata.warpsOpened == 1 && master.pdata.warpMapsWonThisTime >= 1 && master.map.inWarp && master.pdata.activeItems.HeroesAsArray()[0].warpDamage > 0)
						ActivateDelayed(Id.warpzone_health);
					else if (window == PopupId.loot && !master.map.inWarp && master.map.record.won && master.map.lastPlayedMapNo >= 6 && !NanoBotModel.HasAnyEquippedGear())
						ActivateDelayed(Id.first_loot, 3);
					else if (window == PopupId.loot && !master.map.inWarp && !master.map.record.won && master.map.retryNumber >= 2 && master.pdata.PlayerLevel() < 12)
						ActivateDelayed(Id.too_many_defeats, 4);
					else if (window == PopupId.loot && master.pdata.warpsOpened == 1 && master.pdata.warpMapsWonThisTime == 0 && master.map.record.won && master.map.inWarp)
						ActivateDelayed(Id.warpzone_first_win, 4);
					else if (window == PopupId.loot && master.map.inWarp && master.pdata.warpsOpened == 1 && !master.map.record.won && master.pdata.warpLives == 2)
						ActivateDelayed(Id.warpzone_first_defeat);
					else if (window == PopupId.loot && master.map.inWarp && master.pdata.warpsOpened == 1 && !master.map.record.won && master.pdata.warpLives == 1)
						ActivateDelayed(Id.warpzone_second_defeat);
					else if (window == PopupId.gamePlanning && master.pdata.warpsOpened == 1 && master.pdata.warpMapsWonThisTime == 3 && master.map.inWarp)
						ActivateDelayed(Id.warpzone_more_shards);
					else if (window == PopupId.skillsPopup && SkillsPopup.instance.bot == NanoBotModel.killer && NanoBotModel.killer.level == 1 && NanoBotModel.killer.UnassignedSkillPoints() > 0)
						ActivateDelayed(Id.force_killer_skill);
					else if (master.map.IsConfiguring() && master.pdata.pvpSeasonsClaimed == 0 && master.pdata.pvpDefensesWon == 0 && master.pdata.pvpDefensesLost == 0)
						ActivateDelayed(Id.arena_config_defense);
					else if (window == PopupId.gamePlanning && master.map.InMultiplayer() && master.pdata.pvpAttacksWon == 0 && master.map.activeDefense.timesTriedToWin > 0)
						ActivateDelayed(Id.arena_reinforcements);

					// Re-evaluated on each popup change, so leaving the arena disarms the rank
					// tip.
					possiblePvpRankTip = window == PopupId.pvpArena && master.pdata.pvpAttacksWon == 0 && master.pdata.pvpAttacksLost == 0;
				}

				if (possiblePvpRankTip && master.pvp.HasPool() && master.pvp.poolSize > 5)
				{
					ActivateDelayed(Id.arena_rewards);
					possiblePvpRankTip = false;
				}
			}
		}
	}

	public void Reset()
	{
		// Clearing the list lets every tip appear again.
		shown.Clear();
	}

	void PossiblyStartIngameTrainer(Id id, float moment, bool reuse = false)
	{
		if (!reuse && shown.Contains(id))
			return;
		// The tip time in seconds is converted to a map turn; it fires in the one frame where the
		// turn has reached that value but the previous frame's turn had not.
		int criticalTurn = (int)(moment * GameMap.TURNS_PER_SECOND);
		if (master.map.Running() && master.map.turn >= criticalTurn && turnHandled < criticalTurn)
			Activate(id);
	}

	public bool IsActive()
	{
		return (state != State.hidden);
	}

	public bool Activate(Id id, bool onceOnly = false)
	{
		if (onceOnly && shown.Contains(id))
			return false;

		// Any running map is paused while a tip is up; Hide resumes it.
		if (master.map.Running())
			master.map.SetPaused(true);

		// Clearing the queue here keeps a delayed tip from being shown twice.
		nextShown = Id.none;

		// When the tutorial hero appears on map 5, the hero cooldown and HUD icons are initialized
		// and killer is set before the tip is displayed.
		if (id == Id.training_5_hero && master.pdata.TutorialHeroAppear())
		{
			// the silly hack so that cooldown of triggered bots appears the next time when user goes to dashboard
			master.map.LateHeroCooldownInit();

			// update hud to show least cooldown
			master.hud.InitPlayerBotIcons();

			// know the hero has appeared so it doesn't accidentally appears again
			killer = true;
		}

		// Ids without a case here, such as dashboard_first or warpzone_first, fall through to a
		// full dark background with the box at y 200.
		switch (id)
		{
			case Id.training_1_init:
				return ShowTrainerWithCircle(id, new Pos(master.map.player.home.pos.x + 1, master.map.player.home.pos.y + 1));
			case Id.movement_hint:
				return ShowTrainerWithCircle(id, master.map.player.home.pos);
			case Id.training_1_later:
				return ShowTrainerWithCircle(id, master.map.EnemyBuildingPos());
			case Id.training_2_init:
				return ShowTrainerWithCircle(id, master.map.Center());
			case Id.training_2_later:
				return ShowTrainerWithCircle(id, master.map.player.home.pos);
			case Id.fight_at_home:
				return ShowTrainerWithCircle(id, new Pos(master.map.player.home.pos.x + 2, master.map.player.home.pos.y + 4));
			case Id.surround:
				return ShowTrainerWithCircle(id, GetSurroundPos());
			case Id.training_5_hero:
				return ShowTrainerWithCircle(id, -262, 57);
			case Id.drop_hint:
				return ShowTrainerWithCircle(id, -262, 57);
			case Id.control_tip:
				return ShowTrainerWithCircle(id, -120, 57);
			case Id.killer_under_attack:
				return ShowTrainerWithCircle(id, master.map.FindHero(NanoBotModel.killer).pos);
			case Id.bonus_building_hint:
				return ShowTrainerWithCircle(id, master.map.BonusBuildingPos());
			case Id.starmap_first:
				return ShowTrainerWithCircle(id, -190, 695);
			case Id.starmap_second:
				return ShowTrainerWithCircle(id, -291, 1109);
			case Id.plan_first:
				return ShowTrainerWithRect(id, -141, 803, 69, 73);
			case Id.tank_needed:
				return ShowTrainerWithCircle(id, 0, 300);
			case Id.hangar_first:
				return ShowTrainerWithRect(id, 0, 304, 77, 63);
			case Id.too_many_defeats:
				return ShowTrainerWithRect(id, -228, 68, 66, 64);
			case Id.how_to_get_part:
				return ShowTrainerWithRect(id, 0, 431, 77, 64);
			case Id.warpzone_first_win:
				return ShowTrainerWithCircle(id, 0, 400);
			case Id.warpzone_back_home:
				return ShowTrainerWithRect(id, 86, 725, 72, 74);
			case Id.warpzone_health:
				return ShowTrainerWithRect(id, -98, 384, 71, 61);
			case Id.warpzone_more_shards:
				return ShowTrainerWithRect(id, 166, 536, 66, 63);
			case Id.alliance_first:
				return ShowTrainerWithRect(id, 0, 912, 78, 64);
			case Id.force_killer_skill:
				return ShowTrainerWithRect(id, -6, 561, 77, 65);
			case Id.base_under_attack:
				return ShowTrainerWithCircle(id, master.map.player.home.pos);
			case Id.arena_reinforcements:
				return ShowTrainerWithRect(id, 0, 525, 73, 63);
			case Id.arena_leagues:
				return ShowTrainerWithRect(id, 0, 918, 77, 65);
			case Id.arena_rewards:
				return ShowTrainerWithRect(id, 0, 790, 77, 63);
			case Id.arena_opened:
				return ShowTrainerWithRect(id, 128, 201, 71, 71);
			case Id.first_loot:
				return ShowTrainerWithCircle(id, 70, 398);
			case Id.none:
				return false;
		}

		// default
		return ShowTrainer(id, State.fullDark, 200);
	}

	Pos GetSurroundPos()
	{
		Pos pos = master.map.currentPlayerTargetPos;
		// If the player targets above row 50, the highlight goes four rows above the map center;
		// otherwise five rows above the target.
		if (pos.y > 50)
			return new Pos(master.map.Center().x, master.map.Center().y + 4);
		else
			return new Pos(pos.x, pos.y + 5);
	}

	void ActivateDelayed(Id id, float delay = 1.5f)
	{
		// Already shown tips are not queued again, so the transparent background only appears for
		// new tips.
		if (shown.Contains(id))
			return;
		SetState(State.transparent);
		appearAt = Time.unscaledTime + delay;
		nextShown = id;
	}

	void PositionCircle(Pos pos)
	{
		// Grid positions are mapped to HUD coordinates, then raised 145 units to line up with the
		// overlay.
		singleCircleHilite.GetComponent<RectTransform>().anchoredPosition = master.hud.IconPositionByGridPos(pos) + 145 * Vector2.up;
	}

	/// <summary>
	/// The box height uses the same 145 offset over a 15-unit row step, so for grid row 10 the mask
	/// sits at 295 and the box at 570.
	/// </summary>
	bool ShowTrainerWithCircle(Id id, Pos pos)
	{
		PositionCircle(pos);
		return ShowTrainer(id, State.circleHilite, GetBoxIngameY(pos.y));
	}

	bool ShowTrainerWithCircle(Id id, int x, int y)
	{
		singleCircleHilite.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
		return ShowTrainer(id, State.circleHilite, GetBoxY(y));
	}

	/// <summary>
	/// The forced-skill tip swaps the continue button for the skill button;
	/// ForcedUpgradeKillerSkill swaps them back.
	/// </summary>
	bool ShowTrainerWithRect(Id id, int x, int y, int w, int h)
	{
		RectTransform rect = rectHilite.GetComponent<RectTransform>();
		rect.anchoredPosition = new Vector2(x, y);
		rect.sizeDelta = new Vector2(w, h);
		if (id == Id.force_killer_skill)
		{
			continueButton.gameObject.SetActive(false);
			forceKillerSkillButton.gameObject.SetActive(true);
		}
		return ShowTrainer(id, State.rectHilite, GetBoxY(y, h));
	}

	/// <summary>
	/// Places the text box above the highlight, or below it if it would pass y 937. Circles add 150
	/// plus 125. Rectangles add 150 plus 43 times the height over 60, halved with integer division:
	/// for plan_first at y 803 with height 73, extra is 150 plus 279, 1232 is too high, so the box
	/// goes to 374.
	/// </summary>
	int GetBoxY(int maskY, int rectHeight = -1)
	{
		const int boxHeight = 150;

		int extra = boxHeight;
		if (rectHeight != -1)
		{
			int extraCalc = ((43 * (rectHeight - 60))/2);
			extra += extraCalc;
		}
		else
			extra += 125;

		int boxY = maskY + extra;
		if (boxY > 937)
			boxY = maskY - extra;
		return boxY;
	}

	int GetBoxIngameY(int maskPosY)
	{
		return GetBoxY(maskPosY*15 + 145);
	}

	bool ShowTrainer(Id id, State state, int y)
	{
		// Marking the id shown here covers every display path, including tips activated without
		// onceOnly.
		shown.AddUnique(id);

		this.state = state;
		current = id;

		string fullstr = LS.Get("trainer." + id);
		int hashpos = fullstr.IndexOf('#');
		// The text is split at the first '#' after the start; the hash part keeps the '#' and goes
		// to its own label, while a '#' at index 0 leaves the whole string in the main label.
		if (hashpos > 0)
		{
			trainingText.text = fullstr.Substring(0, hashpos);
			hashText.text = fullstr.Substring(hashpos);
		}
		else
		{
			trainingText.text = fullstr;
			hashText.text = string.Empty;
		}

		// A random value from 10 to 349 is shown with " ns" as decoration.
		timeText.text = PUtils.Str(Random.Range(10, 350), " ns");
		trainerBox.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, y);

		SetState(state);

		gameObject.SetActive(false); // This causes recalculation for the layout
		gameObject.SetActive(true);

		return true;
	}

	public void Hide()
	{
		SetState(State.hidden);
		current = Id.none;
		appearAt = 0;

		// Only a played map is unpaused, so hiding a tip on a menu popup does not touch the map.
		if (master != null && master.map.GamePlayed())
			master.map.SetPaused(false);
	}

	void SetState(State state)
	{
		this.state = state;

		trainerBox.SetActive(state != State.hidden && state != State.transparent);
		transparentBackground.SetActive(state == State.transparent);
		fullDarkBackground.SetActive(state == State.fullDark);
		singleCircleHilite.gameObject.SetActive(state == State.circleHilite);
		rectHilite.gameObject.SetActive(state == State.rectHilite);
	}

	public void BgClicked()
	{
		// Clicking the background during the wait shows the queued tip at once instead of waiting
		// for appearAt.
		if (state == State.transparent)
			Activate(nextShown);
	}

	public void DismissClicked()
	{
		// Dismissing the tank tip also opens the shop before moving on.
		if (current == Id.tank_needed)
			master.popups.Show(PopupId.shop);
		if (nextShown != Id.none)
			Activate(nextShown);
		else
			Hide();
	}

	public void ForcedUpgradeKillerSkill()
	{
		// Upgrades the skill in the second row of the skills popup, then restores the normal
		// continue button and hides the tip.
		SkillsPopup.instance.skillRows[1].ReallyUpgrade();
		continueButton.gameObject.SetActive(true);
		forceKillerSkillButton.gameObject.SetActive(false);
		Hide();
	}

	public static bool ShouldGoToDashboardAsNextInLoot(int mapNoPlayed)
	{
		// True only for map 1 when world index 1 has a negative nextOpenMapIndex.
		return (mapNoPlayed == 1 && NanoWorld.worlds[1].nextOpenMapIndex < 0);
	}
}
