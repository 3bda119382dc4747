/*
 * Tracks a player's progress on one daily mission through fresh, in progress, fulfilled and
 * claimed. Game events call the tracking methods, which add progress only for a matching mission
 * type and return true just when the target is reached. Claim pays out once.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class MissionProgress {
	public enum State {
		fresh,
		inProgress,
		fulfilled,
		claimed
	}

	public MetaMission mission;
	public State state;
	public int progress;

	public MissionProgress(MetaMission mission) {
		this.mission = mission;
		this.state = State.fresh;
	}

	public MissionProgress(MetaMission mission, State state, int progress) {
		this.mission = mission;
		this.state = state;
		this.progress = progress;
	}

	//call if player actually saw the display of new mission/accidentaly done it
	public void MarkAsSeen() {
		// This also fulfills a mission whose progress already reached the target while it was
		// still unseen.
		if (state == State.fresh) {
			state = State.inProgress;
			Fulfilled(false);
		}
	}

	public bool Fulfilled(bool claimedNotCounted = false) {
		// Moves the state to fulfilled once progress reaches targetNumber. A claimed mission
		// reports true unless claimedNotCounted is set.
		if (state == State.claimed) {
			return !claimedNotCounted;
		}
		if (state == State.fulfilled) {
			return true;
		}
		if (progress >= mission.targetNumber) {
			state = State.fulfilled;
			return true;
		}

		return false;
	}

	//returns true if player just succeeded with this mission
	private bool Progress(int steps = 1) {
		// Progress stops at fulfillment and returns true only on the call that crosses the target.
		// With target 3 and progress 2, two steps make 4 and return true; the next call returns
		// false.
		if (!Fulfilled(false)) {
			progress += steps;
			return Fulfilled(false);
		}
		return false;
	}

	public void Claim(NanoPlayerData pdata) {
		// Pays out only once, and only after fulfillment.
		if (state != State.claimed && Fulfilled(false)) {
			if (NanoMeta.debugLogging) Debug.Log("Claimed mission " + mission.Name());
			mission.Claim(pdata);
			state = State.claimed;
			pdata.shouldSerialize = true;
		}
	}

	#region tracking functions
	public bool EnemyBotKilled(bool wasHero) {
		if (mission.mtype == MetaMission.Type.destroyEnemyBots) {
			// A hero kill counts as killMissionHeroValue steps.
			return Progress(wasHero ? Config.MetaBalance.killMissionHeroValue : 1);
		}
		if (mission.mtype == MetaMission.Type.destroyEnemyHeroes && wasHero) {
			return Progress();
		}
		return false;
	}

	public bool MapWon(int totalStars, int newStars, bool warp, bool multiplayer) {
		//warp here is special, need totalstars
		if (warp && mission.mtype == MetaMission.Type.gainWarpStars) {
			// Star missions add the total stars of the won map.
			return Progress(totalStars);
		}
		if (mission.mtype == MetaMission.Type.gainStars) {
			return Progress(totalStars);
		}
		if (mission.mtype == MetaMission.Type.winPvp && multiplayer) {
			return Progress();
		}
		return false;
	}

	public bool HeroUsed(NanoBotModel model, bool wasWin) {
		if (mission.mtype == MetaMission.Type.winWithHero && wasWin && 
			mission.botModel == model) {

			return Progress();
		}
		return false;
	}

	public bool BonusBuildingDestroyed() {
		if (mission.mtype == MetaMission.Type.destroyBonusBuildings) {
			return Progress();
		}
		return false;
	}
	#endregion
}
