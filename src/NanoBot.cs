/*
 * Simulates one unit on a grid battle map: a live bot of either side, a hero, a dying bot or a
 * corpse, all held in this one class, with the Entity type field telling which it is at the
 * moment. RunStep is called each turn and handles decay, corpse piles, homeless damage and
 * healing, then, once nextActionAt is reached, picks a single action: a hero attack or move, or
 * for a basic bot a chain of attacks, corpse dragging, moves and pushes tried in a fixed order.
 * Each action pushes nextActionAt forward by a delay built from speed, direction, dragging and
 * rage, and Update glides the transform toward the grid square so it lands near that turn. Damage
 * goes through TakeDamage into Die, and later DieDone turns the unit into a corpse or removes it.
 * Corpses are dragged home through a two-way dragLinked pair, and the controller counters botCount
 * and botsInGroup2 are shared by all bots of a side and adjusted on spawn, side swap and
 * regrouping.
 */
using UnityEngine;
using UnityEngine.UI;

public class NanoBot : FieldEntity
{
    /// <summary>
    /// A diagonal step costs sqrt(2) times a straight step in MoveDelay, so speed over distance is
    /// the same in any direction.
    /// </summary>
    public static readonly float multiplierForDiagonalMove = Mathf.Sqrt(2);
    public static readonly float multiplierForDrag = 1.5f;

    public NanoBotModel model { get; private set; }
    public NanoController controller { get; private set; }
    /// <summary>
    /// Set true at the start of each normal action in RunStep; set false while tumbling, frozen,
    /// stunned or dying.
    /// </summary>
    public bool canAffect { get; private set; }
    public int atk { get; private set; }
    public int turnsToAttack { get; private set; }
    /// <summary>
    /// Either 1 or 2; set at spawn in Init and rebalanced for player bots by AdjustGroup.
    /// </summary>
    public int group { get; private set; }
    public bool fighting { get; private set; }
    /// <summary>
    /// Two-way link between a dragger and the corpse it drags; RemoveDrag always clears both ends
    /// so neither side keeps a stale reference.
    /// </summary>
    public NanoBot dragLinked { get; private set; }
    /// <summary>
    /// Turn, possibly fractional, at which RunStep next lets this unit act; every action adds its
    /// delay here.
    /// </summary>
    public float nextActionAt { get; protected set; }
    /// <summary>
    /// Number of corpses this corpse entity stands for; a dead hero starts with 9 and
    /// CrumpleCorpsePile spreads the extras onto free neighbouring squares.
    /// </summary>
    public int scrapPile { get; protected set; }

    /// <summary>
    /// While true the unit has been taken out of map occupancy and pos holds its landing square;
    /// EndTumbling settles it when nextActionAt arrives.
    /// </summary>
    private bool tumbling;
    private float tumblingDamage;
    /// <summary>
    /// Pos.outOfField here marks a random bounce rather than a knockback from a known blast origin.
    /// </summary>
    private Pos tumblingOriginPos;
    private int speed;
    private TargetMap tmap;
    private RangeGrid usedRangeGrid;
    private Building home;
    private Pos origin;
    /// <summary>
    /// Turns one straight step takes at this bot's speed, before the diagonal, drag and rage
    /// factors of MoveDelay.
    /// </summary>
    private float moveDelay;
    private bool didDiagonalMove;
    private bool crushedWhenMoving;
    private GridDir lastMoveDir;
    /// <summary>
    /// Victim of this bot's last killing blow; PushToKilled reads it on the next action to step
    /// into the victim's square, then clears it.
    /// </summary>
    private NanoBot justKilledTarget;
    /// <summary>
    /// Copy of nextActionAt taken after each action; Update uses it for live bots to time the glide
    /// to the new square.
    /// </summary>
    private float arriveToTargetAt;
    /// <summary>
    /// Turn at which a corpse is removed by RunStep; 0 disables it, which ResetDecay sets for
    /// anything that is not a corpse.
    /// </summary>
    private int dieOffAt;
    public NanoBotVisual visual;
    public HeroTargeting heroTargeting;
    /// <summary>
    /// True while a hero plays out an attack; EndBusy clears it, and RunStep forces it off after
    /// six seconds of turns.
    /// </summary>
    private bool busy;
    private int turnBusyStarted;
    /// <summary>
    /// Turn at which a hero's normal attack reload ends; compared in Reloading.
    /// </summary>
    private int reloadDone;
    private int turnHeroSpecialUsed;
    /// <summary>
    /// -1 for a unit spawned after turn 0, 0 for one placed at the start, and the number of
    /// specials used after that; SpecialCooldown reads both the sign and whether it is below 1.
    /// </summary>
    private int specialUseTimes;
    /// <summary>
    /// Pool of healing still to be applied; RunStep drains it a little each turn and elite units
    /// add to it when hit.
    /// </summary>
    public float recoverHp;
    /// <summary>
    /// Rage, freeze and shield each last through the stored turn inclusive, since the checks
    /// compare turn &lt;= last turn.
    /// </summary>
    private int rageLastTurn;
    private int freezeLastTurn;
    private int shieldLastTurn;
    public bool hitByEffect;

    /// <summary>
    /// Each frame moves the transform a fraction of the remaining gap toward pos, sized so the
    /// glide ends about when the arrival turn comes; for example with 0.2 seconds of trip left, a
    /// 0.05 second frame closes a quarter of the gap.
    /// </summary>
    private void Update()
    {
        if (map.Running())
        {
            Vector3 fromPos = transform.localPosition;
            Vector3 toPos = new Vector3(pos.x, pos.y, 0);
            if (toPos != fromPos)
            {
                // Live bots time the glide by arriveToTargetAt; corpses and dying bots have only
                // nextActionAt to go by.
                float arriveAt = IsBot() ? arriveToTargetAt : nextActionAt;
                // Rounds the remaining turns up and clamps at zero, so an arrival already in the
                // past makes the unit snap to its square.
                int turnsLeft = Mathf.Max(Mathf.CeilToInt(arriveAt - map.turn), 0);
                float secondsTrip = turnsLeft / (float)GameMap.TURNS_PER_SECOND;
                if (secondsTrip <= 0)
                {
                    transform.localPosition = toPos;
                }
                else
                {
                    transform.localPosition = Vector3.Lerp(fromPos, toPos, Mathf.Clamp01(Time.deltaTime / secondsTrip));
                }
            }
        }
        // Runs even when the map is paused, so draw order by row stays right after any teleport.
        SetSpriteDepth(pos.y);
    }
    
    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
    
    /// <summary>
    /// May run again on an instance used before, which is why every field is reset here and an
    /// existing TargetMap is kept and reinitialised rather than recreated.
    /// </summary>
    public void Init(Entity type, int no, Pos pos, NanoBotModel model, Building home, NanoController controller)
    {
        this.model = model;
        this.controller = controller;
        // Only the playerBot type counts as the player's side; every other type passed in becomes
        // an enemy.
        isEnemy = !(type == Entity.playerBot);
        int body = model.FinalBody(isEnemy);
        int atk = model.FinalAtk(isEnemy);
        int speed = model.FinalSpeed(isEnemy);
        // The handicap scales only basic bots; heroes and other types keep full stats.
        if (model.btype == NanoBotModel.Type.basic && controller.handicapped)
        {
            atk = PUtils.RoundToInt(atk * Config.Map.handicapAtkMultiplier);
            body = PUtils.RoundToInt(body * Config.Map.handicapBodyMultiplier);
        }
        DoInit(type, no, pos, body, true);
        this.atk = atk;
        // Elite units ignore the bot_speed hack; others have their speed scaled by it and rounded.
        this.speed = model.Elite() ? speed : PUtils.RoundToInt(speed * controller.HackMultiplier(HackEffect.bot_speed));
        // Attack reload is given in seconds by the model and kept here in turns.
        turnsToAttack = PUtils.RoundToInt(model.BasicAttackReloadTime(isEnemy) * GameMap.TURNS_PER_SECOND);
        this.home = home;
        // Turns per straight step: at speed 100 one step takes TURNS_PER_SECOND /
        // squaresPerSecondWithSpeed100 turns, and doubling speed to 200 halves that.
        moveDelay = GameMap.TURNS_PER_SECOND * 100f / (Config.Map.squaresPerSecondWithSpeed100 * this.speed);
        nextActionAt = map.turn;
        dieOffAt = 0;
        scrapPile = 0;
        // Units placed at turn 0 may act at once; later spawns wait a short freeze before their
        // first action.
        if (map.turn > 0)
        {
            nextActionAt += Config.Map.freezeFromSpawnInSeconds * GameMap.TURNS_PER_SECOND;
        }
        dragLinked = null;
        justKilledTarget = null;
        tumbling = false;
        hitByEffect = false;
        lastMoveDir = GridDir.none;
        rageLastTurn = 0;
        freezeLastTurn = 0;
        recoverHp = 0;
        // An entry_shield skill makes the unit ignore damage until shieldLastTurn; TakeDamage
        // returns early while the shield holds.
        int shield = model.SkillLevel(NanoBotModel.SkillType.entry_shield, isEnemy);
        if (shield > 0)
        {
            shieldLastTurn = map.turn + (int)(model.HeroSkillDuration(shield) * GameMap.TURNS_PER_SECOND);
        }
        else
        {
            shieldLastTurn = 0;
        }
        // Keeps group 2 near half of the side: counts 0/0 give group 1, then 1/0 gives group 2,
        // 2/1 gives group 1, 3/1 gives group 2, and so on alternating.
        if (controller.botCount > controller.botsInGroup2 * 2)
        {
            group = 2;
            controller.botsInGroup2++;
        }
        else
        {
            group = 1;
        }
        controller.botCount++;
        heroTargeting = null;
        busy = false;
        reloadDone = 0;
        // The special cooldown is measured from spawn, so a fresh hero cannot fire its special at
        // once.
        turnHeroSpecialUsed = map.turn;
        specialUseTimes = (map.turn > 0) ? -1 : 0;
        // Player heroes entering a warp start hurt in proportion to warp damage; warpDamage at
        // half of warpFullDamage leaves half the body.
        if (map.inWarp && (!isEnemy) && model.Elite())
        {
            hpLeft = (1f - (model.warpDamage / (float)Config.MetaBalance.warpFullDamage)) * body;
        }
        if (tmap == null)
        {
            tmap = new TargetMap();
        }
        tmap.Init(this, map.refGrid);
        SetVisuals(model);
        // The shield effect is not shown while the map is in configuring mode.
        if ((shield > 0) && !map.IsConfiguring())
        {
            visual.heroVisual.InstantiateFx(HeroVisual.FXType.shield, shieldLastTurn);
        }
    }

    public void SetVisuals(NanoBotModel model)
    {
        this.model = model;
        // Passes the current health as a fraction of body so the visual can start at the right
        // damage state.
        visual.Spawn(this, isEnemy, model.Elite(), (hpLeft / body));
    }

    public override void Clear()
    {
        visual.Clear();
        base.Clear();
    }

    /// <summary>
    /// Places a bare corpse with body 0 and a pile of one, starts its decay timer and registers it
    /// on the map.
    /// </summary>
    public void InitAsCorpse(int no, Pos pos)
    {
        DoInit(Entity.corpse, no, pos, 0, true);
        nextActionAt = map.turn;
        scrapPile = 1;
        dragLinked = null;
        tumbling = false;
        if (tmap == null)
        {
            tmap = new TargetMap();
        }
        ResetDecay();
        map.UpdateOccupy(this, false);
        visual.SpawnAsCorpse(this);
    }

    /// <summary>
    /// Spreads the extra corpses of a pile onto free neighbouring squares, always keeping one here
    /// and capped by MaxBotsSpawn; corpses that find no room stay in the pile for a later turn.
    /// </summary>
    private void CrumpleCorpsePile()
    {
        int max = Mathf.Min(scrapPile - 1, map.MaxBotsSpawn(controller, 5));
        if (max < 1)
        {
            return;
        }
        // An odd stride is coprime with 8, so (first + ind * shift) & 7 visits each of the eight
        // neighbour indices once; first 2 with stride 3 gives 2, 5, 0, 3, 6, 1, 4, 7.
        int shift = (map.rnd.Next(4) * 2 + 1); // 1, 3, 5 or 7
        int first = map.rnd.Next(8);
        int count = 0;
        for (int ind = 0; ind < 8; ind++)
        {
            int i = (first + ind * shift) & 7;
            Pos thisPos = tmap.PosByIndex(this.pos, i);
            if (map.TryToAddCorpseTo(thisPos))
            {
                count++;
                if (count == max)
                {
                    break;
                }
            }
        }
        // Only the corpses actually placed leave the pile.
        scrapPile -= count;
    }

    /// <summary>
    /// Picks the nearest spawn point of the same side by squared distance, preferring any live one
    /// over destroyed ones; with no spawn point of this side at all, home becomes null.
    /// </summary>
    public void SwapHome()
    {
        int liveRange = 0;
        int destroyedRange = 0;
        Building nearestLive = null;
        Building nearestDestroyed = null;
        for (int ind = 0; ind < map.buildings.Length; ind++)
        {
            Building building = map.buildings[ind];
            if (building.isEnemy != isEnemy || !building.IsSpawnPoint())
            {
                continue;
            }
            int rangeSquared = this.pos.SquaredRangeTo(building.pos);
            if (!building.IsDestroyed())
            {
                // Strict less-than keeps the first building found on a tie.
                if (nearestLive == null || rangeSquared < liveRange)
                {
                    liveRange = rangeSquared;
                    nearestLive = building;
                }
            }
            else if (nearestDestroyed == null || rangeSquared < destroyedRange)
            {
                destroyedRange = rangeSquared;
                nearestDestroyed = building;
            }
        }
        if (nearestLive != null)
        {
            home = nearestLive;
        }
        else
        {
            home = nearestDestroyed;
        }
    }

    /// <summary>
    /// Converts the unit to the other side: moves it between controllers' bot counts, picks a new
    /// home and controller, and heals it by convertDamage with any excess over full health becoming
    /// overheal.
    /// </summary>
    public void SwapSide(int convertDamage)
    {
        controller.botCount--;
        if (isEnemy)
        {
            isEnemy = false;
            home = map.player.home;
            type = Entity.playerBot;
            controller = map.player;
        }
        else
        {
            // isEnemy has to change before SwapHome, because SwapHome filters spawn points by the
            // unit's current side.
            isEnemy = true;
            type = Entity.enemyBot;
            SwapHome();
            controller = map.enemy;
        }
        justKilledTarget = null;
        controller.botCount++;
        
        // Missing health decides the heal: body 100, hpLeft 70 and convertDamage 50 give pending
        // 30, so hpLeft becomes 100 + (50 - 30) / 2 = 110; with convertDamage 20 it would just
        // become 90.
        int pendingDamage = body - (int)hpLeft;
        if (pendingDamage > convertDamage)
        {
            hpLeft += convertDamage;
        }
        else
        {
            hpLeft = body + (convertDamage - pendingDamage) / 2f;
        }
        if (NanoMeta.debugLogging)
        {
            Debug.Log(" ## convert healed bot with " + pendingDamage + " damage to " + hpLeft + " (max " + body);
        }
        map.UpdateOccupy(this, false);

        visual.TurnSide();
        visual.UpdateSide(isEnemy);
    }

    /// <summary>
    /// Per-turn driver called by the map with runbot telling whether this unit may take an action
    /// this turn.
    /// </summary>
    public void RunStep(int turn, bool runbot)
    {
        if (!map.Running())
        {
            return;
        }
        // Decay removes the unit outright, even when it is a corpse pile that could not crumble.
        if (dieOffAt > 0 && turn >= dieOffAt)
        {
            Remove(); // it may happen when there is corpses that cannot be cleared from the corners
            return;
        }
        // A resting corpse only spreads its pile; it never takes the live-bot steps below.
        if (type == Entity.corpse && (!tumbling))
        {
            if (scrapPile > 1)
            {
                CrumpleCorpsePile();
            }
            return;
        }
        // A hero in overdrive sits at 0 hp under its shield, so it dies here once the shield turn
        // has passed.
        if (hpLeft <= 0 && shieldLastTurn > 0 && shieldLastTurn < turn)
        {
            shieldLastTurn = 0;
            Die(null, false);
            return;
        }
        map.gameStats.AddPoints(Config.Map.botSizeToScrapMultiplier, isEnemy);

        // Homeless enemies re-check for a home only every 16 turns, staggered by unit number so
        // not all check on the same turn.
        if (isEnemy && home.IsDestroyed() && ((turn + this.no) & 15) == 0)
        {
            SwapHome();
            if (home.IsDestroyed())
            {
                float secondsToDieWithoutHome = model.Elite() ? Config.Map.secondsToDieWithoutHomeForHero : Config.Map.secondsToDieWithoutHome;
                // Damage per check is body * 16 / (TURNS_PER_SECOND * seconds); with one check
                // every 16 turns, the checks add up to the whole body over
                // secondsToDieWithoutHome.
                if (TakeDamage(body * 16 / (GameMap.TURNS_PER_SECOND * secondsToDieWithoutHome), false, false))
                {
                    return;
                }
            }
        }
        if (recoverHp > 0f)
        {
            // Heals 1% of body per second, split across turns and never more than the remaining
            // pool; body 500 heals 5 hp per second.
            float recoverTick = Mathf.Min(body * 0.01f / GameMap.TURNS_PER_SECOND_FLOAT, recoverHp);
            hpLeft += recoverTick;
            recoverHp -= recoverTick;
            if (IsHero())
            {
                visual.heroVisual.UpdateHeroHealth((hpLeft / body), ((hpLeft + recoverHp) / body));
            }
        }
        // Decay, healing and homeless damage above run every turn; everything below waits for
        // nextActionAt.
        if (nextActionAt > turn)
        {
            return;
        }

        if (tumbling)
        {
            EndTumbling();
        }
        else if (type == Entity.dyingBot)
        {
            DieDone();
        }
        else if (IsFrozen(turn))
        {
            return;
        }
        else if (!isEnemy && home.IsDestroyed()) // player bots just stop when home is destroyed
        {
            return;
        }
        else
        {
            // Failsafe if EndBusy is never called: after six seconds of turns the bot is freed
            // anyway.
            if (busy && turnBusyStarted + GameMap.TURNS_PER_SECOND * 6 < turn)
            {
                Debug.LogWarning("Forcing busy off for " + model.btype);
                busy = false;
            }

            // A bot not allowed to run, or busy, checks again two turns later.
            if (!runbot || busy)
            {
                nextActionAt = turn + 2;
                return;
            }

            // A bot that waited long brings nextActionAt up to now, so it does not fire a burst of
            // catch-up actions.
            if (nextActionAt < turn - 1) // i.e. previously busy bot or from configuring
            {
                nextActionAt = turn;
            }
            fighting = false;
            canAffect = true;
            // Both the range grid and home are needed by FillTargetMap; without either the bot
            // skips its action and logs the fault.
            usedRangeGrid = map.GetTargetGrid(this);
            if (home == null)
            {
                Debug.LogError("NanoBot " + model.btype + " in " + pos + " no home??");
                arriveToTargetAt = nextActionAt;
                return;
            }
            if (usedRangeGrid == null)
            {
                Debug.LogError("NanoBot " + model.btype + " in " + pos + " has broken rangeGrid??");
                arriveToTargetAt = nextActionAt;
                return;
            }
            map.FillTargetMap(this, usedRangeGrid, home.rangeHere, tmap);

            // Stepping into a just-killed victim's square takes priority over any other choice
            // this turn.
            if (PushToKilled())
            {
                arriveToTargetAt = nextActionAt;
                return;
            }
            if (IsHero())
            {
                DoHeroAction(turn);
            }
            else
            {
                DoBasicBotAction(turn);
            }
            arriveToTargetAt = nextActionAt;
        }
    }

    /// <summary>
    /// Tries the basic bot's options in priority order and stops at the first that acts: beacon
    /// lure, bot attack, building attack, corpse dragging, then moving and pushing when the bot is
    /// not at range 0 of its grid, and finally idling.
    /// </summary>
    private void DoBasicBotAction(int turn)
    {
        // A beacon overrides fighting: a lured bot keeps moving whenever it has a step onward.
        if (map.LuredByBeacon(usedRangeGrid) && tmap.currentRange > 0 && OpenMoveOnward())
        {
            return;
        }
        if (AttackBot())
        {
            return;
        }
        if (AttackBuilding(tmap.FindTarget(Entity.opponentBuilding, false, false)))
        {
            return;
        }
        if (!IsRaged(turn) && DragCorpse())
        {
            map.gameStats.AddDraggingPoints(isEnemy);
            return;
        }

        if (tmap.currentRange > 0)
        {
            if (OpenMoveOnward())
            {
                return;
            }
            if (PushToCorpse())
            {
                return;
            }
            if (Break(tmap.FindTarget(Entity.breakable, true, false)))
            {
                return;
            }
            if (OpenMoveAround())
            {
                return;
            }
            if (PushToFrozen())
            {
                return;
            }
        }
        if (IsRaged(turn) && DragCorpse())
        {
            map.gameStats.AddDraggingPoints(isEnemy);
            return;
        }

        // Idle wait grows with army size: 2 turns plus one per 50 bots, so 120 bots wait 4 turns.
        nextActionAt = turn + ((controller.botCount / 50) + 2);
        visual.DoNothing();
        if ((!isEnemy) && GameMap.twoPointNavigation)
        {
            AdjustGroup();
        }
    }

    public bool IsBot()
    {
        return (type == Entity.playerBot) || (type == Entity.enemyBot);
    }

    /// <summary>
    /// Non-bots report level 0; bots use the model's level for their side.
    /// </summary>
    public int Level()
    {
        if (IsBot())
        {
            return isEnemy ? model.enemyLevel : model.level;
        }
        return 0;
    }

    /// <summary>
    /// Rebalances player bots between two targets: a bot changes group at once when the other group
    /// holds under a quarter of the side, and when that group holds under two thirds, only if the
    /// other target is nearer.
    /// </summary>
    private void AdjustGroup()
    {
        if (isEnemy || !map.HasSecondTarget())
        {
            return;
        }
        if (group == 1)
        {
            // 100 bots with 20 in group 2 gives 100 > 80, so the bot moves; with 50 in group 2,
            // 200 > 150 lets it move only if target 2 is closer; with 70, 200 > 210 fails and it
            // stays.
            if (controller.botCount > controller.botsInGroup2 * 4)
            {
                group = 2;
                controller.botsInGroup2 += 1;
            }
            else if (controller.botCount * 2 > controller.botsInGroup2 * 3)
            {
                if (this.pos.SquaredRangeTo(map.GetTarget(2)) < this.pos.SquaredRangeTo(map.GetTarget(1)))
                {
                    group = 2;
                    controller.botsInGroup2 += 1;
                }
            }
        }
        else 
        {
            // The same rules mirrored, measured against how many bots remain in group 1.
            int remainingGroup1 = controller.botCount - controller.botsInGroup2;
            if (controller.botCount > remainingGroup1 * 4)
            {
                group = 1;
                controller.botsInGroup2 -= 1;
            }
            else if (controller.botCount * 2 > remainingGroup1 * 3)
            {
                if (this.pos.SquaredRangeTo(map.GetTarget(1)) < this.pos.SquaredRangeTo(map.GetTarget(2)))
                {
                    group = 1;
                    controller.botsInGroup2 -= 1;
                }
            }
        }
    }

    private bool OpenMoveOnward()
    {
        return OpenMove(tmap.FindTarget(Entity.none, true, false));
    }

    private bool OpenMoveAround()
    {
        return OpenMove(tmap.FindTarget(Entity.goAround, true, false));
    }

    /// <summary>
    /// MoveTo returns false for the current or an invalid square, in which case no delay is added
    /// and the caller tries its next option.
    /// </summary>
    private bool OpenMove(Pos movePos)
    {
        if (MoveTo(movePos))
        {
            // didDiagonalMove and crushedWhenMoving are set by MoveTo just above, so they describe
            // this step.
            nextActionAt += MoveDelay(didDiagonalMove, false);
            if (crushedWhenMoving)
            {
                if (NanoMeta.debugLogging)
                {
                    Debug.Log("Crushed things, slowed move..");
                }
                nextActionAt += Config.Map.moveDelayFromCrushInTurns;
            }
            // Any move that is not a drag ends a drag link.
            RemoveDrag();
            return true;
        }
        return false;
    }

    private bool AlmostSameDirection(Pos shift, Pos old)
    {
        return (shift == old || ((shift.x == old.x || shift.y == old.y) && shift.x != -old.x && shift.y != -old.y));
    }

    /// <summary>
    /// Damages the breakable at attackPos, using the rage building multiplier when raged, then
    /// waits one attack reload.
    /// </summary>
    private bool Break(Pos attackPos)
    {
        if (attackPos.IsValid())
        {
            Breakable br = map.BreakableIn(attackPos);
            float dmg = atk;
            bool rageFx = false;
            if (IsRaged(map.turn))
            {
                dmg *= Config.Map.rageDamageMultiplierForBasicsVsBuildings;
                rageFx = true;
            }
            visual.DoAttack(rageFx, Pos.GetDir(br.pos.x - this.pos.x, br.pos.y - this.pos.y));
            br.TakeDamage(dmg);
            nextActionAt += turnsToAttack;
            RemoveDrag();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hits a building with hack and rage multipliers, collects scrap at home for spawn-point and
    /// bonus-building hits, and takes any back damage the building deals.
    /// </summary>
    private bool AttackBuilding(Pos attackPos)
    {
        if (attackPos.IsValid())
        {
            Building b = (Building)map.EntityIn(attackPos);
            float dmg = atk;
            bool attackFx = false;
            if (b.IsSpawnPoint())
            {
                dmg *= controller.HackMultiplier(HackEffect.bot_vs_spawn_points);
            }
            if (IsRaged(map.turn))
            {
                dmg *= Config.Map.rageDamageMultiplierForBasicsVsBuildings;
                attackFx = true;
            }
            b.TakeDamage(dmg);
            if (b.IsSpawnPoint())
            {
                home.GetScrap(Config.Map.scrapFromSingleSpawnPointHit);
            }
            else if (b.IsBonusBuilding())
            {
                home.GetScrap(Config.Map.scrapFromSingleBonusBuildingHit);
            }
            // Back damage from a spawn point or bonus building is passed as noCorpse, so a bot
            // killed by it leaves no corpse.
            bool towerAttack = b.IsSpawnPoint() || b.IsBonusBuilding();
            float backDamage = b.DamageVsAttackers(hpLeft);
            if (backDamage > 0)
            {
                // When the back damage kills the bot, Die has already set its timing, so the
                // method returns at once without the attack delay.
                if (TakeDamage(backDamage, false, towerAttack))
                {
                    return true;
                }
            }
            visual.DoAttack(attackFx, Pos.GetDir(b.pos.x - this.pos.x, b.pos.y - this.pos.y));
            nextActionAt += turnsToAttack;
            fighting = true;
            RemoveDrag();
            return true;
        }
        return false;
    }

    private float DefenseMultiplier(bool eliteAttacker)
    {
        return 1;
    }

    /// <summary>
    /// Returns true only when this call killed the unit. Non-bots, zero or negative damage, a unit
    /// already at 0 hp and a shielded unit are ignored and return false.
    /// </summary>
    public bool TakeDamage(float dmg, bool effectFx, bool noCorpse = false, NanoBot attacker = null, float stunSeconds = 0f)
    {
        if (!IsBot())
        {
            return false;
        }
        if (dmg <= 0f || hpLeft <= 0f)
        {
            return false;
        }
        if (shieldLastTurn >= map.turn)
        {
            return false;
        }
        if (model.Elite())
        {
            // Elite units bank recovery from each hit, which RunStep later pays back a little each
            // turn.
            recoverHp += model.HeroRecoverHp(dmg, isEnemy);
        }
        hpLeft -= dmg;
        if (hpLeft <= 0)
        {
            hpLeft = 0;
            // A die_shield skill turns a killing blow into overdrive: hp stays 0 under a new
            // shield and RunStep kills the unit when the shield ends; meanwhile the hpLeft check
            // above ignores further damage.
            int overdriveLevel = model.SkillLevel(NanoBotModel.SkillType.die_shield, isEnemy);
            if (overdriveLevel > 0)
            {
                shieldLastTurn = map.turn + (int)(model.HeroSkillDuration(overdriveLevel) * GameMap.TURNS_PER_SECOND);
                visual.heroVisual.InstantiateFx(HeroVisual.FXType.overdrive, shieldLastTurn);
                recoverHp = 0f;
                visual.heroVisual.UpdateHeroHealth(0, 0);
                map.master.hud.KillingAHero(this);
            }
            else
            {
                Die(attacker, noCorpse);
                return true;
            }
        }
        else
        {
            if (IsHero())
            {
                visual.heroVisual.UpdateHeroHealth(Mathf.Clamp01((hpLeft / body)), Mathf.Clamp01(((hpLeft + recoverHp) / body)));
            }
        }
        visual.TakeDamage(effectFx, attacker != null);
        // A stun only applies when the unit survived, since a kill returns earlier.
        if (stunSeconds > 0f)
        {
            Stun(stunSeconds * GameMap.TURNS_PER_SECOND);
        }
        return false;
    }

    /// <summary>
    /// Applies a blast or slash to any unit: bots drop drags and take damage, heroes never tumble,
    /// other bots tumble or bounce in place; corpses vanish at damage over 1000 or tumble. Returns
    /// true only when a bot died.
    /// </summary>
    private bool HitByKnockback(float damage, Pos tumbleOrigin, Pos tumbleTarget, int tumbleTurns)
    {
        if (IsBot())
        {
            RemoveDrag();
            if (!TakeDamage(damage, false))
            {
                if (IsHero())
                {
                    if (NanoMeta.debugLogging)
                    {
                        Debug.Log("------- HERO ignoring TUMBLE for " + tumbleTurns);
                    }
                }
                else
                {
                    if (tumbleTurns > 0)
                    {
                        StartTumble(tumbleTarget, tumbleOrigin, tumbleTurns);
                    }
                    else
                    {
                        Bounce(false);
                    }
                }
            }
            else
            {
                return true;
            }
        }
        else
        {
            if (damage > 1000f)
            {
                Remove();
            }
            else if (tumbleTurns > 0)
            {
                StartTumble(tumbleTarget, tumbleOrigin, tumbleTurns);
            }
        }
        return false;
    }

    /// <summary>
    /// Units already tumbling and bots of the blast's own side are skipped; corpses are affected
    /// whichever side caused the blast.
    /// </summary>
    public bool HitByExplosion(ExplosionEffect ee, float damage)
    {
        if (tumbling)
        {
            return false;
        }
        if (IsBot() && isEnemy == ee.isEnemy)
        {
            return false;
        }
        Pos tumbleTo;
        int tumbleTurns;
        if (ee.BlastKnockback(this.pos, map.rnd, out tumbleTo, out tumbleTurns))
        {
            return HitByKnockback(damage, ee.origin, tumbleTo, tumbleTurns);
        }
        return false;
    }

    /// <summary>
    /// Unlike an explosion, a slash has no side check here; heroes are flagged hitByEffect whenever
    /// the slash reaches them.
    /// </summary>
    public bool HitBySlash(SlashEffect se)
    {
        if (tumbling)
        {
            return false;
        }
        if (IsHero())
        {
            hitByEffect = true;
        }
        Pos tumbleTo;
        int tumbleTurns;
        float damage;
        if (se.SlashHitEffect(this.pos, map.rnd, out tumbleTo, out tumbleTurns, out damage))
        {
            return HitByKnockback(damage, se.origin, tumbleTo, tumbleTurns);
        }
        return false;
    }

    /// <summary>
    /// Takes the unit off the map and sets pos to the landing square at once; EndTumbling runs when
    /// nextActionAt is reached.
    /// </summary>
    private void StartTumble(Pos tumbleTarget, Pos explosionOrigin, int tumbleTurns)
    {
        map.Remove(this, true, IsHero());
        pos = tumbleTarget;
        nextActionAt = map.turn + tumbleTurns;
        arriveToTargetAt = nextActionAt;
        tumblingOriginPos = explosionOrigin;
        tumbling = true;
        canAffect = false; // cannot affect other entities while tumbling
        visual.DoTumble();
    }

    /// <summary>
    /// Resolves a landing: out of the field the unit is removed; a random bounce onto an empty
    /// square settles there; otherwise any unit underneath takes 100, a bot takes 200, and a
    /// survivor bounces again.
    /// </summary>
    private void EndTumbling()
    {
        if (map.IsOut(pos))
        {
            Remove();
            return;
        }
        Occupier occ = map.OccupierIn(pos);
        if (occ.type == Entity.none)
        {
            // Only a bounce settles on an empty square; a knockback landing, with its origin set,
            // takes the 200 damage and a forced bounce instead.
            if (tumblingOriginPos == Pos.outOfField)
            {
                tumbling = false;
                map.UpdateOccupy(this, false);
                nextActionAt = map.turn + map.rnd.Next(4, 9);
                return;
            }
        }
        else if (occ.type == Entity.blocker)
        {
            // Corpses landing on a blocker are removed; bots fall through to damage and bouncing.
            if (!IsBot())
            {
                Remove();
                return;
            }
        }
        else if (occ.IsBotOrCorpse())
        {
            NanoBot bc = map.CorpseOrBot(occ);
            bc.TakeDamage(100f, false);
        }
        if (IsBot() && TakeDamage(200f, false))
        {
            return;
        }
        Bounce(true);
    }

    /// <summary>
    /// Chooses a neighbouring square with each axis from -1 to 1, weighted to 0 (1/4, 1/2, 1/4);
    /// after a knockback each axis may only go away from the blast origin or stay.
    /// </summary>
    private void Bounce(bool forced)
    {
        int shiftX = map.rnd.Next(2) + map.rnd.Next(2) - 1; // a bit of weight towards middle
        int shiftY = map.rnd.Next(2) + map.rnd.Next(2) - 1;
        if (tumblingOriginPos != Pos.outOfField)
        {
            if (tumblingOriginPos.x > pos.x)
            {
                shiftX = map.rnd.Next(2) - 1; // -1..0
            }
            else if (tumblingOriginPos.x < pos.x)
            {
                shiftX = map.rnd.Next(2); // 0..1
            }
            if (tumblingOriginPos.y > pos.y)
            {
                shiftY = map.rnd.Next(2) - 1;
            }
            else if (tumblingOriginPos.y < pos.y)
            {
                shiftY = map.rnd.Next(2);
            }
        }
        RemoveDrag();
        Pos moveTo = new Pos(pos.x + shiftX, pos.y + shiftY);
        // A forced call, or a blocked neighbour, starts a fresh tumble of 5 to 10 turns with the
        // origin cleared, so the next landing on an empty square settles.
        if (forced || (!map.IsFree(moveTo)))
        {
            if (!tumbling)
            {
                map.Remove(this, true, IsHero());
            }
            tumbling = true;
            tumblingOriginPos = Pos.outOfField;
            pos = moveTo;
            nextActionAt = map.turn + map.rnd.Next(5, 11);
            arriveToTargetAt = nextActionAt;
            visual.DoTumble();
        }
        else if (IsBot())
        {
            // When the neighbour is free and the call is not forced, the bot stays where it is,
            // pauses 4 to 8 turns and is put back on the map.
            nextActionAt = map.turn + map.rnd.Next(4, 9);
            tumbling = false;
            map.UpdateOccupy(this, false);
        }
    }

    /// <summary>
    /// Adds a flat bonus per own bot to atk, then a hack multiplier for fighting far from home or
    /// near it; attackFx is set only when a multiplier above 1 was applied.
    /// </summary>
    private float BotBaseAttackDamage(out bool attackFx)
    {
        attackFx = false;
        float dmg = atk;
        dmg += Config.Map.attackBonusPerBot * controller.botCount;

        float multi = 1f;
        int homeRange = this.pos.SquaredRangeTo(home.pos);
        if (homeRange >= Config.Map.squaredCrusaderRange)
        {
            multi *= controller.HackMultiplier(HackEffect.bot_crusader);
        }
        else if (homeRange < Config.Map.squaredHomeDefenderRange)
        {
            multi *= controller.HackMultiplier(HackEffect.bot_home_defender);
        }
        if (multi > 1f)
        {
            attackFx = true;
            dmg *= multi;
        }
        return dmg;
    }

    /// <summary>
    /// Returns true when the hit killed the target. Thick elite targets take half damage before the
    /// multipliers, and the result is rounded up to whole points.
    /// </summary>
    private bool AttackOtherBot(NanoBot target, float fdmg, ref bool attackFx)
    {
        float multi = 1f;
        bool towerAttack = false;
        if (target.model.Elite())
        {
            if (target.model.IsThick())
            {
                fdmg *= 0.5f;
            }
            multi *= controller.HackMultiplier(HackEffect.bot_vs_elites);
        }
        if (IsRaged(map.turn))
        {
            multi *= Config.Map.rageDamageMultiplierForBasicsVsBots;
        }
        if (multi > 1f)
        {
            attackFx = true;
            fdmg *= multi;
        }
        int dmg = Mathf.CeilToInt(fdmg);
        if (!target.TakeDamage(dmg, towerAttack, false, this))
        {
            target.fighting = true; // otherwise she might continue running away to a corner
            return false;
        }
        return true;
    }

    /// <summary>
    /// Attacks an opponent bot from the target map; after a kill the bot waits for the death
    /// animation so PushToKilled can then step into the victim's square.
    /// </summary>
    private bool AttackBot()
    {
        if (tmap.opponentBots == 0)
        {
            return false;
        }
        Pos attackPos = tmap.FindTarget(Entity.opponentBot, false, false);
        if (attackPos.IsValid())
        {
            NanoBot bc = (NanoBot)map.EntityIn(attackPos);
            bool attackFx;
            float dmg = BotBaseAttackDamage(out attackFx);
            if (AttackOtherBot(bc, dmg, ref attackFx))
            {
                nextActionAt += Config.Map.turnsToDie - 1; // -1 as one turn goes for other management
                justKilledTarget = bc;
            } else {
                nextActionAt += turnsToAttack;
            }
            visual.DoAttack(attackFx, Pos.GetDir(bc.pos.x - this.pos.x, bc.pos.y - this.pos.y));
            fighting = true;
            RemoveDrag();
            map.BotMovedTo(this);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the whole pending recovery pool to hp at once instead of the gradual rate used in
    /// RunStep.
    /// </summary>
    public void RegenerateAll()
    {
        if (recoverHp > 0f)
        {
            hpLeft += recoverHp;
        }
    }

    /// <summary>
    /// Moving a corpse restarts its decay timer, so corpses being dragged do not vanish mid-drag.
    /// </summary>
    private void ResetDecay()
    {
        if (type != Entity.corpse)
        {
            dieOffAt = 0;
        }
        else
        {
            dieOffAt = Mathf.CeilToInt(map.turn + Config.Map.corpseDecayInSeconds * GameMap.TURNS_PER_SECOND);
        }
    }

    private void RemoveDrag()
    {
        if (dragLinked != null)
        {
            dragLinked.dragLinked = null;
            dragLinked = null;
        }
    }

    /// <summary>
    /// Breaks any existing link on both sides before linking, so each unit is in at most one drag
    /// pair; enemy draggers also re-pick their nearest home to deliver to.
    /// </summary>
    private void SetDrag(NanoBot dragged)
    {
        if (dragLinked != null)
        {
            dragLinked.RemoveDrag();
        }
        dragged.RemoveDrag();
        dragged.dragLinked = this;
        dragLinked = dragged;
        if (isEnemy)
        {
            SwapHome();
        }
    }

    /// <summary>
    /// Starts the death animation: records the kill, sets the pile size, and makes the unit a
    /// dyingBot that DieDone finishes after turnsToDie turns.
    /// </summary>
    private void Die(NanoBot killer, bool noCorpse)
    {
        // Hero status is read before type changes, because IsHero is false once the unit stops
        // being a bot.
        bool wasHero = IsHero();
        if (GameMap.useHeroes && wasHero)
        {
            map.HeroKilled(this);
        }
        visual.Die();
        if (IsHero())
        {
            visual.heroVisual.Explode();
        }
        map.master.pdata.BotKilled(isEnemy, wasHero, map.turn);
        type = Entity.dyingBot;
        // No corpse when noCorpse is set or the unit died mid-tumble; a hero leaves a pile of 9,
        // any other bot a pile of 1.
        scrapPile = noCorpse || tumbling ? 0 : (wasHero ? 9 : 1);
        model = NanoBotModel.none;
        justKilledTarget = null;
        hpLeft = 0f;
        busy = false;
        nextActionAt = map.turn + Config.Map.turnsToDie;
        if (!tumbling)
        {
            // A tumbling unit is already off the map, so only an on-map unit updates its
            // occupancy.
            map.UpdateOccupy(this, wasHero);
        }
        RemoveDrag();
        canAffect = false;
    }

    // Returns true if bot has to stop current activity
    private bool PushToKilled()
    {
        bool started = false;
        if (justKilledTarget != null && justKilledTarget.type == Entity.dyingBot)
        {
            justKilledTarget.DieDone(); // Note that here sometimes no corpse but may instead be not an entity at all
            bool moveDone = false;
            // Frenzy models always step in; other bots only when the victim's square is no farther
            // back on the range grid than their own.
            if (model.HasFrenzy())
            {
                moveDone = true;
            }
            else if (usedRangeGrid != null && usedRangeGrid.RangeIn(justKilledTarget.pos) <= usedRangeGrid.RangeIn(pos)) // no reverse steps for normal bots
            {
                moveDone = true;
            }
            if (moveDone)
            {
                RemoveDrag();
                MoveTo(justKilledTarget.pos);
                // The victim is passed in as the corpse, keeping the bot and the corpse in its old
                // square on the same timing.
                SetDragDelays(justKilledTarget, false);
                started = true;
            }
        }
        justKilledTarget = null;
        return started;
    }

    // Corpse occupies map after death killing animation
    private void DieDone()
    {
        if (scrapPile == 0)
        {
            Remove();
        }
        else
        {
            type = Entity.corpse;
            ResetDecay();
            map.UpdateOccupy(this, false);
            nextActionAt = map.turn;
        }
    }

    // Immediate, use only when fading away etc.
    public void Remove()
    {
        // Counts the kill only of a live bot: Die has counted a dying one, and a corpse is no kill.
        if (IsHero() && type != Entity.dyingBot)
        {
            map.HeroKilled(this);
        }
        if (IsBot())
        {
            // Dying bots are not counted again here, as Die already did and IsBot is false for
            // them.
            map.master.pdata.BotKilled(isEnemy, IsHero(), map.turn);
        }
        type = Entity.none;
        scrapPile = 0;
        RemoveDrag();
        SetGraphics(true);
        // A tumbling unit is already off the map.
        if (!tumbling)
        {
            map.Remove(this, false, IsHero());
        }
    }
    
    public bool CanBeFrozen()
    {
        return IsBot() && (!model.IsImmuneToEMP());
    }
    
    /// <summary>
    /// Freezing a raged bot only cancels the rage; otherwise the freeze is extended to the later of
    /// the two end turns.
    /// </summary>
    public void FreezeUntil(float lastFreezeTurn)
    {
        if (IsRaged(map.turn))
        {
            rageLastTurn = 0;
            visual.EndRage();
        }
        else
        {
            freezeLastTurn = Mathf.Max(freezeLastTurn, (int)lastFreezeTurn);
            canAffect = false; // cannot affect other entities when frozen
            RemoveDrag();
            visual.DoNothing(); // for example target loses it's drag reference
            visual.Freeze(freezeLastTurn);
        }
    }
    
    /// <summary>
    /// Delays the next action by the given turns and breaks any drag.
    /// </summary>
    public void Stun(float turns)
    {
        nextActionAt += turns;
        canAffect = false;
        RemoveDrag();
        visual.DoNothing();
    }

    /// <summary>
    /// The mirror of FreezeUntil: raging a frozen bot only thaws it; otherwise the later rage end
    /// is kept.
    /// </summary>
    public void SetToRage(int lastRageTurn)
    {
        if (IsFrozen())
        {
            freezeLastTurn = 0;
            visual.EndFreeze();
        }
        else
        {
            rageLastTurn = Mathf.Max(rageLastTurn, lastRageTurn);
            visual.Rage(lastRageTurn);
        }
    }

    public bool IsRaged(int turn)
    {
        return turn <= rageLastTurn;
    }
    
    /// <summary>
    /// A negative turn means the current map turn.
    /// </summary>
    public bool IsFrozen(int turn = -1)
    {
        if (turn < 0)
        {
            turn = map.turn;
        }
        return turn <= freezeLastTurn;
    }

    /// <summary>
    /// True also for a hero in overdrive, whose hp stays 0 under its shield.
    /// </summary>
    public bool IsDying()
    {
        return hpLeft <= 0f;
    }

    /// <summary>
    /// Only same-side, frozen units that are not heroes count as pushable.
    /// </summary>
    public bool FrozenPushableIn(Pos pos)
    {
        NanoBot target = map.CorpseOrBotIn(pos);
        return target != null && target.isEnemy == isEnemy && target.IsFrozen() && !target.IsHero();
    }
    
    /// <summary>
    /// Moves into a frozen ally's square when the ally may act, tying both to the same delay; when
    /// the ally is still mid-action, the bot waits until the ally's next action turn.
    /// </summary>
    private bool PushToFrozen()
    {
        if (tmap.ownBots == 0)
        {
            return false;
        }
        Pos pushPos = tmap.FindTarget(Entity.frozenOwn, true, false);
        if (pushPos.IsValid())
        {
            NanoBot target = map.CorpseOrBotIn(pushPos);
            if (target.IsFrozen() && !target.IsHero())
            {
                if (target.nextActionAt <= map.turn)
                {
                    MoveTo(pushPos);
                    SetDragDelays(target, true);
                    // The frozen ally glides to its new square on the same timing as the pusher.
                    target.arriveToTargetAt = target.nextActionAt;
                }
                else
                {
                    nextActionAt = target.nextActionAt;
                }
                RemoveDrag();
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Same as PushToFrozen but for a draggable corpse blocking the way.
    /// </summary>
    private bool PushToCorpse()
    {
        if (tmap.corpses == 0)
        {
            return false;
        }
        Pos pushPos = tmap.FindTarget(Entity.draggableCorpse, true, false);
        if (pushPos.IsValid())
        {
            NanoBot target = map.CorpseOrBotIn(pushPos);
            if (target.nextActionAt <= map.turn)
            {
                MoveTo(pushPos);
                SetDragDelays(target, true);
            }
            else
            {
                nextActionAt = target.nextActionAt;
            }
            RemoveDrag();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drags corpses home: next to the home footprint the bot hands in its dragged corpse, or an
    /// adjacent one, and removes it; elsewhere it swaps places with a corpse, leaving it in the
    /// square just left and linking the pair. Returns true when that used the action.
    /// </summary>
    private bool DragCorpse()
    {
        if (tmap.corpses == 0 || home.IsDestroyed())
        {
            RemoveDrag();
            return false;
        }
        Pos corpsePosToTake = Pos.outOfField;
        if (dragLinked != null)
        {
            corpsePosToTake = dragLinked.pos;
        }
        // Within one square of the home footprint on both axes; home at x 10 with xExtra 1 accepts
        // x from 8 to 12.
        if (Mathf.Abs(this.pos.x - home.pos.x) <= home.xExtra + 1)
        {
            if (Mathf.Abs(this.pos.y - home.pos.y) <= home.yExtra + 1)
            {
                Pos cp = corpsePosToTake;
                if (!cp.IsValid())
                {
                    cp = tmap.FindTarget(Entity.corpse, false, false);
                }
                if (cp.IsValid())
                {
                    nextActionAt += MoveDelay(false, true);
                    home.GetCorpse(this);
                    RemoveDrag();
                    NanoBot bc = map.CorpseOrBotIn(cp);
                    bc.Remove();
                    return true;
                }
            }
        }

        // Find a corpse to drag around, possibly a new one
        if (!corpsePosToTake.IsValid())
        {
            corpsePosToTake = tmap.FindTarget(Entity.draggableCorpse, true, true, true);
        }
        if (!corpsePosToTake.IsValid())
        {
            RemoveDrag();
            return false;
        }
        NanoBot corpse = map.CorpseOrBotIn(corpsePosToTake);
        if (corpse == null)
        {
            RemoveDrag(); // should not happen for a position found by tmap.FindTarget
            return false;
        }
        // A corpse that is still in its death animation cannot be moved yet, so the bot waits
        // until the corpse's next action turn.
        bool waitingStill = false; // when for instance just killed bot is a target for a bot
        if (corpse.nextActionAt <= map.turn)
        {
            Pos bestSpot = tmap.FindTarget(Entity.none, true, true);
            if (bestSpot.IsValid())
            {
                Pos oldPos = pos;
                // The bot steps first and the corpse then takes the bot's old square, so the pair
                // never clash on one square.
                MoveTo(bestSpot, true);
                corpse.MoveTo(oldPos);
                SetDragDelays(corpse, true);
                SetDrag(corpse);
                return true;
            }
        }
        else
        {
            waitingStill = true;
        }
        if (waitingStill)
        {
            nextActionAt = corpse.nextActionAt;
            visual.DoNothing();
            return true;
        }
        RemoveDrag();
        return false;
    }

    /// <summary>
    /// Keeps a bot and the unit it moves in step: when the bot dragged, both get its drag-slowed
    /// turn; otherwise the unit leaves the bot's current turn plus a drag step, while the bot takes
    /// a plain step.
    /// </summary>
    private void SetDragDelays(NanoBot corpse, bool selfDragged)
    {
        if (selfDragged)
        {
            nextActionAt += MoveDelay(didDiagonalMove, true);
            corpse.nextActionAt = nextActionAt; // was delayed also; otherwise runs after here first alone
        }
        else
        {
            corpse.nextActionAt = nextActionAt; // corpse moves first so posses no collision even if same speed
            nextActionAt += MoveDelay(didDiagonalMove, false);
            corpse.nextActionAt += MoveDelay(didDiagonalMove, true); 
        }
    }
    
    /// <summary>
    /// Scales the base step time: 4 turns straight becomes about 5.66 diagonal; dragging multiplies
    /// by Config's drag factor and divides by the drag speed hack; rage applies its own factor
    /// last.
    /// </summary>
    private float MoveDelay(bool diagonal, bool drag)
    {
        float delay = moveDelay;
        if (diagonal)
        {
            delay *= multiplierForDiagonalMove;
        }
        if (drag)
        {
            delay *= Config.Map.multiplierForDrag;
            delay /= controller.HackMultiplier(HackEffect.bot_drag_speed);
        }
        if (IsRaged(map.turn))
        {
            delay *= Config.Map.rageMoveDelayMultiplierForAllBots;
        }
        return delay;
    }

    // Updates map and other controls
    private bool MoveTo(Pos targetPos, bool dragging = false)
    {
        // Returns false without any change for the current square or an invalid one.
        if (targetPos != pos && targetPos.IsValid())
        {
            origin = pos;
            pos = targetPos;
            if (GameMap.useHeroes && IsBot())
            {
                if (IsHero())
                {
                    heroTargeting.HeroMovedTo(this.pos, map.turn);
                }
                map.BotMovedTo(this);
            }
            ResetDecay();
            SetGraphics(false);
            if (IsBot())
            {
                lastMoveDir = Pos.GetDir(pos.x - origin.x, pos.y - origin.y);
                if (dragging)
                {
                    visual.DoDrag(lastMoveDir);
                }
                else
                {
                    visual.DoMove(lastMoveDir);
                }
            }
            // The map's reply tells whether the move crushed something, which OpenMove turns into
            // an extra delay.
            crushedWhenMoving = map.MoveNonStructure(this, origin, pos, IsHero());
            // Only bots record diagonal steps, since only bots pay the diagonal factor through
            // their own MoveDelay.
            didDiagonalMove = origin.IsDiagonal(targetPos) && IsBot();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Places the unit directly, without move timing, visuals of a step, or a map occupancy update.
    /// </summary>
    public void SetTo(Pos pos, bool forced = false)
    {
        this.pos = pos;
        SetGraphics(forced);
        ResetDecay();
    }

    /// <summary>
    /// A hero attacks unless avoiding, keeps away from the origin of its range grid when the grid
    /// is not limited, then moves; failing all that it starts evading blockers and waits two turns.
    /// </summary>
    private void DoHeroAction(int turn)
    {
        bool avoid = heroTargeting.IsAvoiding(turn);
        if (!avoid && HeroAttack(turn))
        {
            return;
        }
        if (!avoid && (!usedRangeGrid.Limited()))
        {
            int limit = model.GoCloseToBuildings() ? Config.Map.heroToBuildingCloserRangeLimit : Config.Map.heroToBuildingLongerRangeLimit;
            int rangeToTower = this.pos.SquaredRangeTo(usedRangeGrid.origin);
            // Within two thirds of the limit the hero starts evading; between that and the limit
            // it holds three turns. With limit 90, a squared range under 60 evades and 60 to 89
            // waits.
            if (rangeToTower < limit)
            {
                if (rangeToTower < (limit * 2) / 3)
                {
                    heroTargeting.EvadeEnemies(turn + Config.Map.heroAvoidBuildingTimeInTurns);
                    avoid = true;
                    if (NanoMeta.debugLogging)
                    {
                        Debug.Log("... HERO " + model.btype + " avoiding too close building");
                    }
                }
                else
                {
                    nextActionAt = turn + 3;
                    visual.DoNothing();
                    return;
                }
            }
        }
        if (DoHeroMove(avoid))
        {
            return;
        }
        if (!avoid)
        {
            heroTargeting.EvadeEnemies(turn + Config.Map.heroAvoidBlockerTimeInTurns);
        }
        nextActionAt = turn + 2; // Minimal move delta with one speed hack level, otherwise hard to enter a dog/bot line
        visual.DoNothing();
        map.BotMovedTo(this);
    }

    private bool DoHeroMove(bool avoid)
    {
        return OpenMove(tmap.FindTarget(Entity.bigMove, true, false, avoid));
    }

    // Hero in reload after an attack or special attack
    private bool Reloading(int turn)
    {
        return reloadDone > turn;
    }

    /// <summary>
    /// Chooses how CheckAsTarget ranks candidates: group and freeze prefer heroes and crowded
    /// targets, converter skips heroes, corpses prefers corpse piles, and rage looks for own-side
    /// crowds.
    /// </summary>
    private enum TargetType
    {
        group, freeze, converter, corpses, rage
    }

    /// <summary>
    /// Updates the running best target with one candidate, counting opponents within squared range
    /// 9 into nextEnemyBots for every candidate passed in. Ties left by the rule for the type go to
    /// the candidate nearer on the hero's aggro grid.
    /// </summary>
    private void CheckAsTarget(NanoBot bc, int srange, TargetType ttype, ref NanoBot target, ref float targetRange, ref int nextEnemyBots)
    {
        if (srange < 9)
        {
            if (bc.isEnemy != this.isEnemy)
            {
                nextEnemyBots++;
            }
        }
        if (map.IsOut(bc.pos)) // Due to tumbling
        {
            return;
        }
        if (bc.IsHero() && ttype == TargetType.converter) // No converting heroes
        {
            return;
        }
        if (target == null)
        {
            target = bc;
            return;
        }
        if (ttype == TargetType.group || ttype == TargetType.freeze)
        {
            // For freeze, EMP-immune heroes lose their priority and are ranked like plain bots.
            if (bc.IsHero() && !(ttype == TargetType.freeze && bc.model.IsImmuneToEMP()))
            {
                if (target == null || (!target.IsHero()))
                {
                    target = bc;
                    return;
                }
            }
            else if (target.IsHero())
            {
                // ignore standard bot targeting hero in group/freeze targeting
                return;
            }
            // More own bots around a candidate means a bigger cluster hit by the attack.
            if (target.tmap.ownBots < bc.tmap.ownBots)
            {
                target = bc;
                return;
            }
            if (target.tmap.ownBots > bc.tmap.ownBots)
            { // keep current
                return;
            }
        }
        if (ttype == TargetType.rage)
        {
            // Own bots count double when opponents are also near; on a tie the candidate whose
            // squared range is closest to 64, eight squares away, wins.
            if (bc.tmap.ownBots > 0)
            {
                int targetBots = target.tmap.ownBots;
                if (target.tmap.opponentBots > 0)
                {
                    targetBots *= 2;
                }
                int newBots = bc.tmap.ownBots;
                if (bc.tmap.opponentBots > 0)
                {
                    newBots *= 2;
                }
                if (newBots > targetBots)
                {
                    target = bc;
                    return;
                }
                else if (newBots == targetBots)
                {
                    int targetSrange = pos.SquaredRangeTo(target.pos);
                    int targetDiff = Mathf.Abs(64 - targetSrange);
                    int newDiff = Mathf.Abs(64 - srange);
                    if (newDiff < targetDiff)
                    {
                        target = bc;
                        return;
                    }
                }
            }
        }
        else if (ttype == TargetType.corpses)
        {
            if (bc.tmap.corpses > target.tmap.corpses)
            {
                target = bc;
                return;
            }
            else if (bc.tmap.corpses < target.tmap.corpses)
            { // keep current
                return;
            }
        }
        RangeGrid aggroGrid = heroTargeting.aggroGrid;
        if (aggroGrid != null && aggroGrid.RangeIn(bc.pos) < aggroGrid.RangeIn(target.pos))
        {
            target = bc;
        }
    }

    // Criterias for immediate decisions
    private bool TargetPlayerBase(int maxRange, int minRange = 0)
    {
        // True when the player's home lies between minRange and maxRange squares;
        // TargetPlayerBase(11, 7) accepts squared ranges 49 to 121.
        int srange = pos.SquaredRangeTo(map.player.home.pos);
        return srange <= maxRange * maxRange && srange >= minRange * minRange;
    }


    /// <summary>
    /// Searches candidate bots either over the whole bot list for radii above 6 or square by square
    /// in a window; group, freeze, converter and corpses look at the player's side from an enemy,
    /// rage at its own side. Corpse targeting takes bots of either side.
    /// </summary>
    private NanoBot FindTarget(int maxGridRange, float maxSquared, TargetType ttype, out int enemiesNextToMe, float minSquaredRange = 0f)
    {
        NanoBot target = null;
        float range = 0;
        enemiesNextToMe = 0;
        bool wantTeam = (!isEnemy);
        if (ttype == TargetType.rage)
        {
            wantTeam = isEnemy;
        }

        if (maxGridRange > 6)
        {
            for (int i = 0; i < map.nanoBots.Length; i++)
            {
                NanoBot bc = map.nanoBots[i];
                if (bc == null || (!bc.IsBot()) || (!(ttype == TargetType.corpses || bc.isEnemy == wantTeam)))
                {
                    continue;
                }
                int sdist = pos.SquaredRangeTo(bc.pos);
                if (sdist > maxSquared || sdist < minSquaredRange)
                {
                    continue;
                }
                CheckAsTarget(bc, sdist, ttype, ref target, ref range, ref enemiesNextToMe);
            }
        }
        else
        {
            // A radius of 2 scans the 24 squares around the unit, skipping its own.
            for (int iy = -maxGridRange; iy <= maxGridRange; iy++)
            {
                for (int ix = -maxGridRange; ix <= maxGridRange; ix++)
                {
                    if (iy == 0 && ix == 0)
                    {
                        continue;
                    }
                    int sdist = ix * ix + iy * iy;
                    if (maxSquared > 0 && sdist > maxSquared)
                    {
                        continue;
                    }
                    if (sdist < minSquaredRange)
                    {
                        continue;
                    }
                    Pos cp = new Pos(pos.x + ix, pos.y + iy);
                    NanoBot bc = map.CorpseOrBotIn(cp);
                    if (bc == null || (!bc.IsBot()) || (!(ttype == TargetType.corpses || bc.isEnemy == wantTeam)))
                    {
                        continue;
                    }
                    CheckAsTarget(bc, sdist, ttype, ref target, ref range, ref enemiesNextToMe);
                }
            }
        }
        return target;
    }
    
    /// <summary>
    /// Enemy heroes fire a ready special first; otherwise the hero picks a normal target within its
    /// attack range. Returning true ends the hero's action for this turn.
    /// </summary>
    private bool HeroAttack(int turn)
    {
        if (isEnemy && IsSpecialReady() && TriggerEnemySpecialAttack())
        {
            return true;
        }

        float heroSquares;
        int dangerCount;
        int gridRange = Mathf.Max(2, Mathf.CeilToInt(model.HeroAttackRange(isEnemy, out heroSquares))); // search radius in full squares
        NanoBot.TargetType ttype = model.DoNotTargetHeroes() ? NanoBot.TargetType.converter : NanoBot.TargetType.group;
        NanoBot target = FindTarget(gridRange, heroSquares, ttype, out dangerCount);
        if (target == null)
        {
            return false;
        }
        // While reloading with enemies close, evasive heroes flee and others hold still; with none
        // close, only evasive heroes hold. Both re-check next turn, as nextActionAt is not moved
        // here.
        if (Reloading(turn))
        {
            if (dangerCount > 0)
            {
                if (model.AvoidCloseEnemies())
                {
                    heroTargeting.EvadeEnemies(turn + Config.Map.heroAvoidTimeInTurns);
                    return DoHeroMove(true);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return model.AvoidCloseEnemies();
            }
        }

        StartBusy();
        if (NanoMeta.debugLogging)
        {
            Debug.Log("XXX HERO at " + this.pos + " attack " + target.pos);
        }
        visual.heroVisual.StartNormalAttack(target.pos);
        fighting = true;
        // The visual carries out the attack, while the hero stays busy until EndBusy and cannot
        // start another attack until the reload ends.
        reloadDone = turn + turnsToAttack;
        map.BotMovedTo(this);
        return true;
    }

    // For enemies
    private bool TriggerEnemySpecialAttack()
    {
        int dangerCount; 
        NanoBot target;

        if (model.btype == NanoBotModel.Type.killer)
        {
            if (TargetPlayerBase(9))
            {
                return map.DoEnemyHeroSpecialAttack(this, map.player.home.pos);
            }
            else
            {
                target = FindTarget(9, 81, NanoBot.TargetType.group, out dangerCount);
                if (target != null)
                {
                    // Besides hero targets, a crowd of more than 3 is hit only when
                    // PlayerHeroWithin reports no player hero for 121.
                    if (target.IsHero() || (target.tmap.ownBots > 3 && (!map.PlayerHeroWithin(pos, 121))))
                    {
                        return map.DoEnemyHeroSpecialAttack(this, target.pos);
                    }
                }
            }
        }
        else if (model.btype == NanoBotModel.Type.killer_b)
        {
            if (TargetPlayerBase(8))
            {
                return map.DoEnemyHeroSpecialAttack(this, map.player.home.pos);
            }
            else
            {
                target = FindTarget(7, 49, NanoBot.TargetType.group, out dangerCount);
                if (target != null)
                {
                    if (target.IsHero() || (target.tmap.ownBots > 3 && (!map.PlayerHeroWithin(pos, 100))))
                    { 
                        return map.DoEnemyHeroSpecialAttack(this, target.pos);
                    }
                }
            }
        }
        else if (model.btype == NanoBotModel.Type.killer_c)
        {
            if (TargetPlayerBase(11, 7))
            {
                return map.DoEnemyHeroSpecialAttack(this, map.player.home.pos);
            }
            else
            {
                // The minimum squared range of 64 keeps killer_c from firing at targets right next
                // to it.
                target = FindTarget(10, 100, NanoBot.TargetType.group, out dangerCount, 64);
                if (target != null)
                {
                    if (target.IsHero() || (target.tmap.ownBots > 3))
                    {
                        return map.DoEnemyHeroSpecialAttack(this, target.pos);
                    }
                }
            }
        }
        else if (model.btype == NanoBotModel.Type.tank)
        {
            target = FindTarget(10, 100, NanoBot.TargetType.freeze, out dangerCount);
            if (target != null)
            {
                // dangerCount counts opponents within squared range 9 of this hero, so more than 5
                // means it is crowded.
                if (target.IsHero() || dangerCount > 5 || (target.tmap.ownBots > 4))
                {
                    return map.DoEnemyHeroSpecialAttack(this, target.pos);
                }
            }
        }
        else if (model.btype == NanoBotModel.Type.tank_b)
        {
            if (TargetPlayerBase(20, 10))
            {
                return map.DoEnemyHeroSpecialAttack(this, map.player.home.pos);
            }
            else
            {
                target = FindTarget(20, 400, NanoBot.TargetType.group, out dangerCount, 100);
                if (target != null)
                {
                    if (target.IsHero() || dangerCount > 5 || map.player.botCount > 20)
                    {
                        return map.DoEnemyHeroSpecialAttack(this, target.pos);
                    }
                }
            }
        }
        else if (model.btype == NanoBotModel.Type.tank_c)
        {
            if (TargetPlayerBase(10, 6))
            {
                return map.DoEnemyHeroSpecialAttack(this, map.player.home.pos);
            }
            else
            {
                target = FindTarget(10, 100, NanoBot.TargetType.group, out dangerCount, 36);
                if (target != null)
                {
                    // Fires when the target's own bots outnumber the opponents near it by more
                    // than 4.
                    if (target.IsHero() || target.tmap.ownBots - target.tmap.opponentBots > 4)
                    {
                        return map.DoEnemyHeroSpecialAttack(this, target.pos);
                    }
                }
            }
        }
        else if (model.btype == NanoBotModel.Type.harvester)
        {
            // Only with more than 10 corpses on the board does the harvester look for a spot with
            // more than 2 corpses and fewer than 2 opponents nearby.
            if (map.CorpsesOnBoard() > 10)
            {
                target = FindTarget(20, 400, NanoBot.TargetType.corpses, out dangerCount);
                if (target != null)
                {
                    if (NanoMeta.debugLogging)
                    {
                        Debug.Log(">> Found forge target in " + target.pos + ", has " + target.tmap.corpses + " corpses next to it, and we have enemies next: " + dangerCount);
                    }
                    if (target.tmap.corpses > 2 && dangerCount < 2)
                    {
                        return map.DoEnemyHeroSpecialAttack(this, target.pos);
                    }
                }
            }
        }
        else if (model.btype == NanoBotModel.Type.harvester_b)
        {
            // Rage targets this hero's own side, at squared range 4 to 324, needing more than 4
            // own bots near the target.
            target = FindTarget(18, 324, NanoBot.TargetType.rage, out dangerCount, 4);
            if (target != null)
            {
                if (target.tmap.ownBots > 4 && dangerCount < 2)
                {
                    if (NanoMeta.debugLogging)
                    {
                        Debug.Log(">>> Found heavy forge in " + target.pos + ", has " + target.tmap.ownBots + " own bots next to it");
                    }
                    return map.DoEnemyHeroSpecialAttack(this, target.pos);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Called when a special starts; specialUseTimes goes -1 or 0 to 1, then 2, 3 and so on.
    /// </summary>
    public void DoSpecialAttack()
    {
        StartBusy();
        turnHeroSpecialUsed = map.turn;
        specialUseTimes = Mathf.Max(specialUseTimes + 1, 1);
    }

    // Busy ignored while frozen
    public void StartBusy()
    {
        busy = true;
        turnBusyStarted = map.turn;
        if (NanoMeta.debugLogging)
        {
            Debug.Log("--- Bot " + model.btype + " started busy turn " + map.turn);
        }
    }

    public void EndBusy()
    {
        busy = false;
        if (NanoMeta.debugLogging)
        {
            Debug.Log("--- Bot " + model.btype + " ends busy turn " + map.turn);
        }
    }

    private int SpecialCooldown()
    {
        // The model gets whether the unit spawned mid-game; before the first use the
        // elite_first_cooldown hack reduces the cooldown.
        int cooldown = model.HeroSpecialCooldown(isEnemy, (specialUseTimes < 0));
        if (specialUseTimes < 1)
        {
            cooldown = PUtils.RoundToInt(cooldown * controller.HackReducer(HackEffect.elite_first_cooldown));
        }
        return cooldown;
    }
    
    public bool IsSpecialReady()
    {
        if (hpLeft <= 0f) // note: just out of bounds checking
        {
            return false;
        }
        int cooldown = SpecialCooldown();
        if (isEnemy)
        {
            // Enemy cooldowns are further scaled by a multiplier that depends on the map turn.
            cooldown = (int)(cooldown * Config.Map.EnemyHeroCooldownMultiplier(map.turn));
        }
        return map.turn >= turnHeroSpecialUsed + cooldown;
    }
    
    public float SpecialCooldownLeftPercent()
    {
        float cooldown = SpecialCooldown();
        // 1 right after use, falling to 0 as the cooldown runs out.
        return 1 - Mathf.Clamp01((map.turn - turnHeroSpecialUsed) / cooldown);
    }

    public float SpecialCooldownLeftSeconds()
    {
        float cooldown = SpecialCooldown();
        return Mathf.Max(0f, (cooldown - (map.turn - turnHeroSpecialUsed)) / GameMap.TURNS_PER_SECOND_FLOAT);
    }

    
    public float SpecialEffectLeft()
    {
        // 1 right after a special fades to 0 over its effect duration; models with no duration
        // always give 0.
        float effectTime = model.HeroSpecialEffectDuration(isEnemy) * GameMap.TURNS_PER_SECOND_FLOAT;
        if (effectTime > 0f)
        {
            return 1 - Mathf.Clamp01((map.turn - turnHeroSpecialUsed) / effectTime);
        }
        return 0f;
    }

    public bool IsHero()
    {
        // Needs hero targeting set, heroes enabled on the map and a live bot type, so a dying hero
        // already counts as no hero.
        return (heroTargeting != null && GameMap.useHeroes && IsBot());
    }
    
    public bool OtherHeroCloseTo(Pos pos) // Used for position calculations
    {
        return map.OtherHeroCloseTo(this, pos);
    }
}
