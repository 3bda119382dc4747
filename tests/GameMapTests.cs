using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The battle board (GameMap) on small maps the tests lay out: a new player is taken to the first
// map's planning, and the map scene is built with the layout asked for.
public class GameMapTests : GameTest
{
	[Fact]
	public void EverySquareHoldsWhatStandsOnItWhileBotsMoveFightAndDie()
	{
		GameMap map = StartBattle(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 40);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 26, 40);
		});
		bool died = false;
		for (int i = 0; i < 600 && map.record.endReason == "unknown"; i++) {
			Frame(map);
			AssertBoardMatchesBots(map);
			died |= map.nanoBots.Any(b => b.type == Entity.dyingBot || b.type == Entity.corpse);
		}
		Assert.True(died, "no bot died");
	}

	[Fact]
	public void ExplosionHurtsOnlyTheOtherSidesBotsWithinItsRadius()
	{
		GameMap map = BotsOutAroundTheHome();
		Pos center = new Pos(map.player.home.pos.x, map.player.home.pos.y + 5);
		NanoBot[] bots = map.nanoBots.Where(b => b.IsBot()).ToArray();
		Pos[] posBefore = bots.Select(b => b.pos).ToArray();
		float[] hpBefore = bots.Select(b => b.hpLeft).ToArray();
		bool[] inside = bots.Select(b => b.pos.SquaredRangeTo(center) <= 2.5f * 2.5f).ToArray();

		// a blast of the player's own titan
		map.ExplodeAt(center, 2.5f, 500, false);
		Assert.Equal(hpBefore, bots.Select(b => b.hpLeft));
		map.ExplodeAt(center, 2.5f, 500, true);

		Assert.Contains(true, inside);
		Assert.Contains(false, inside);
		for (int i = 0; i < bots.Length; i++) {
			if (inside[i]) {
				Assert.True(bots[i].hpLeft < hpBefore[i], "bot at " + posBefore[i] + " not hit");
			} else {
				Assert.Equal(hpBefore[i], bots[i].hpLeft);
				Assert.Equal(posBefore[i], bots[i].pos);
			}
		}
	}

	[Fact]
	public void CorpseInTheSlotOfABotBlownOffTheFieldLiesStillAndLeavesWithoutAKill()
	{
		GameMap map = BotsOutAroundTheHome();
		// an enemy blast south of the home throws the bots beside it off the field
		map.ExplodeAt(new Pos(20, 12), 15f, 1, true);
		while (map.turn < 14)
			Frame(map);
		Pos at = new Pos(38, 40);
		Assert.True(map.TryToAddCorpseTo(at));
		NanoBot corpse = map.CorpseOrBotIn(at);
		while (map.turn < 20)
			Frame(map);
		Assert.Equal(Entity.corpse, corpse.type);
		Assert.Equal(at, corpse.pos);
		Assert.Same(corpse, map.CorpseOrBotIn(at));

		Achievement kills = Achievement.achievements.Single(a => a.stringId == "a.killed_bots_total");
		int killed = kills.progress;
		map.ExplodeAt(at, 0.5f, 5000, false);
		Assert.Equal(Entity.none, corpse.type);
		Assert.Equal(killed, kills.progress);
	}

	[Fact]
	public void RecyclerRaisesTheScrapOfTheSideHoldingItOnly()
	{
		GameMap map = StartBattle(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 0);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 50, 0);
			AddBuilding(field, Building.MainType.corpseImprovement, 30, 30, 0);
		});
		Building recycler = map.buildings.Single(b => b.buildingType == Building.MainType.corpseImprovement);
		recycler.TakeDamage(recycler.hpLeft);
		Assert.False(recycler.isEnemy);
		Assert.Equal(1.25f, map.player.extraCorpseProduction);
		Assert.Equal(1f, map.enemy.extraCorpseProduction);
		// taken back, and again
		recycler.TakeDamage(recycler.hpLeft);
		Assert.Equal(1f, map.player.extraCorpseProduction);
		Assert.Equal(1.25f, map.enemy.extraCorpseProduction);
		recycler.TakeDamage(recycler.hpLeft);
		Assert.Equal(1.25f, map.player.extraCorpseProduction);
		Assert.Equal(1f, map.enemy.extraCorpseProduction);
	}

	[Fact]
	public void BattleIsLostWhenTheHomeFalls()
	{
		GameMap map = StartBattle(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 0);
			AddBuilding(field, Building.MainType.toughEnemy, 20, 28, 150);
		});
		Play(map.master, () => map.record.endReason != "unknown");

		Assert.False(map.record.won);
		Assert.Equal(PlayRecord.RESULT_FAIL, map.record.endReason);
		Assert.True(map.player.home.IsDestroyed());
		RunUntil(() => map.master.popups.IsActive(PopupId.lost) || map.master.popups.IsActive(PopupId.loot));
	}

	// Each bot on the board is marked on its square, and each marked square names a bot standing
	// there.
	static void AssertBoardMatchesBots(GameMap map)
	{
		for (int i = 0; i < map.nanoBots.Length; i++) {
			NanoBot nb = map.nanoBots[i];
			if (nb.type == Entity.none)
				continue;
			Occupier occ = map.OccupierIn(nb.pos);
			Assert.True(occ.type == nb.type && occ.no == i, nb.type + " " + i + " at " + nb.pos + " but the square holds " + occ.type + " " + occ.no);
		}
		for (int x = 0; x < GameMap.XSIZE; x++) {
			for (int y = 0; y < GameMap.YSIZE; y++) {
				Occupier occ = map.OccupierIn(new Pos(x, y));
				if (occ.IsBotOrCorpse()) {
					NanoBot nb = map.CorpseOrBot(occ);
					Assert.True(nb.type == occ.type && nb.pos == new Pos(x, y), "square " + new Pos(x, y) + " holds " + occ.type + " " + occ.no + ", which is a " + nb.type + " at " + nb.pos);
				}
			}
		}
	}

	static GameMap StartBattle(Action<Transform> layout)
	{
		NanoMainLoop loop = StartGame(layout);
		RunUntil(() => loop.map.InPlanning());
		Deploy(loop);
		return loop.map;
	}

	// A home with a cloud of 60 bots and an enemy spawn point without bots, two turns into the battle.
	static GameMap BotsOutAroundTheHome()
	{
		GameMap map = StartBattle(field => {
			AddBuilding(field, Building.MainType.playerHome, 20, 10, 60);
			AddBuilding(field, Building.MainType.weakEnemy, 20, 50, 0);
		});
		while (map.turn < 2)
			Frame(map);
		return map;
	}

	// One frame; the trainer's hints, which pause the battle, are dismissed.
	static void Frame(GameMap map)
	{
		if (map.master.trainerOverlay.IsActive())
			map.master.trainerOverlay.Hide();
		EnginePlayer.Frame();
	}
}
