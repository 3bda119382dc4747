/*
 * An enemy hero placement on the field. It is initialized from its scene transform or from a
 * snapshot, and can be dragged while the map is being configured. In drop-on-demand mode, RunTurn
 * drops the hero after a player bot stays within the trigger range for a delay. Deployed records
 * the spawned bot, which ends the drop checks and is moved along with the placement while
 * dragging.
 */
using UnityEngine;

public class EnemyHeroDeploy : FieldEntity {

	public GameObject dropOnDemandIndicator;
	public NanoBotModel.Type botModelType;
	public bool dropOnDemand;

	[System.NonSerialized]
	public NanoBot nanoBot;
	bool deployed;

	Pos originalPos;

	Pos startPos;
	bool moved;

	/// <summary>
	/// Zero means no countdown is running; any other value is the turn from which the drop may
	/// happen.
	/// </summary>
	int turnReadyToDrop;
	
	public NanoBotModel model { get; private set; }

	void OnDrawGizmos() {
		Gizmos.color = ColorByType();
		Gizmos.DrawWireSphere(transform.position + MapRoot.gizmoOffset, 1.4f);
		Gizmos.color = Color.white;
	}

	Color ColorByType() {
		switch(botModelType) {
		case NanoBotModel.Type.killer: 		return Color.magenta;
		case NanoBotModel.Type.tank: 		return Color.blue;
		case NanoBotModel.Type.harvester:	return Color.cyan;
		default: 							return Color.black;
		}
	}

	/// <summary>
	/// Compares squared distances, so callers pass the squared range.
	/// </summary>
	bool PlayerBotCloseby(int maxSquared) {
		for(int i=0; i<map.nanoBots.Length; i++) {
			NanoBot nb = map.nanoBots[i];
			if(nb != null && nb.IsBot() && !nb.isEnemy) {
				int dist = pos.SquaredRangeTo(nb.pos);

				if(dist <= maxSquared) {
					return true;
				}
			}
		}
		return false;
	}

	public void RunTurn(int turn) {
		if(dropOnDemand && !deployed) {
			bool near = PlayerBotCloseby(Config.Map.heroDropOnDemandTriggerRange*Config.Map.heroDropOnDemandTriggerRange);

			if(near) {
				// Example: a player bot first seen near at turn 10 with a delay of 3 arms the drop
				// for turn 13, and leaving range resets the countdown. An invalid drop cell keeps
				// the countdown armed, so the drop is tried again on the next turn a bot is near.
				if(turnReadyToDrop == 0) {
					turnReadyToDrop = turn + Config.Map.heroDropOnDemandDelayInTurns;
				} else {
					if(turnReadyToDrop <= turn) {
						Pos finalPos = map.FinalPosToDropHero (pos, true);
						if(finalPos.IsValid()) {
							map.DropEnemyHero(this, finalPos);
						}
					}
				}
			} else {
				turnReadyToDrop = 0;
			}
		}
	}

	public void Deployed(NanoBot nb) {
		deployed = true;
		nanoBot = nb;
	}

	public void StoreOriginalPos() {
		originalPos = MapRoot.ToPos(transform);
	}

	public bool InOriginalPos() {
		return pos == originalPos;
	}

	public void InitForGame(int idx, EntitySnapShot es, bool configuring = false) {
		Pos posToUse;
		if(es == null) {
			posToUse = MapRoot.ToPos(transform);
			model = NanoBotModel.Find(botModelType);
		} else {
			// A snapshot without a bot model leaves the entity uninitialized and skips everything
			// below.
			if(es.botModel == null) {
				return;
			}

			posToUse = es.pos;
			botModelType = es.botModel.btype;
			dropOnDemand = es.dropOnDemand;
			model = es.botModel;
			model.SetEnemyLevel(es.botLevel);
			model.enemyEvolveLevel = es.botEvolveLevel;

			// apply the custom skill levels stored on the snapshot
			if(es.HasCustomSkillLevels()) {
				for(int i=0; i<NanoBotModel.SKILLS; i++) {
					model.enemySkillLevel[i] = es.skillLevel[i];
				}
			}

			if(NanoMeta.debugLogging) {
				Debug.Log("..initializing defense hero " + model.btype + " to " + es.pos);
			}
		}
		DoInit(Entity.enemyDeploy, idx, posToUse, 0, true);

		// The placement is visible only while configuring, and the drop indicator only when
		// drop-on-demand is also set.
		gameObject.SetActive(configuring);

		dropOnDemandIndicator.SetActive(configuring && dropOnDemand);

		deployed = false;
		turnReadyToDrop = 0;
	}

	public void SetDropOnDemand(bool onDemand) {
		dropOnDemand = onDemand;

		dropOnDemandIndicator.SetActive(dropOnDemand);
	}

	// -------
	public override bool CanBeMoved() {
		return true;
	}

	public override void StartMoving() {
		map.Remove(nanoBot, true, true);

		startPos = pos;
		moved = false;

		base.StartMoving();
	}

	public override void EndMoving() {
		map.UpdateOccupy(nanoBot, false, true);

		base.EndMoving();
	}

	public override void UpdatePosWhenMoving(Pos pos) {
		if(nanoBot != null) {
			nanoBot.SetTo(pos, true);
		}

		// Moved becomes true once the drag strays more than 2 cells from the start, judged by
		// LongerRange. It stays true even if the hero is dragged back, and Moved also reports a
		// bot that ends on a different cell.
		if(pos.LongerRange(startPos) > 2) {
			moved = true;
		}
		base.UpdatePosWhenMoving(pos);
	}

	public bool Moved() {
		return moved || nanoBot.pos != startPos;
	}

	public void UpdateModel(NanoBotModel bot) {
		botModelType = bot.btype;
		bot.SetEnemyLevel(bot.level);

		if(nanoBot != null) {
			nanoBot.SetVisuals(bot);
		}
	}
}
