/*
 * Grid-level value types for a tile map: positions with distance, direction and world-space
 * conversion, occupant tags matched against entity filters, and two knockback effects. Pos
 * converts tiles to Unity world coordinates through the live map root, so those calls need
 * NanoMainLoop.instance and its map set up first. Pos also packs a coordinate pair into two
 * characters and parses it back. ExplosionEffect and SlashEffect each turn a hit on a tile into
 * random damage, a pushed-to tile and a turn count, all drawn from the caller's System.Random.
 */
using UnityEngine;
using System;
using System.Text;

// used by: Bot, BotTrail, Building, Corpse, SpawnPoint, Pickup, Effect
// dir values correspond to isometric directions
public enum GridDir {
	none = -1, north, northEast, east, southEast, south, southWest, west, northWest
}

/// <summary>
/// Tags a tile with the kind of entity on it and a number. IsBuilding and IsBotOrCorpse rely on
/// Entity's integer order: 7 to 10 for buildings, 3 to 6 for bots and corpses.
/// </summary>
public struct Occupier {
	public Entity type;
	public int no;

	public Occupier(Entity type, int no) {
		this.type = type;
		this.no = no;
	}

	public static Occupier none = new Occupier(Entity.none, 0);
	public static Occupier blocker = new Occupier(Entity.blocker, 0);
	public static Occupier effectArea = new Occupier(Entity.blastWave, 0);

	public bool IsBuilding() {
		return (int)type >= 7 && (int)type < 11;
	}

	public bool IsBotOrCorpse() {
		return (int)type >= 3 && (int)type < 7;
	}
	
	private bool IsBot(bool enemy) {
		return enemy ? type == Entity.enemyBot : type == Entity.playerBot;
	}

	/// <summary>
	/// Matches a filter from one side's point of view, and asEnemy flips own and opponent: with
	/// asEnemy false, ownBot matches playerBot and opponentBot matches enemyBot. Filters not
	/// handled here fall back to an exact type comparison.
	/// </summary>
	public bool MatchType(Entity match, bool asEnemy) {
		if (match == Entity.opponentBuilding) {
			return IsBuilding(!asEnemy);
		}
		if (match == Entity.ownBot || match == Entity.frozenOwn) {
			return IsBot(asEnemy);	// your own bot -> enemy ? playerbot : enemybot
		}
		if (match == Entity.opponentBot) {
			return IsBot(!asEnemy);
		}
		if (match == Entity.draggableCorpse) {
			return type == Entity.corpse;
		}
		if (match == Entity.bigMove) {	// used as movement to filter out blocker
			return type != Entity.blocker;
		}
		return type == match;
	}

	private bool IsBuilding(bool enemy) {
		return enemy ? type == Entity.enemyBuilding : type == Entity.playerBuilding;
	}
}

/// <summary>
/// x and y are tile coordinates, with north as +y according to the direction tables below.
/// </summary>
public struct Pos {
	public int x;
	public int y;

	/// <summary>
	/// Sentinel for no position. IsValid compares only against this exact pair, so other off-map
	/// coordinates still count as valid.
	/// </summary>
	public static Pos outOfField = new Pos(-99, -99);
	public static Pos zero = new Pos(0, 0);
	public static readonly int TOO_FAR = 10001;

	public Pos(int x, int y) {
		this.x = x;
		this.y = y;
	}

	public bool IsValid() {
		return this != outOfField;
	}

	public bool IsDiagonal(Pos other) {
		return (other.x != x) && (other.y != y);
	}

	/// <summary>
	/// Chebyshev distance in tiles: from (0,0) to (3,-5) it is 5, while SquaredRangeTo gives 9 + 25
	/// = 34.
	/// </summary>
	public int LongerRange(Pos other) {
		return Mathf.Max(Mathf.Abs(other.x - x), Mathf.Abs(other.y - y));
	}

	public int SquaredRangeTo(Pos other) {
		int deltaX = other.x - x;
		int deltaY = other.y - y;
		return deltaX * deltaX + deltaY * deltaY;
	}

	public override string ToString() {
		return string.Format("[{0},{1}]", x, y);
	}
	
	public override bool Equals(System.Object obj) {
		if (!(obj is Pos)) {
			return false;
		}
		return this.x == ((Pos)obj).x && this.y == ((Pos)obj).y;
	}
	
	/// <summary>
	/// Folds y into thousands, so (3,2) hashes from 2003; Equals and == compare both fields
	/// directly.
	/// </summary>
	public override int GetHashCode() {
		return (x + y * 1000).GetHashCode();
	}
	
	/// <summary>
	/// Multiplies a unit step by range, so northEast with range 3 gives (3,3). dir indexes the
	/// tables, so none (-1) is not a valid input.
	/// </summary>
	public static Pos ShiftByRange(GridDir dir, int range) {
		return new Pos(xmodByDir[(int)dir] * range, ymodByDir[(int)dir] * range);
	}
	
	private static readonly int[] xmodByDir = {0, 1, 1, 1, 0, -1, -1, -1};
	private static readonly int[] ymodByDir = {1, 1, 0, -1, -1, -1, 0, 1};

	/// <summary>
	/// Picks the direction by signs only, not by angle, so (5,1) gives northEast just like (1,1). A
	/// zero delta on both axes takes the dx == 0 branch and returns south.
	/// </summary>
	public static GridDir GetDir(int dx, int dy) {
		// first off or on direct line?
		if (dx == 0) {
			return dy > 0 ? GridDir.north : GridDir.south;
		}
		if (dy == 0) {
			return dx > 0 ? GridDir.east : GridDir.west;
		}

		// so now deltaX != 0 and deltaY != 0
		if (dy > 0) {
			return dx > 0 ? GridDir.northEast : GridDir.northWest;
		}
		return dx > 0 ? GridDir.southEast : GridDir.southWest;
	}
	
	/// <summary>
	/// Inverse of GetWorldPosition: it subtracts both offsets and floors, so any point inside a
	/// tile's unit square maps back to that tile.
	/// </summary>
	public static Pos GetPosFromWorld(Vector3 worldPosition) {
		// NOTE: mapObjectsRoot must to be moved to <0.5f,0.5f,0> for inversing to be effective
		Vector3 mapObjectsOffset = NanoMainLoop.instance.map.mapRoot.mapObjectsRoot.transform.position;

		return new Pos(
			Mathf.FloorToInt(worldPosition.x - MapRoot.gizmoOffset.x - mapObjectsOffset.x),
			Mathf.FloorToInt(worldPosition.y - MapRoot.gizmoOffset.y - mapObjectsOffset.y));
	}

	/// <summary>
	/// Returns degrees with 0 pointing to +y: a target straight north gives 0, and one straight
	/// east gives -90.
	/// </summary>
	public float GetAngle(Pos target) {
		return Mathf.Atan2(target.y - y, target.x - x) * 180 / Mathf.PI - 90;
	}

	/// <summary>
	/// Same as GetWorldPosition without the map-objects root offset, so it does not touch the
	/// loaded map.
	/// </summary>
	public Vector3 GetAsVector() {
		return new Vector3(x + MapRoot.gizmoOffset.x, y + MapRoot.gizmoOffset.y);
	}

	public Vector3 GetWorldPosition() {
		// NOTE: mapObjectsRoot must be moved to <0.5f,0.5f,0>
		Vector3 mapObjectsOffset = NanoMainLoop.instance.map.mapRoot.mapObjectsRoot.transform.position;

		return new Vector3(x + MapRoot.gizmoOffset.x + mapObjectsOffset.x, 
			y + MapRoot.gizmoOffset.y + mapObjectsOffset.y);
	}
	
	private static readonly int upperA = 65;
	private static readonly int lowerA = 97;
	private static readonly int digit0 = 48;
	/// <summary>
	/// Maps 0..25 to 'A'..'Z', 26..51 to 'a'..'z' and 52 onward to '0' upward by ASCII code; for
	/// example, (3,30) is appended as "De".
	/// </summary>
	private static char ValToBase64(int val) {
		if (val < 26) {
			return (char)(val + upperA);
		}
		if (val < 52) {
			return (char)(lowerA + val - 26);
		}
		return (char)(digit0 + val - 52);
	}
	
	public void AppendToBuffer(StringBuilder sb) {
		sb.Append(ValToBase64(x)).Append(ValToBase64(y));
	}
	/// <summary>
	/// Reverses ValToBase64 with range checks from the top: 'e' (101) is at least lowerA and gives
	/// 30, and 'D' (68) gives 3. Characters below '0', and ':', give -1.
	/// </summary>
	private static int Base64ToVal(char c) {
		if (c == (int)':') {
			return -1;
		}
		int uc = (int)c;
		if (uc < digit0) {
			return -1;
		}
		if (uc >= lowerA) {
			return uc - lowerA + 26;
		}
		if (uc >= upperA) {
			return uc - upperA;
		}
		return uc - digit0 + 52;
	}
	
	/// <summary>
	/// Reads the two characters at pos and pos + 1. A negative x returns outOfField, but y is not
	/// checked.
	/// </summary>
	public static Pos ParseFromString(string s, int pos) {
		int x = Base64ToVal(s[pos]);
		if (x < 0) {
			return outOfField;
		}
		int y = Base64ToVal(s[pos + 1]);
		return new Pos(x, y);
	}

	public static bool operator ==(Pos p1, Pos p2) {
		return p1.x == p2.x && p1.y == p2.y;
	}

	public static bool operator !=(Pos p1, Pos p2) {
		return p1.x != p2.x || p1.y != p2.y;
	}
	
	public static Pos operator +(Pos p1, Pos p2) {
		return new Pos(p1.x + p2.x, p1.y + p2.y);
	}

	public static Pos operator -(Pos p1, Pos p2) {
		return new Pos(p1.x - p2.x, p1.y - p2.y);
	}
}

public struct ExplosionEffect {
	public Pos origin;
	public float radius;
	public float damageInCenter;
	public bool isEnemy;
	
	public ExplosionEffect(Pos origin, float radius, float damageInCenter, bool isEnemy) {
		this.origin = origin;
		this.radius = radius;
		this.damageInCenter = damageInCenter;
		this.isEnemy = isEnemy;
	}

	/// <summary>
	/// The centre tile takes 90% to 110% of damageInCenter and any other tile 50% to 100%; radius
	/// plays no part here.
	/// </summary>
	public float DamageInPos(Pos pos, System.Random rnd) {
		if (pos == origin) {
			return damageInCenter * (float)(rnd.NextDouble() * 0.2f + 0.9f);
		}
		return damageInCenter * (float)(rnd.NextDouble() * 0.5f + 0.5f);
	}
	
	/// <summary>
	/// Scales the offset from origin so its longer axis reaches about radius tiles, times a random
	/// 0.6 to 1.2. Example: start (2,1), origin (0,0), radius shaken to 3.4, so the coefficient is
	/// 3.4/2 = 1.7; with factor 1.0 the move is (3.4,1.7) before rounding, and each axis then
	/// jitters because the move exceeds one tile. Always returns true.
	/// </summary>
	public bool BlastKnockback(Pos start, System.Random rnd, out Pos target, out int turns) {
		// rounding is not uniform without extra shaking of the distance
		int rangeX = Mathf.Abs(start.x - origin.x);
		int rangeY = Mathf.Abs(start.y - origin.y);
		radius += (float)rnd.NextDouble();	// avoid having blast wave end in center
		float moveCoef = 0f;
		if (rangeX > rangeY) {
			moveCoef = radius / rangeX;
		} else if (rangeY != 0) {
			moveCoef = radius / rangeY;
		}
		moveCoef *= (float)(rnd.NextDouble() * 0.6f + 0.6f);
		int moveX = PUtils.RoundToInt((start.x - origin.x) * moveCoef);
		int moveY = PUtils.RoundToInt((start.y - origin.y) * moveCoef);
		if (Mathf.Abs(moveX) > 1 || Mathf.Abs(moveY) > 1) {
			// The sum of two coin flips minus one gives -1, 0 or 1, with 0 twice as likely.
			moveX += rnd.Next(2) + rnd.Next(2) - 1;
			moveY += rnd.Next(2) + rnd.Next(2) - 1;
		}

		target = new Pos(start.x + moveX, start.y + moveY);
		
		// At the origin both ranges are 0, so moveCoef stays 0 and target equals start; the start
		// == origin test still gives that tile 5 to 10 turns. A tile elsewhere whose move rounds
		// to zero gets 0 turns.
		if (start == origin || target != start) {
			turns = rnd.Next(5, 11);	// 5..10
		} else {
			turns = 0;
		}
		return true;
	}
}

public struct SlashEffect {	// slash hits just the 'center' of the slasher, but makes a behind-loop after...
	public Pos origin;
	public Pos center;
	public float damage;
	public SlashDir slashDir;

	public SlashEffect(Pos origin, Pos center, float damage, SlashDir slashDir) {
		this.origin = origin;
		this.center = center;
		this.damage = damage;
		this.slashDir = slashDir;
	}
	
	/// <summary>
	/// Pushes away from origin by 1 to 2 times the offset on each differing axis and adds a -1..1
	/// jitter. It then turns the move a quarter for side slashes: leftward maps (x,y) to (-y,x) and
	/// rightward to (y,-x), so (2,0) becomes (0,2) or (0,-2). The out parameter shadows the field,
	/// hence this.damage.
	/// </summary>
	public bool SlashHitEffect(Pos start, System.Random rnd, out Pos target, out int turns, out float damage) {
		damage = this.damage * (float)(rnd.NextDouble() * 0.5f + 0.5f);
		int moveX = rnd.Next(2) + rnd.Next(2) - 1;
		int moveY = rnd.Next(2) + rnd.Next(2) - 1;
		if (start.x != origin.x) {
			moveX += PUtils.RoundToInt((float)((start.x - origin.x) * (rnd.NextDouble() + 1)));
		}
		if (start.y != origin.y) {
			moveY += PUtils.RoundToInt((float)((start.y - origin.y) * (rnd.NextDouble() + 1)));
		}
		
		if (slashDir == SlashDir.leftward) {
			int t = -moveY;
			moveY = moveX;
			moveX = t;
		} else if (slashDir == SlashDir.rightward) {
			int t = moveY;
			moveY = -moveX;
			moveX = t;
		}

		target = new Pos(start.x + moveX, start.y + moveY);
		turns = PUtils.RoundToInt((float)rnd.Next(20, 50)); // 20 .. 49
		return true;
	}
}
