/*
 * Deals one delayed area hit. Init stores the target and moves to inited. OnEnable starts the
 * delay and moves to shown. Update then fires DoAreaDamage once, which leaves damageDone so the
 * hit cannot repeat.
 */
using UnityEngine;

public class AreaOfEffect : MonoBehaviour {

	public float delayForDealingDamage;
	float momentOfDamage;
	Pos center;
	int damage;
	bool isByEnemy;

	State state;

	GameMap map;

	void OnEnable() {
		if (state == State.inited) {
			momentOfDamage = Time.time + delayForDealingDamage;
			state = State.shown;
		}
	}

	void Update () {
		if (state == State.shown && Time.time >= momentOfDamage) {
			DoAreaDamage();
		}
	}

	public void Init(Pos center, int damage, bool isByEnemy) {
		map = NanoMainLoop.instance.map;
		this.center = center;
		this.damage = damage;
		this.isByEnemy = isByEnemy;
		state = State.inited;
		// Unity sends no new OnEnable to an object that is already active, so the timer is started
		// here instead.
		if (gameObject.activeInHierarchy) {
			OnEnable();
		}
	}

	public void DoAreaDamage() {
		if (damage > 0) {
			map.AreaDamageAt (center, damage, isByEnemy);
		}
		state = State.damageDone;
	}

	enum State : int {
		uninitialized = 0,
		inited = 1,
		shown = 2,
		damageDone = 3
	}

}
