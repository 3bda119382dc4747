/*
 * An acid cloud field entity drifts across map rows and damages bots under it. Init places it at
 * its scene position and shows only stationary clouds. RunTurn does the per-turn work: it damages
 * a striped subset of cells in its disk, and once the turn reaches arrivesAt it steps one square
 * sideways. ResetPos respawns it just beyond an edge with randomized row, speed, radius and delay.
 * Update eases the graphic toward pos so each step looks smooth.
 */
using UnityEngine;

public class Cloud : FieldEntity {

	public enum DriftDirection : int {
		none = 0,
		random = 1,
		rightward = 2,
		rightwardAndBack = 3,
		leftward = 4,
		leftwardAndBack = 5
	};
	
	public Transform cloudCircleGraphic;
	public DriftDirection driftDirection = DriftDirection.random;
	public int randomMaxRowShift = 10;
	public float squaresPerSecond = 1.5f;
	public float randomMaxSpeedVariance = 0.5f;
	public int baseRadius = 6;
	public int randomMaxRadiusDifference = 2;
	[Tooltip("Maximum extra seconds for both delays")]
	public float randomMaxDelayAddition;
	public float initialArrivalDelay;
	public float arrivalDelay;

	Pos originalPos;	// own position, not reachable through .pos
	/// <summary>
	/// Turn at which the cloud makes its next one-square step.
	/// </summary>
	int arrivesAt;
	bool leftward;
	int radius;
	float speed;

	void OnDrawGizmos() {
		Gizmos.color = Color.green;
		Vector3 offsetPos = transform.position + MapRoot.gizmoOffset;
		Gizmos.DrawWireSphere(offsetPos, baseRadius);
		if (driftDirection != DriftDirection.none) {
			Gizmos.DrawLine(new Vector3(-GameMap.XSIZE/2 - 1, offsetPos.y, 0), new Vector3(GameMap.XSIZE/2 + 1, offsetPos.y, 0));
		}
	}
	
	void Awake () {
		originalPos = MapRoot.ToPos(transform);
	}

	void Update() {
		if (map != null && map.Running() && type == Entity.cloud) {
			Vector3 original = transform.localPosition;
			Vector3 destination = new Vector3(pos.x, pos.y, 0);
			if (destination != original) {
				// Turns left until arrival, converted to seconds. Lerping by deltaTime over that
				// time covers the right share of the gap each frame. At or past arrival the
				// graphic snaps to pos.
				float secondsRemaining = Mathf.CeilToInt(arrivesAt - map.turn) / (float)GameMap.TURNS_PER_SECOND;
				if (secondsRemaining <= 0) {
					transform.localPosition = destination;
				} else {
					transform.localPosition = Vector3.Lerp (original, destination, Mathf.Clamp01(Time.deltaTime / (secondsRemaining)));
				}
			}
		}
	}

	public void Init() {
		DoInit (Entity.cloud, 0, originalPos, 0, true);
		radius = baseRadius;
		speed = squaresPerSecond;
		leftward = driftDirection == DriftDirection.leftward || driftDirection == DriftDirection.leftwardAndBack;
		cloudCircleGraphic.localScale = new Vector3((radius+1)*2, (radius+1)*2, 1);
		arrivesAt = (int)initialArrivalDelay;
		// Drifting clouds stay hidden until ResetPos activates them on turn 1.
		gameObject.SetActive (driftDirection == DriftDirection.none);
	}

	void ResetPos(int turn) {
		// if going backand forth...
		if (turn > 1 && (driftDirection == DriftDirection.leftwardAndBack || driftDirection == DriftDirection.rightwardAndBack)) {
			leftward = !leftward;
		} else {
			leftward = driftDirection == DriftDirection.leftward || driftDirection == DriftDirection.leftwardAndBack || driftDirection == DriftDirection.random && map.rnd.Next(100) < 50;
		}

		speed = squaresPerSecond + FastRandomBetweenFloats(-randomMaxSpeedVariance, randomMaxSpeedVariance);
		int row = originalPos.y + map.rnd.Next(-randomMaxRowShift, randomMaxRowShift);
		radius = baseRadius;

		if (driftDirection == DriftDirection.none) {
			pos = originalPos;
		} else {
			radius += map.rnd.Next(-randomMaxRadiusDifference, randomMaxRadiusDifference);
			// The start x keeps the whole disk off the map: a leftward cloud starts at
			// XSIZE+radius+1 and a rightward one at -radius-1.
			pos = new Pos(leftward ? GameMap.XSIZE + radius + 1 : -radius - 1, row);
		}

		if (NanoMeta.debugLogging) {
			Debug.Log("Initializing radius " + radius + " cloud to " + pos);
		}
		DoInit (Entity.cloud, 0, pos, 0, true);
		cloudCircleGraphic.localScale = new Vector3((radius+1)*2, (radius+1)*2, 1);
		if (turn == 1) {
			// On turn 1 the delay counts from turn 0; later delays count from the current turn.
			arrivesAt = PUtils.RoundToInt(initialArrivalDelay + FastRandomBetweenFloats(0, randomMaxDelayAddition));
		} else {
			arrivesAt = turn + PUtils.RoundToInt(arrivalDelay + FastRandomBetweenFloats(0, randomMaxDelayAddition));
		}
		gameObject.SetActive(true);
	}

	/// <summary>
	/// For example, -0.5 and 0.5 become Next(-500, 500)/1000.
	/// </summary>
	float FastRandomBetweenFloats(float min, float max) {
		// Resolution of 0.001; Next's exclusive upper bound means max itself is never returned.
		return map.rnd.Next ((int)(min*1000), (int)(max*1000)) / 1000f;
	}

	public bool RunTurn(int turn) {
		if (!map.Running()) {
			// A stopped map makes the cloud idle but still report true; false is returned once the
			// entity is no longer a cloud.
			return true;
		}
		if (type != Entity.cloud) {
			return false;
		}
		if (turn == 1) {
			ResetPos(turn);
			gameObject.SetActive(true);
			if (NanoMeta.debugLogging) {
				Debug.Log("Activated cloud on turn 1");
			}
		}
		radius = baseRadius;
		// Only cells with i²+j² ≤ r² are touched: with radius 6, offset (4,4) gives 32 and is in,
		// (5,4) gives 41 and is out. Since 7 and 13 are both 1 mod 3, the filter means i+j+turn is
		// a multiple of 3, giving diagonal stripes that shift each turn.
		float radiusSq = radius*radius;
		for (int i=-radius; i<=radius; i++) {
			for (int j=-radius; j<=radius; j++) {
				if (i*i+j*j <= radiusSq && (i*7+j*13+turn) % 3 == 0) {	// far from ideal, but randomness at least not the same for improved results
					DoEffectTo(pos.x + i, pos.y + j);
				}
			}
		}
		if (turn >= arrivesAt && driftDirection != DriftDirection.none) {
			// The next step comes TURNS_PER_SECOND/speed turns later, rounded.
			arrivesAt = turn + PUtils.RoundToInt(GameMap.TURNS_PER_SECOND / speed);
			if (leftward) {
				pos = new Pos(pos.x - 1, pos.y);
				// The cloud respawns only after its whole disk has left the map.
				if (pos.x < -radius - 1) {
					ResetPos(turn);
				}
			} else {
				pos = new Pos(pos.x + 1, pos.y);
				if (pos.x > GameMap.XSIZE + radius + 1) {
					ResetPos(turn);
				}
			}
		}
		return type == Entity.cloud;
	}

	void DoEffectTo(int x, int y) {
		// Cells outside the map are ignored.
		if (x >= 0 && x < GameMap.XSIZE && y >= 0 && y < GameMap.YSIZE) {
			Pos p = new Pos(x, y);
			NanoBot targ = map.CorpseOrBotIn(p);
			// do only if is real bot, not fetched fake from building
			if (targ != null && targ.IsBot() && !targ.model.IsImmuneToAcid()) {
				float damage = Config.Map.acidDamagePer3Turns;
				bool hackApplied = false;
				// Elite bots are hit only in their own cell, with a multiplier.
				if (targ.model.Elite()) {
					if (targ.pos != p) {	// only deal the damage when this field entity is IN the target, not near it
						return;
					}
					damage *= Config.Map.acidDamageMultiplierVsHero;
				}
				// A hack reducer below 1 scales the damage and marks it as reduced.
				float hack = targ.controller.HackReducer(HackEffect.acid_resistance);
				if (hack < 1f) {
					damage *= hack;
					hackApplied = true;
				}
				targ.TakeDamage(damage, hackApplied);
			}
		}
	}

}
