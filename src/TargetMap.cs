using UnityEngine;

/// <summary>
/// Holds the eight neighbour squares of one bot and picks a step toward or away from a target.
/// </summary>
public class TargetMap {

  // In meta only for now - need to be able to tell foe from self
  public struct Square {
    public float range;
    public float rangeToHome;
    public Occupier occupier;
    public NanoBot botOrCorpse;
    public Square(float range, float rangeToHome, Occupier occupier, NanoBot botOrCorpse){
      this.range = range;
      this.rangeToHome = rangeToHome;
      this.occupier = occupier;
      this.botOrCorpse = botOrCorpse;
    }
    public static Square blocker = new Square(0f,0f, Occupier.blocker, null);
  }

  public Square[] targets;
  public NanoBot bot;
  public RefGrid refGrid;
  public int turn;
  public float currentRange;
  public float currentRangeToHome;
  public int ownBots;
  public int opponentBots;
  public int corpses;


  int rnd100;
  public bool fightingOwns;

  enum TargetLevel {invalid, ok, bad};
  int lastOpenMoveIndex;

  public TargetMap() {
    targets = new Square[8];
  }
    
  public void Init(NanoBot nb, RefGrid refGrid) {
    this.bot = nb;
    this.refGrid = refGrid;
  }

  public void Clear(int turn, int rnd100) {
    this.rnd100 = rnd100;
    this.turn = turn;
    ownBots = 0;
    opponentBots = 0;
    corpses = 0;
  }

  /// <summary>
  /// Indices run clockwise from straight up in +y; odd indices are diagonals, which FindTarget
  /// weights with the diagonal multiplier.
  /// </summary>
  public Pos PosByIndex(Pos origin, int idx) {
    switch(idx) {
      case 0: return new Pos(origin.x, origin.y + 1);
      case 1: return new Pos(origin.x + 1, origin.y + 1);
      case 2: return new Pos(origin.x + 1, origin.y);
      case 3: return new Pos(origin.x + 1, origin.y - 1);
      case 4: return new Pos(origin.x, origin.y - 1);
      case 5: return new Pos(origin.x - 1, origin.y - 1);
      case 6: return new Pos(origin.x - 1, origin.y);
      default: return new Pos(origin.x - 1, origin.y + 1);
    }
  }

  bool BlockerNeighbours(Pos pos) {
    // Checks the 3x3 block around pos, the square itself included.
    return refGrid.AnyBlocked (pos, 1, 1); // 3x3 with origin square
  }

  // could pass the whole BotMove also. Also return it, since it is not used as such anyway
  // picks the best spot to step on - only shortest path now, also consider opponents
  // WORKS on the cached data for last bot step planning - all llya ll clsts are that, not on evolving data
  // no Pos flow - only direction however, no Az (not enough for all paths, only one step)
  /// Respecting field border and width, will return Pos.outOfField if no room found
  public Pos FindTarget(Entity match, bool frontwardOnly = false, bool homeWard = false, bool reverse = false) {
    float highest = homeWard ? currentRangeToHome : currentRange;
    // The extra 100 lets breakable squares count as forward only when nothing else qualifies.
    if (match == Entity.breakable) { // a lot higher range here, must not be chosen if any other square is free
      highest += 100f;
    }
    float highestButDiag = 0f; //go around field border and diagonal is never valid
    // For goAround the forward limit shrinks by 0.8 while a second limit 0.8 above allows sideways
    // steps, gated by the last move direction.
    if (match == Entity.goAround) {
      highestButDiag = highest + 0.8f;
      highest -= 0.8f;
    }
    // Reversal negates all ranges, so the same "lower is better" rule moves away from the target.
    if (reverse) {
      highest = -highest;
      highestButDiag = -highestButDiag;
    }
    // calculate valid, pick least
    int chosenIdx = -1;
    int chosenBadIdx = -1;
    float bestRange = 0f;
    float bestBadRange = 0f; //bad ones - all other blocked, fight best
    // Do testing for all of them to get right per rnd - then nobody gets prefered randomly (take next same)
    for (int i = 0; i < 8; i++) {
      Square sq = targets [i];
      float range = homeWard ? sq.rangeToHome : sq.range;
      // Blocked squares are skipped unless the match is an opponent building, which sits on a
      // blocked square.
      if (range >= RangeGrid.BLOCK && match != Entity.opponentBuilding) {
        continue; //blocked always
      }
      // Adds 0 to 31 times 0.003, at most 0.093, varied by the turn random and the index, so equal
      // ranges break ties differently per call rather than always toward low indices.
      float addDiag = (float)(rnd100 + i * 23 & 31) * 0.003f; // 0 to 0.093 added range to break ties, per rnd and diagonalitet
      float testRange = range + ((i % 2 == 1) ? NanoBot.multiplierForDiagonalMove : 1f) + addDiag;
      if (reverse) {
        range = -range;
        testRange = -testRange;
      }
      // An ok square counts only when it beats the best so far; bad squares are tracked separately
      // as a fallback.
      if ((chosenIdx == -1 || testRange < bestRange)) { // lower means closer to target -- leaves out unusable diagonal and same range direction (behind)
        
        bool okOrder = false;
        if (range < highest) {
          okOrder = true;
        } else if (!frontwardOnly) {
          okOrder = true;
        } else if (match == Entity.goAround && range < highestButDiag) { 
          int dif = Mathf.Abs(lastOpenMoveIndex - i);
          // Index distance 3 to 5 is roughly the opposite side of the last open move; those are
          // refused so the bot does not step back.
          if (dif < 3 || dif > 5) { // not previous or next - that would be clockwise, or back
            okOrder = true;
          }
        }

        if (okOrder) {
          
          TargetLevel tlev;
          if (match == Entity.none || match == Entity.goAround) { // only move to empty in this case
            tlev = sq.occupier.type == Entity.none ? TargetLevel.ok : TargetLevel.invalid;
          } else {
            tlev = CheckOkTarget(sq, match, turn);
            // A frozen own bot counts only if it can be pushed into that square.
            if (match == Entity.frozenOwn && tlev == TargetLevel.ok && !bot.FrozenPushableIn(PosByIndex(bot.pos, i))) {
              tlev = TargetLevel.invalid;
            }
          }

          // Big moves also refuse squares next to blockers or near another hero.
          if (match == Entity.bigMove && tlev != TargetLevel.invalid) { // ok or just bad - other checks

            Pos near = PosByIndex (bot.pos, i);
            if (BlockerNeighbours (near)) {
              if (NanoMeta.debugLogging) {
                Debug.Log ("Otherwise okay direction " + i + " of " + bot.model.btype + " fouled by blockers next to it");
              }
              tlev = TargetLevel.invalid;
            } else if (bot.OtherHeroCloseTo (near)) {
              if (NanoMeta.debugLogging) {
                Debug.Log ("Otherwise okay direction " + i + " of " + bot.model.btype + " fouled by other titan close");
              }
              tlev = TargetLevel.invalid;
            }
          }

          if (tlev == TargetLevel.ok) {
            chosenIdx = i;
            bestRange = testRange;
          } else if (tlev == TargetLevel.bad) { //registered but not nice in any way - you loose one or get blocked
            if (chosenBadIdx < 0 || testRange < bestBadRange) {
              chosenBadIdx = i;
              bestBadRange = testRange;
            }
          }
        }
      }
    }
    // A bad square is used only when no ok square exists.
    if (chosenIdx < 0) { // the only choices are bad
      chosenIdx = chosenBadIdx;
    }
    if (chosenIdx < 0) {
      return Pos.outOfField;
    }
    // Only open moves (none and goAround) record direction; 99 makes every later index pass the
    // goAround gate.
    if (match == Entity.none || match == Entity.goAround) {
      lastOpenMoveIndex = chosenIdx;
    } else {
      lastOpenMoveIndex = 99;
    }
    return PosByIndex(bot.pos, chosenIdx);
  }

  TargetLevel CheckOkTarget(Square square, Entity type, int turn) {
    if (square.occupier.MatchType(type, bot.isEnemy)) {
      NanoBot occupant = square.botOrCorpse;
      // A corpse already being dragged is refused; one whose next action is in a later turn is
      // only a fallback.
      if (type == Entity.draggableCorpse) { // okay to be there but not to move to, if it is moving grabbed
        if (occupant.dragLinked != null) {
          return TargetLevel.invalid;
        } else if (square.botOrCorpse.nextActionAt > turn) { // happens sometimes
          return TargetLevel.bad;
        }
      } else if (type == Entity.bigMove) {
        if (occupant != null && occupant.IsHero()) {
          return TargetLevel.invalid;
        }
      }
      return TargetLevel.ok;
    }
    return TargetLevel.invalid;
  }
}
