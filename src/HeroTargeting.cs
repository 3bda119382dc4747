/*
 * Holds per-hero AI state: which opponent to hunt, and whether the hero is currently evading.
 * Assign resets everything for a bot. HeroMovedTo refreshes the aggro range grid around the hero.
 * OpponentBotMovedTo may switch the hunt target to a closer opponent within hunt range, while
 * keeping a fresh target for a minimum number of turns. EvadeEnemies and IsAvoiding manage an
 * evasion window that ends at a given turn.
 */
using UnityEngine;

public class HeroTargeting
{
	public NanoBot bot;
	public bool avoidMove;
	public int turnAvoidEnds;
	public RangeGrid huntGrid;
	public RangeGrid aggroGrid;
	public Pos huntTargetPos;
	public int huntTurnChosen;
	public float huntTargetRange;

	GameMap map;

	public HeroTargeting(GameMap map)
	{
		this.map = map;
		huntGrid = new RangeGrid(map.refGrid, (int)Config.Map.heroHuntBasicMaxRange);
		aggroGrid = new RangeGrid(map.refGrid, (int)Config.Map.heroAggroMaxRange);
	}

	public void Assign(NanoBot bot, int turn)
	{
		this.bot = bot;
		avoidMove = false;
		huntTargetRange = RangeGrid.UNKNOWN;
		huntGrid.Reset();
		aggroGrid.Reset();
		aggroGrid.RequestUpdate(bot.pos);
	}

	public void HeroMovedTo(Pos pos, int turn)
	{
		aggroGrid.RequestUpdate(pos);
	}

	public void OpponentBotMovedTo(Pos pos, int turn)
	{
		bool stillValid = HuntTargetStillValid(turn);
		// A still-valid target chosen less than heroKeepSameHuntTargetMinTurns ago is kept without
		// looking at the moved bot.
		if (stillValid && turn < huntTurnChosen + Config.Map.heroKeepSameHuntTargetMinTurns) { return; }

		// When the aggro grid has no range for that cell, the straight-line distance from the hero
		// is used instead.
		float range = aggroGrid.RangeIn(pos);
		if (range == RangeGrid.UNKNOWN)
		{
			range = Mathf.Sqrt(bot.pos.SquaredRangeTo(pos));
		}

		// The target switches only within hunt range, and only when there is no valid target or
		// the new one is strictly closer. With a current range of 5, a new range of 4 switches; a
		// new range of 5 does not.
		if (range <= Config.Map.heroHuntBasicMaxRange && (!stillValid || range < huntTargetRange))
		{
			huntGrid.RequestUpdate(pos);
			huntTargetPos = pos;
			huntTurnChosen = turn;
			huntTargetRange = range;
		}
	}

	public bool HuntTargetStillValid(int turn)
	{
		// Only after heroHuntCheckOldTurnLimit turns does the map get checked for an opposing bot
		// still standing at the target cell. Failing that check clears the stored range.
		if (huntTargetRange > Config.Map.heroHuntBasicMaxRange) { return false; }

		if (turn > huntTurnChosen + Config.Map.heroHuntCheckOldTurnLimit)
		{
			var target = map.BotIn(huntTargetPos);
			if (target == null || !target.IsBot() || target.isEnemy == bot.isEnemy)
			{
				huntTargetRange = RangeGrid.UNKNOWN;
				return false;
			}
		}
		return true;
	}

	public void EvadeEnemies(int lastTurn)
	{
		avoidMove = true;
		// Only the first call of an avoidance window sets its end turn; later calls while avoiding
		// do not extend it.
		if (turnAvoidEnds == 0)
		{
			turnAvoidEnds = lastTurn;
		}
	}

	public bool IsAvoiding(int turn)
	{
		// The window includes the end turn itself and resets once that turn has passed.
		if (!avoidMove || turn > turnAvoidEnds)
		{
			avoidMove = false;
			turnAvoidEnds = 0;
		}
		return avoidMove;
	}
}
