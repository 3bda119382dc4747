/*
 * Builds the nine-slot reward chest shown after a mission and hands out its rewards. The player
 * picks a limited number of slots, and each pick claims the next item in the chest's stored order,
 * not the item under the clicked slot. ChestItem holds one reward and knows how to claim, save and
 * load itself. LootChest fills its slots in Init and keeps a single static chest in opened. It
 * also keeps session counters that push gear or blueprints into the first three slots when too few
 * have appeared there. Init must run through GetNewChest, or Deserialize must run, before Pick is
 * called.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

/// <summary>
/// One reward slot. Final stores cash, tokens and xp as Type.part with partNo 1, 50 or 60 used as a
/// code, and Claim decodes that code.
/// </summary>
public struct ChestItem {
	public enum Type {
		none,
		cash,
		xp,
		tokens,
		part,
		topGear,
		lowerGear,
		blueprint,
		paste
	}

	public enum Rarity {
		common,
		jackpot
	}

	public Type ltype;
	public Rarity lrarity;

	//for part and tokens -- amounts of it
	public int count;

	//for part -- part index
	public int partNo;

	public NanoBotModel model; //for blueprints

	public ChestItem(Type ltype) {
		this.ltype = ltype;
		lrarity = Rarity.common;
		count = 0;
		this.model = null;
		partNo = 0;
	}

	public ChestItem(Type ltype, Rarity rarity, int count, int partNo = 0, NanoBotModel model = null) {
		this.ltype = ltype;
		lrarity = rarity;
		this.count = count;
		this.partNo = partNo;
		this.model = model;
	}

	//basic common method to get item based on chest level
	public static ChestItem Final(LootChest chest, ChestItem.Type itemType, bool jackpot) {
		// Turns a base item type into a real reward at chest.level. The mapping is: xp becomes
		// partNo 60, tokens 50, cash 1, and a normal paste becomes part 5 with a paste amount. A
		// jackpot paste or a jackpot of any other type falls back to tokens.
		Rarity rarity = jackpot ? Rarity.jackpot : Rarity.common;
		int itemLevel = chest.level;

		switch (itemType) {
			case Type.xp:
				return new ChestItem(Type.part, rarity, Config.Chest.XpItemValue(itemLevel, jackpot), 60);
			case Type.paste:
				if (jackpot) {
					return new ChestItem(Type.part, rarity, Config.Chest.TokenItemValue(itemLevel, true), 50);
				}
				return new ChestItem(Type.part, rarity, Config.Chest.PasteItemValue(itemLevel, jackpot), 5);
			case Type.tokens:
				int val = Config.Chest.TokenItemValue(itemLevel, jackpot);
				if (val < 1) { //if tokens turned out to be 0, award cash
					return new ChestItem(Type.part, rarity, Config.Chest.CashItemValue(itemLevel), 1);
				}
				return new ChestItem(Type.part, rarity, val, 50);
			case Type.lowerGear:
				if (jackpot) {
					// Jackpot lower gear is rolled at a random level near the chest level and
					// returned as top gear. Gear always keeps common rarity, so jackpotIndex never
					// points at it.
					return chest.Gear(PUtils.Rnd(itemLevel - 1, itemLevel + 1), true);
				}
				return chest.Gear(Config.Chest.LowerGearLevel(itemLevel), false);
			//and the rests is just a cash
			default:
				if (jackpot) {
					return new ChestItem(Type.part, rarity, Config.Chest.TokenItemValue(itemLevel, true), 50);
				}
				return new ChestItem(Type.part, rarity, Config.Chest.CashItemValue(itemLevel), 1);
		}
	}

	public void Claim(NanoPlayerData pdata) {
		// Order matters here. The coded part numbers 1, 50 and 60 are tested before the generic
		// part branch, so they award cash, tokens or xp instead of adding a part with that number.
		// An item with partNo 0 and no model awards nothing but still marks the data for saving.
		if (ltype == Type.cash || (ltype == Type.part && partNo == 1)) {
			pdata.AwardCash(count, AnalyticsHub.GAIN_MISSION);
		} else if (ltype == Type.part && partNo == 50) {
			pdata.AwardTokens(count, AnalyticsHub.GAIN_MISSION);
		} else if (ltype == Type.xp || (ltype == Type.part && partNo == 60)) {
			pdata.AddXp(count);
		} else if (ltype == Type.blueprint && model != null) {
			pdata.AwardHeroPiece(model);
		} else if (partNo > 0) { //it is a part**
			NanoPart.AddPart(partNo, count);
			pdata.UpdateBotFlags();
		}

		pdata.shouldSerialize = true;
	}

	#region serialize/deserialize single Item
	/// <summary>
	/// Writes exactly four numbers: rarity, type, count, and then either the blueprint's model type
	/// or the part number. A blueprint item must carry a model at this point.
	/// </summary>
	public void SerializeTo(JSONArray arr) {
		arr.Add((int)lrarity);
		arr.Add((int)ltype);
		arr.Add(count);
			
		if (ltype == Type.blueprint) {
			arr.Add((int)model.btype);
		} else {
			arr.Add(partNo);
		}
	}

	/// <summary>
	/// Reads four numbers starting at idx and moves idx past them, so calls can be chained over one
	/// array. The fourth number is a model type for blueprints and a part number for everything
	/// else.
	/// </summary>
	public static ChestItem SerializeFrom(JSONArray arr, ref int idx) {
		Rarity rarity = (Rarity)arr[idx++].Number;
		Type type = (Type)arr[idx++].Number;
		int count = (int)arr[idx++].Number;
		int spNum = (int)arr[idx++].Number;

		if (type == Type.blueprint) {
			return new ChestItem(type, rarity, count, 0, 
				NanoBotModel.Find((NanoBotModel.Type)spNum));
		}
		//else it's a part**
		return new ChestItem(type, rarity, count, spNum);
	}
	#endregion
}

public class LootChest {
	public static readonly int CHEST_SIZE = 9;
	public int level;
	public int planetNo;
	/// <summary>
	/// Number of slots the player may open, taken from mission.shots.
	/// </summary>
	public int maxPicks;
	public ChestItem[] contents;

	/// <summary>
	/// Screen slots the player clicked, in click order. Its Count is also the contents index of the
	/// next item Pick hands out.
	/// </summary>
	public List<int> visuallyPicked;
	public bool hasBlueprint { 
		get; 
		private set;
	}
	private bool open;

	//indexes of SPECIAL ITEMS
	public int blueprintIndex;
	public int mainGearIndex;
	public int otherGearIndex;
	public int jackpotIndex;

	/// <summary>
	/// The single chest instance; GetNewChest reuses it instead of allocating a new one.
	/// </summary>
	public static LootChest opened;
	/// <summary>
	/// Together with the next field, a session counter read by Init: chests made so far, and gear
	/// or blueprints that landed in the first three slots. Reset clears both, and SerializeKarma
	/// saves them.
	/// </summary>
	private static int chestsCreated;
	private static int gearOrBlueprintsInFirstThree; //karma

	private LootChest() { 
		contents = new ChestItem[CHEST_SIZE];
		visuallyPicked = new List<int>();
	}


	#region statics
	public static bool HasOpen() {
		return opened != null && opened.open;
	}

	//returns chest if one is open, null otherwise
	public static LootChest GetOld() {
		return HasOpen() ? opened : null;
	}

	//to call when going in/out of metagame?
	public static void Reset() {
		if (opened != null) opened.Close();
		chestsCreated = 0;
		gearOrBlueprintsInFirstThree = 0;
	}

	public static LootChest GetNewChest(TitanMission mission, NanoPlayerData pdata) {
		// An unfinished chest is only logged; Init then overwrites the same reused instance.
		if (HasOpen()) {
			Debug.LogError("Has old chest open!! Discarded...");
		}

		if (opened == null) {
			opened = new LootChest();
		}
		opened.Init(mission, pdata);
		return opened;
	}
	#endregion

	public bool IsOpen() {
		return open;
	}

	public int PicksToAdd() {
		// Slots left locked, for example maxPicks 3 gives 6.
		return CHEST_SIZE - maxPicks;
	}

	public int PicksLeft() {
		return maxPicks - visuallyPicked.Count;
	}

	public bool CanPick(int visualIndex) {
		return !visuallyPicked.Contains(visualIndex);
	}

	public ChestItem Pick(int visualIndex, NanoPlayerData pdata) {
		// The reward comes from contents in order, not from the clicked slot. For example, the
		// third pick always yields contents[2], whatever visualIndex is. The clicked slot is only
		// recorded, and the item is claimed at once.
		ChestItem item = contents[visuallyPicked.Count];
		visuallyPicked.Add(visualIndex);
		item.Claim(pdata);
		return item;
	}

	public void Close() {
		open = false;
	}

	//do the chest mixing!
	void Init(TitanMission mission, NanoPlayerData pdata) {
		level = mission.level;
		planetNo = mission.PlanetNo();
		maxPicks = mission.shots;
		// Clears the picks left over from the reused instance.
		visuallyPicked.Clear();
		open = true;
		// Slot 0 gets a blueprint, the first-mission forced part, or top gear at chest level.
		// Slots 1 to 8 are then rolled from the base ratios.
		bool forceGear = false; // made to be true if it was "force expensive good gear" chest, so that the item with random value could be cash only

		//setting first item
		if (mission.blueprint) { //if allowed, return hero piece
			contents[0] = Blueprint();
			if (contents[0].model == NanoBotModel.tank) forceGear = true; //heros get really late, so should!
		} else if (pdata.titanMissionsFinished == 0) { //first mission - force to get expensive part!
			contents[0] = new ChestItem(ChestItem.Type.topGear, ChestItem.Rarity.common, 1, Config.Chest.initialForcedPart);
			forceGear = true;
		} else {
			contents[0] = Gear(level, true);
		}

		//make and shuffle the rest of stuff
		int idx = 0;
		int ctype = 0;
		// Expands the ratios into a pool, where ratio entry k adds that many base items of type k.
		// For example, ratios {3,2} give three items of type 0 followed by two of type 1. Only the
		// first eight items after the shuffle are used.
		ChestItem[] stuff = new ChestItem[Config.Chest.maxChestItemSlots];
		Config.Chest.ChestRatios ratios = Config.Chest.chestRatio;
		for (int chestIdx = 0; ctype < ratios.ratios.Length; chestIdx++) {
			int cof = ratios.ratios[chestIdx];
			for (int k = 0; k < cof; k++) {
				stuff[idx++] = Config.Chest.BaseChestItem(ctype);
			}
			ctype++;
		}

		PUtils.Shuffle(stuff);

		int jackpot = PUtils.Rnd(0, 7);
		while (forceGear && stuff[jackpot].ltype != ChestItem.Type.cash) { // IDX 0 is always already chose, so stuff[jackpot] becomes contents[jackpot + 1], an extra item going from index1 to index8 - full page
			jackpot = PUtils.Rnd(0, 7);
		}

		//turn them from default chest ones to real item
		for (int i = 0; i < 8; i++) {
			// Each stuff[i] fills contents[i + 1], and only the entry at the jackpot index is
			// rolled with jackpot values.
			contents[i + 1] = ChestItem.Final(this, stuff[i].ltype, i == jackpot);
		}

		// The whole array is shuffled, slot 0's guaranteed item included, so that item's position
		// is random until ForceStuffToFirstThree runs.
		PUtils.Shuffle(contents);

		if (forceGear) { //insert it everywhere first
			ForceStuffToFirstThree(true);
		} else if (chestsCreated >= 2) { //normal, but start after 2 created chests
			// The expected early-gear count grows by 0.6 per chest after the second and is
			// truncated. Two created chests expect 2; five expect int(4.2) = 4. If fewer gear or
			// blueprint items have landed in the first three slots than expected, one is pulled
			// forward.
			int expected = (int)((chestsCreated - 2) * 0.6f + 2.4f);
			if (NanoMeta.debugLogging) Debug.Log(" ------- created: " + chestsCreated + ", gearGotInTop3: " + gearOrBlueprintsInFirstThree + ", while expected " + expected);
			if (gearOrBlueprintsInFirstThree < expected) {
				ForceStuffToFirstThree(false);
			}
		}

		// Counting happens after any move, so an item forced into slot 2 is counted.
		SetSpecialIndexes(true);

		chestsCreated++;
	}

	private void ForceStuffToFirstThree(bool mainOnly) {
		// With mainOnly set, only a blueprint or the forced initial part qualifies; otherwise any
		// blueprint or gear qualifies. A match already in slots 0 to 2 ends the search at once.
		// Each match further back is swapped into slot 2 in turn, so the last one found stays
		// there.
		for (int i = 0; i < CHEST_SIZE; i++) {
			ChestItem item = contents[i];
			if (item.ltype == ChestItem.Type.blueprint ||
				(!mainOnly && item.ltype == ChestItem.Type.topGear) ||
				(!mainOnly && item.ltype == ChestItem.Type.lowerGear) ||
				(mainOnly && item.ltype == ChestItem.Type.topGear && item.partNo == Config.Chest.initialForcedPart)) {

				if (i < 3) {
					return;
				}
				//push this one to the front
				contents[i] = contents[2];
				contents[2] = item;
			}
		}
	}

	//( +1 because index 0 is when no such thing)
	private void SetSpecialIndexes(bool updateKarma) {
		// Rebuilds all indexes from contents. If several items qualify, the last blueprint, other
		// gear or jackpot wins, while mainGearIndex keeps the first gear at chest level. Loading
		// passes false, so a restored chest does not add to the counters again.
		blueprintIndex = 0;
		mainGearIndex = 0;
		otherGearIndex = 0;
		jackpotIndex = 0;
		for (int i = 0; i < CHEST_SIZE; i++) {
			ChestItem item = contents[i];

			if (item.ltype == ChestItem.Type.blueprint) {
				blueprintIndex = i + 1;
				if (updateKarma && i < 3) {
					gearOrBlueprintsInFirstThree++;
				}
			} else if (NanoPart.IsGear(item.partNo)) {
				int itemLevel = NanoPart.GearLevel(item.partNo);
				if (mainGearIndex == 0 && itemLevel == level) {
					mainGearIndex = i + 1;
				} else {
					otherGearIndex = i + 1;
				}
				if (updateKarma && i < 3) {
					gearOrBlueprintsInFirstThree++;
				}
			} else if (item.lrarity == ChestItem.Rarity.jackpot) {
				jackpotIndex = i + 1;
			}
		}

		if (NanoMeta.debugLogging) Debug.Log("## blueprint in " + blueprintIndex + ", main gear in " + mainGearIndex + ", other gear in " + otherGearIndex + " -- jackpot at " + jackpotIndex);
	}

	ChestItem Blueprint() {
		// Pieces go to the tank first, then the harvester, then a random model piece. If none of
		// these is available, the method falls back to top gear at chest level.
		if (NanoBotModel.tank.PiecesStillNeeded() > 0) {
			return new ChestItem(ChestItem.Type.blueprint, ChestItem.Rarity.common, 1, 0, NanoBotModel.tank);
		}
		if (NanoBotModel.harvester.PiecesStillNeeded() > 0) {
			return new ChestItem(ChestItem.Type.blueprint, ChestItem.Rarity.common, 1, 0, NanoBotModel.harvester);
		}

		NanoBotModel model = NanoBotModel.RandomBotPiece(1, level);
		if (model != null) {
			return new ChestItem(ChestItem.Type.blueprint, ChestItem.Rarity.common, 1, 0, model);
		}
		return Gear(level, true);

	}

	public ChestItem Gear(int itemLevel, bool top) {
		// Always a single common item whose partNo is a random gear part of the given level.
		return new ChestItem(top ? ChestItem.Type.topGear : ChestItem.Type.lowerGear,
                                ChestItem.Rarity.common, 1,
                                NanoPart.RandomGearPart(itemLevel));
	}

	#region reward "animation" specific
	public struct SpecialItem { // mark server item for faster lookup during VFX
		public ChestItem item;
		public bool picked;

		public SpecialItem(ChestItem item, bool picked) {
			this.item = item;
			this.picked = picked;
		}
	}

	public SpecialItem[] SpecialItemsInChest() {
		List<SpecialItem> list = new List<SpecialItem>();
		// Picks take contents in order, so an item at 1-based index n is already picked once n
		// picks are made. For example, mainGearIndex 2 counts as picked after two picks.
		int alreadyPickedCount = visuallyPicked.Count;

		if (blueprintIndex > 0) {
			list.Add(new SpecialItem(contents[blueprintIndex - 1], blueprintIndex <= alreadyPickedCount));
		}
		if (mainGearIndex > 0) {
			list.Add(new SpecialItem(contents[mainGearIndex - 1], mainGearIndex <= alreadyPickedCount));
		}
		if (otherGearIndex > 0) {
			list.Add(new SpecialItem(contents[otherGearIndex - 1], otherGearIndex <= alreadyPickedCount));
		}
		if (jackpotIndex > 0) {
			list.Add(new SpecialItem(contents[jackpotIndex - 1], jackpotIndex <= alreadyPickedCount));
		}
		return list.ToArray();
	}

	public int SpecialsLeftCount() {
		int count = 0;
		// Counts blueprints, gear and jackpot items from the next pick position to the end of
		// contents.
		for (int i = visuallyPicked.Count; i < contents.Length; i++) {
			if (contents[i].ltype == ChestItem.Type.blueprint ||
				contents[i].ltype == ChestItem.Type.topGear ||
				contents[i].ltype == ChestItem.Type.lowerGear ||
				contents[i].lrarity == ChestItem.Rarity.jackpot) {

				count++;
			}
		}
		return count;
	}


	#endregion

	#region (de)serialize
	//server serialization - only for in-process chest
	public static JSONArray Serialize() {

		JSONArray arr = new JSONArray();
		// Nothing is written for a missing, closed or fully picked chest. The layout is level,
		// planet and maxPicks, then nine four-number items, then the clicked slots.
		if (!HasOpen() || opened.visuallyPicked.Count == CHEST_SIZE) return arr;
		
		arr.Add(opened.level);
		arr.Add(opened.planetNo);
		arr.Add(opened.maxPicks);

		for (int i = 0; i < opened.contents.Length; i++) {
			opened.contents[i].SerializeTo(arr);
		}

		for (int i = 0; i < opened.visuallyPicked.Count; i++) {
			arr.Add(opened.visuallyPicked[i]);
		}

		return arr;
	}
	
	public static void Deserialize(JSONArray chest, int version) {
		// An empty array means there is no chest. The order must match Serialize, and every number
		// after the fixed 39 is read as a clicked slot.
		if (chest == null || chest.Length < 1) {
			opened = null;
			return;
		}
		int idx = 0;
		opened = new LootChest();

		opened.level = (int)chest[idx++].Number;
		opened.planetNo = (int)chest[idx++].Number;
		opened.maxPicks = (int)chest[idx++].Number;

		for (int i = 0; i < opened.contents.Length; i++) {
			opened.contents[i] = ChestItem.SerializeFrom(chest, ref idx);
		}
		// Special indexes are not saved, so they are rebuilt here without touching the counters.
		opened.SetSpecialIndexes(false);

		while (idx < chest.Length) {
			opened.visuallyPicked.Add((int)chest[idx++].Number);
		}

		// A restored chest is marked open however many picks have already been used.
		opened.open = true;

		if (NanoMeta.debugLogging) Debug.Log ("-----> has open chest with " + opened.maxPicks + " picks and " + opened.visuallyPicked.Count + " used");
	}

	//serializing/deserializing these two is a little bit fragile, as it has to manage
	//keeping these in sync if number of types will change,
	//but needed for fast implementation which doesn't blow-up old stuff
	public static JSONArray SerializeKarma() {
		JSONArray arr = new JSONArray();
		arr.Add(chestsCreated);
		arr.Add(gearOrBlueprintsInFirstThree);
		return arr;
	}

	public static void DeserializeKarma(JSONArray history, int version) {
		int idx = 0;
		// Expects at least two numbers, in the order SerializeKarma writes them.
		chestsCreated = (int)history[idx++].Number;
		gearOrBlueprintsInFirstThree = (int)history[idx++].Number;
	}
	#endregion
}
