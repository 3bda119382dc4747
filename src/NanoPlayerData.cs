/*
 * Holds one player's whole meta-game state and keeps it consistent: currencies, energy timers, map
 * progress, the six-slot merchant, daily missions, warp runs and lifetime statistics. Most
 * gameplay events arrive as method calls that change fields and set shouldSerialize, while static
 * registries such as NanoBotModel, NanoPart, NanoWorld, Achievement and TitanMission hold the rest
 * of the progress. Three ledgers are kept: cash must equal cashGained minus cashSpent, tokens must
 * equal acquired plus rewarded plus bought minus spent, and tnl is updated step by step to match
 * what CalcTnl computes from scratch. SerializeTo checks all three before writing, and
 * DeserializeFrom calls DoReset first and then restores the state, converting older save versions
 * as it reads them.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class NanoPlayerData
{
    /// <summary>
    /// Map number that JumpToMidgame sets as the open frontier and adds to mapsWon.
    /// </summary>
    public static readonly int MIDGAME_MAPNO = 17;

    /// <summary>
    /// Highest campaign map the player may play; WinMap can move it one past NanoWorld.lastMapNo
    /// after the final map, which is why LastMapToPlay clamps it.
    /// </summary>
    public int lastOpenMapNo { get; private set; }

    public int cash { get; private set; }

    public int tokens { get; private set; }

    public int playerLevel { get; private set; }

    public int playerLastLevel { get; private set; }

    public int playerXp { get; private set; }

    public int tokensAcquiredIngame { get; private set; }

    public int tokensBought { get; private set; }

    public int tokensBoughtAsDaily { get; private set; }

    public int tokensRewarded { get; private set; }

    public int tokensSpent { get; private set; }

    public int cashSpent { get; private set; }

    public int warpsOpened { get; private set; }

    public int warpBestResult { get; private set; }

    /// <summary>
    /// Tokens bought and not yet spent; BoughtTokens adds to it and UseTokens reduces it, never
    /// below zero, so analytics can tell whether a spend touched purchased tokens.
    /// </summary>
    public int justBoughtTokens = 0;

    public string gameVersionWhenCreated { get; private set; }

    public int serverTsWhenCreated { get; private set; }

    public int longestActivityGap { get; private set; }

    public int totalStarmapStars { get; private set; }

    public bool usedTokensForCash = false;

    /// <summary>
    /// Kept equal to cash + cashSpent: SetCash derives it, and AwardCash and UseCash move both
    /// sides by the same amount; SerializePlayerData logs a mismatch.
    /// </summary>
    private int cashGained = 0;

    /// <summary>
    /// Running checksum kept in step with CalcTnl: every token, daily-drill or bot-level change
    /// adjusts it by the same weight CalcTnl uses, and SerializeTo recomputes it and compares.
    /// </summary>
    private int tnl = 0;

    private int mapsWon = 0;

    private int mapsLost = 0;

    private int mapsAborted = 0;

    private int mapsFarmed = 0;

    public int pvpAttacksWon = 0;

    public int pvpAttacksLost = 0;

    public int pvpDefensesWon = 0;

    public int pvpDefensesLost = 0;

    public int pvpSeasonsClaimed = 0;

    public int titanMissionsFinished = 0;

    public int titanMissionsDiscarded = 0;

    public int titanMissionsTimerSkipped = 0;

    public int dailyMissionsClaimed = 0;

    private int debugDayJumpsDone = 0;

    private int debugTokensGained = 0;

    private int timePlayed = 0;

    /// <summary>
    /// Unscaled Unity time at which the current session began; GetTimePlayed adds the session
    /// length to the saved timePlayed.
    /// </summary>
    private float timeAtStart;

    public List<Merchandise> merchandise { get; private set; }

    /// <summary>
    /// Server timestamp of the current merchant batch; zero means no batch yet and makes
    /// RefreshMerchandise rebuild at once.
    /// </summary>
    public int merchantRefreshedAt { get; private set; }

    public int energy { get; private set; }

    /// <summary>
    /// Server timestamp from which the next energy point is counted; zero means no timer is
    /// running.
    /// </summary>
    private int energyReplenishStartedAt = 0;

    public int pvpEnergy { get; private set; }

    private int pvpEnergyReplenishStartedAt = 0;

    public int warpCurrentMapNo;

    public int warpMapsWonThisTime = 0;

    public int warpShardsGained = 0;

    public int warpClosedAt = 0;

    public int warpLives = 0;

    public int warpRewardClaimedUntil = 0;

    public int warpShardsFullTotal = 0;

    public ItemsInUse activeItems { get; private set; }

    public bool freshMerchandise = false;

    /// <summary>
    /// Lazily created permutation of the six filler offer types, reshuffled on each refresh so
    /// filler slots come in random order.
    /// </summary>
    private int[] randomMerchandise = null;

    public int pvpRank;

    public int pvpTrophies;

    public string lastPvpPoolScored;

    /// <summary>
    /// Kept as raw JSON because it is only stored and written back unchanged by this class.
    /// </summary>
    public Boomlagoon.JSON.JSONArray lastPvpMapIdsUsed { get; private set; }

    public string pvpDefenseMapId;

    public int hacksExpireAt = 0;

    public List<string> claimedHacks;

    public int lastKnownGuildLevel;

    public int heroBotSlots = 0;

    public NanoBotModel justUnlockedBot = null;

    public List<MissionProgress> openDailyMissions = new List<MissionProgress>(3);

    /// <summary>
    /// Server timestamp up to which daily mission slots have been accounted for;
    /// RefreshDailyMissions advances it one recreate period per slot.
    /// </summary>
    private int lastDailyCreatedAt = 0;

    /// <summary>
    /// Server timestamp of the last daily token claim; a claim is allowed again once a new UTC day
    /// has begun after it.
    /// </summary>
    private int lastHandledDailyTs = 0;

    private string lastRateAppBundle;

    /// <summary>
    /// mapsWon at the start of the current bundle; ShouldRate compares wins against it.
    /// </summary>
    private int winsAtStartOfBundle = 0;

    private int[] dropCounters = null; // two pairs of ints: drops counted and rare drops given

    public List<TokenMod> tokenMods { get; private set; }

    /// <summary>
    /// Signature shared by the Parse* methods so IterateData can feed each key/value pair of a JSON
    /// sub-object to one of them.
    /// </summary>
    private delegate void ParseDelegate(string key, JSONValue value, int version);

    /// <summary>
    /// Record of one token change with the balance after it, kept in tokenMods for reporting;
    /// Serialize marks a record as sent.
    /// </summary>
    public class TokenMod
    {
        public int mod;

        public int total;

        public string reason;

        public bool sent;

        public TokenMod(int mod, int total, string reason)
        {
            this.mod = mod;
            this.total = total;
            this.reason = reason;
            this.sent = false;
        }

        /// <summary>
        /// Turns the record into a JSON object and flags it as sent, so the same instance reports
        /// sent = true from then on even if the JSON is never used.
        /// </summary>
        public JSONObject Serialize()
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject.Add("amount", this.mod);
            jsonObject.Add("total", this.total);
            jsonObject.Add("reason", this.reason);
            this.sent = true;
            return jsonObject;
        }
    }

    public bool shouldSerialize = false;

    /// <summary>
    /// Allocates the collections only; game values stay at their defaults until DoReset or
    /// DeserializeFrom runs.
    /// </summary>
    public NanoPlayerData()
    {
        this.merchandise = new List<Merchandise>(6);
        this.activeItems = new ItemsInUse(null);
        this.claimedHacks = new List<string>();
        this.tokenMods = new List<TokenMod>();
    }

    public float NextChestProgress()
    {
        return 0f;
    }

    /// <summary>
    /// Setting cash directly breaks the cash ledger, so cashGained is derived again to make cash
    /// equal gained minus spent.
    /// </summary>
    private void SetCash(int amount)
    {
        this.cash = amount;
        this.cashGained = this.cash + this.cashSpent;
    }

    /// <summary>
    /// Restores a brand-new player: counters to zero, currencies and energy to config starting
    /// values, and every static progress registry reset. cashSpent is cleared before SetCash so the
    /// derived cashGained equals the initial cash. dropCounters is allocated here, so GetNextDrop
    /// needs DoReset or DeserializeFrom to have run first. CalcTnl runs after tokens and bots are
    /// reset so the checksum starts from the fresh state.
    /// </summary>
    public void DoReset()
    {
        this.timeAtStart = Time.unscaledTime;
        this.timePlayed = 0;
        this.gameVersionWhenCreated = NanoMeta.instance.fullVersionString;
        this.serverTsWhenCreated = NanoMeta.instance.ServerTimeNow();
        this.longestActivityGap = 0;
        this.playerLevel = this.playerLastLevel = 1;
        this.playerXp = 0;
        this.cashSpent = 0;
        // Goes through SetCash so cashGained becomes initial cash plus zero spent.
        this.SetCash(Config.MetaBalance.initialCash);
        this.tokens = Config.MetaBalance.initialTokens;
        // Starting tokens count as acquired in game, so the token ledger balances from the first
        // moment.
        this.tokensAcquiredIngame = Config.MetaBalance.initialTokens;
        this.tokensBought = 0;
        this.tokensBoughtAsDaily = 0;
        this.tokensRewarded = 0;
        this.tokensSpent = 0;
        this.tokenMods.Clear();
        this.dailyMissionsClaimed = 0;
        this.justBoughtTokens = 0;
        this.heroBotSlots = 0;
        this.debugTokensGained = 0;
        this.debugDayJumpsDone = 0;
        this.mapsWon = 0;
        this.mapsLost = 0;
        this.mapsAborted = 0;
        this.mapsFarmed = 0;
        this.warpsOpened = 0;
        this.warpBestResult = 0;
        this.pvpAttacksWon = 0;
        this.pvpAttacksLost = 0;
        this.pvpDefensesLost = 0;
        this.pvpDefensesWon = 0;
        this.pvpSeasonsClaimed = 0;
        this.titanMissionsFinished = 0;
        this.titanMissionsTimerSkipped = 0;
        this.titanMissionsDiscarded = 0;
        this.lastRateAppBundle = string.Empty;
        this.winsAtStartOfBundle = 0;
        this.warpCurrentMapNo = 0;
        this.warpShardsGained = 0;
        this.warpMapsWonThisTime = 0;
        this.warpClosedAt = 0;
        this.warpLives = 0;
        this.warpShardsFullTotal = 0;
        LootChest.Reset();
        Achievement.ResetProgress();
        TitanMission.ClearAllMissions();
        this.energy = Config.MetaBalance.maxEnergy;
        this.energyReplenishStartedAt = 0;
        this.pvpEnergy = Config.Multiplayer.maxPvpEnergy;
        this.pvpEnergyReplenishStartedAt = 0;
        this.pvpRank = 1;
        this.pvpTrophies = Config.Multiplayer.startTrophies;
        this.lastPvpPoolScored = string.Empty;
        this.lastPvpMapIdsUsed = new JSONArray();
        this.pvpDefenseMapId = string.Empty;
        this.lastKnownGuildLevel = 1;
        Alliance.Reset();
        this.claimedHacks.Clear();
        this.hacksExpireAt = 0;
        this.openDailyMissions.Clear();
        this.lastDailyCreatedAt = 0;
        this.lastOpenMapNo = 1;
        this.totalStarmapStars = 0;
        // Four counters, two for low-gear rare drops and two for high-gear ones; see GetNextDrop.
        this.dropCounters = new int[4];
        NanoWorld.ResetProgress();
        NanoBotModel.ResetAll();
        NanoPart.DoReset();
        AllianceWindow.instance.Reset();
        this.merchandise.Clear();
        this.merchantRefreshedAt = 0;
        this.freshMerchandise = false;
        this.ClearSelectedItems();
        this.CalcTnl();
        // Cleared last because the setters above do not touch it; a fresh player has nothing
        // unsaved yet.
        this.shouldSerialize = false;
    }

    public void ClearSelectedItems()
    {
        this.activeItems.Clear(false);
    }

    public bool HasMaxEnergy()
    {
        return this.energy >= Config.MetaBalance.maxEnergy;
    }

    public bool HasMaxPvpEnergy()
    {
        return this.pvpEnergy >= Config.Multiplayer.maxPvpEnergy;
    }

    public bool OutOfEnergy()
    {
        return this.energy <= 0;
    }

    /// <summary>
    /// Brings energy up to date before spending, so points regenerated since the last check count
    /// toward the spend. With zero energy nothing changes.
    /// </summary>
    public void UseEnergy(int serverTs)
    {
        this.UpdateEnergies(serverTs);
        if (this.energy > 0)
        {
            // The timer starts anew on a spend from full, as one left from before the cap was
            // reached is stale. Later spends must not reset it, or partial progress toward the
            // next point would be lost.
            if (this.HasMaxEnergy())
            {
                this.energyReplenishStartedAt = serverTs;
            }
            this.energy--;
        }
    }

    /// <summary>
    /// Mirrors UseEnergy for the PvP pool, with the same rule about restarting the timer only when
    /// spending from full.
    /// </summary>
    public void UsePvpEnergy(int serverTs)
    {
        this.UpdateEnergies(serverTs);
        if (this.pvpEnergy > 0)
        {
            if (this.HasMaxPvpEnergy())
            {
                this.pvpEnergyReplenishStartedAt = serverTs;
            }
            this.pvpEnergy--;
        }
    }

    /// <summary>
    /// Applies time-based regeneration to both pools; a serverTs of zero leaves both untouched
    /// because UpdateAnyEnergy needs a known server time.
    /// </summary>
    public void UpdateEnergies(int serverTs)
    {
        this.energy = this.UpdateAnyEnergy(serverTs, this.energy, ref this.energyReplenishStartedAt, Config.MetaBalance.secondsToReplenishEnergy, Config.MetaBalance.maxEnergy);
        this.pvpEnergy = this.UpdateAnyEnergy(serverTs, this.pvpEnergy, ref this.pvpEnergyReplenishStartedAt, Config.Multiplayer.secondsToReplenishPvpEnergy, Config.Multiplayer.maxPvpEnergy);
    }

    /// <summary>
    /// Adds one point per whole refresh period elapsed and moves the timer start forward by the
    /// same amount, so leftover partial time carries over. Example with max 5 and period 600:
    /// energy 3, start 1000, now 2300 gives 4 at 1600, then 5 at 2200, and the loop ends because
    /// 100 &lt; 600. With now 2900 the third pass finds energy at max, so start becomes 0. A zero
    /// start starts the timer now instead of counting from zero.
    /// </summary>
    private int UpdateAnyEnergy(int serverTs, int energy, ref int replenishStart, int refreshFreq, int max)
    {
        if (energy < max && serverTs > 0)
        {
            if (replenishStart == 0)
            {
                replenishStart = serverTs;
            }
            while (serverTs - replenishStart >= refreshFreq)
            {
                // Reaching the cap clears the timer so the next spend starts a fresh period. If
                // the cap is reached exactly as the loop condition fails, the timer is left
                // running; SecondsToNext* ignores it and the next spend from full restarts it.
                if (energy == max)
                {
                    replenishStart = 0;
                    break;
                }
                replenishStart += refreshFreq;
                energy++;
            }
        }
        return energy;
    }

    /// <summary>
    /// Seconds left until the next point, counted from the timer as UpdateEnergies last left it;
    /// example start 2200, period 600, now 2300 gives 500. Returns zero when full, when server time
    /// is unknown or when no timer runs.
    /// </summary>
    public int SecondsToNextEnergyPoint(int serverTs)
    {
        if (this.HasMaxEnergy() || serverTs == 0 || this.energyReplenishStartedAt <= 0)
        {
            return 0;
        }
        return this.energyReplenishStartedAt + Config.MetaBalance.secondsToReplenishEnergy - serverTs;
    }

    /// <summary>
    /// PvP counterpart of SecondsToNextEnergyPoint with the same zero cases.
    /// </summary>
    public int SecondsToNextPvpEnergyPoint(int serverTs)
    {
        if (this.HasMaxPvpEnergy() || serverTs == 0 || this.pvpEnergyReplenishStartedAt <= 0)
        {
            return 0;
        }
        return this.pvpEnergyReplenishStartedAt + Config.Multiplayer.secondsToReplenishPvpEnergy - serverTs;
    }

    /// <summary>
    /// The tutorial lasts as long as the world at index 1 is not open, so daily missions and the
    /// merchant wait until that world opens.
    /// </summary>
    public bool InTutorial()
    {
        return !NanoWorld.worlds[1].IsOpen();
    }

    public void AfterFirstTutorial()
    {
        if (NanoMeta.debugLogging)
        {
            Debug.Log("### unlocks after first tutorial map...");
        }
    }

    /// <summary>
    /// Unlocks the killer hero the first time and puts it into the active items; justUnlockedBot is
    /// cleared again so the usual unlock handling is not shown for this scripted unlock. Returns
    /// false without changes if the killer already has a level.
    /// </summary>
    public bool TutorialHeroAppear()
    {
        NanoBotModel killer = NanoBotModel.Find(NanoBotModel.Type.killer);
        if (killer.level < 1)
        {
            this.HeroUnlocked(killer);
            this.justUnlockedBot = null;
            this.activeItems.Add(killer);
            return true;
        }
        Debug.Log("Killer already on level " + killer.level);
        return false;
    }

    /// <summary>
    /// Sets up everything the tutorial held back: starting daily missions, a forced merchant batch,
    /// full energy and bot flags. lastDailyCreatedAt is stamped now so the next daily slot is a
    /// full period away.
    /// </summary>
    public void AfterTutorial()
    {
        this.TutorialHeroAppear();
        MetaMission.CreateInitialDailyMissions(this.openDailyMissions);
        int now = NanoMeta.instance.ServerTimeNow();
        this.lastDailyCreatedAt = now;
        this.RefreshMerchandise(now, true);
        this.FillEnergyToMax();
        this.UpdateBotFlags();
    }

    /// <summary>
    /// Sets the creation time only if it was never set, so a known creation time is never replaced.
    /// </summary>
    public void RefreshTimeCreated(int ts)
    {
        if (this.serverTsWhenCreated == 0)
        {
            this.serverTsWhenCreated = ts;
        }
    }

    /// <summary>
    /// Keeps the largest gap reported so far; shorter gaps are ignored.
    /// </summary>
    public void UpdateGap(int gap)
    {
        if (gap > this.longestActivityGap)
        {
            if (NanoMeta.debugLogging)
            {
                Debug.Log(string.Concat(new object[] { "New gap ", gap, " is longer than old ", this.longestActivityGap }));
            }
            this.longestActivityGap = gap;
        }
    }

    /// <summary>
    /// Cheated results count as wins; a result matching none of the known constants changes no
    /// counter.
    /// </summary>
    public void UpdatePlayCounters(string result)
    {
        if (result == PlayRecord.RESULT_WON)
        {
            this.mapsWon++;
        }
        else if (result == PlayRecord.RESULT_FAIL)
        {
            this.mapsLost++;
        }
        else if (result == PlayRecord.RESULT_ABORT)
        {
            this.mapsAborted++;
        }
        else if (result == PlayRecord.RESULT_CHEATED)
        {
            this.mapsWon++;
        }
        else if (result == PlayRecord.RESULT_FARMED)
        {
            this.mapsFarmed++;
        }
    }

    /// <summary>
    /// Adds one piece and unlocks the hero once pieces reach piecesNeeded; later pieces call
    /// HeroUnlocked again, which only repeats its bookkeeping because the level check skips a
    /// second unlock.
    /// </summary>
    public void AwardHeroPiece(NanoBotModel nb)
    {
        nb.pieces++;
        if (nb.pieces >= nb.piecesNeeded)
        {
            this.HeroUnlocked(nb);
        }
    }

    /// <summary>
    /// Only a bot below level 1 is unlocked and raises tnl, matching the bot level CalcTnl adds.
    /// Hero slots follow the number of unlocked elites, capped by the in-game hero limit. Any
    /// merchant offer of pieces for this bot is marked sold out, since the bot no longer needs
    /// pieces.
    /// </summary>
    public void HeroUnlocked(NanoBotModel bot)
    {
        if (bot.level < 1)
        {
            this.tnl++;
            bot.Unlock();
            this.SetLevelAndXp();
        }
        // Clamp keeps the slot count between zero and Config.Map.maxPlayerIngameHeroes whatever
        // UnlockedElites returns.
        this.heroBotSlots = Mathf.Clamp(NanoBotModel.UnlockedElites(), 0, Config.Map.maxPlayerIngameHeroes);
        bot.isJustUnlocked = true;
        AnalyticsHub.TrackUnlockEvent(AnalyticsHub.UNLOCK_TYPE_XP, bot.btype.ToString(), 1);
        this.justUnlockedBot = bot;
        for (int i = 0; i < this.merchandise.Count; i++)
        {
            Merchandise merchandise = this.merchandise[i];
            if (merchandise.left > 0 && merchandise.itype == Merchandise.Type.botPiece && merchandise.id == (int)bot.btype)
            {
                merchandise.left = 0;
            }
        }
        this.shouldSerialize = true;
    }

    /// <summary>
    /// Decides whether a new batch is due, then rebuilds all six slots. During the tutorial the
    /// timestamp is zeroed so the first check afterwards forces a batch. A forced batch is stamped
    /// now. Otherwise, if more than two periods have passed, the stamp snaps to the latest period
    /// boundary: with period 3600, stamp 2000 and now 10000 the stamp becomes 7200. Within two
    /// periods it moves forward one period at a time: stamp 6000 becomes 9600.
    /// </summary>
    public void RefreshMerchandise(int now, bool forcedRightNow)
    {
        bool refresh = false;
        if (this.InTutorial())
        {
            this.merchantRefreshedAt = 0;
            return;
        }
        // An incomplete shelf or a missing timestamp always forces a rebuild, whatever the caller
        // passed.
        if (this.merchandise.Count < 6 || this.merchantRefreshedAt == 0)
        {
            forcedRightNow = true;
        }
        if (forcedRightNow)
        {
            this.merchantRefreshedAt = now;
            refresh = true;
        }
        else
        {
            int freq = Config.MetaBalance.shopRefreshFrequency;
            if (this.merchantRefreshedAt < now - freq * 2)
            {
                this.merchantRefreshedAt = now / freq * freq;
                refresh = true;
            }
            else
            {
                while (this.merchantRefreshedAt <= now - freq)
                {
                    this.merchantRefreshedAt += freq;
                    refresh = true;
                }
            }
        }
        if (refresh)
        {
            this.merchandise.Clear();
            // The first two slots are the video-ad offer and the ticket offer, priced by player
            // level.
            this.merchandise.Add(Merchandise.VideoAdMerchandise(this.PlayerLevel()));
            this.merchandise.Add(Merchandise.TicketMerchandise(Config.MetaBalance.TicketsSold(this.PlayerLevel())));
            // Counts bot-piece offers; it starts at one, and the caps below are checked against
            // this count.
            int botPieces = 1;
            if (NanoBotModel.tank.level == 0)
            {
                this.merchandise.Add(Merchandise.BotPieceMerchandise(NanoBotModel.tank, false, false));
                botPieces++;
            }
            else if (NanoBotModel.harvester.level == 0)
            {
                this.merchandise.Add(Merchandise.BotPieceMerchandise(NanoBotModel.harvester, false, false));
                botPieces++;
            }
            // Index of the slot that gets the discount; every add below compares it with
            // merchandise.Count, so the discount lands on whichever offer is appended at that
            // index, or on none.
            int discountIdx = PUtils.Rnd(PUtils.Rnd(this.merchandise.Count, this.merchandise.Count + 1), 5);
            // Pieces still missing that no chest, titan mission or current offer has claimed;
            // piece offers need some left.
            int allocatable = this.BotPiecesAllocatable();
            // token titan offer
            if (allocatable > 0 && Random.value < Config.MetaBalance.chanceOfTokenTitanPieces)
            {
                NanoBotModel tokenBot = NanoBotModel.RandomBotPiece(botPieces, 99);
                if (tokenBot != null)
                {
                    this.merchandise.Add(Merchandise.BotPieceMerchandise(tokenBot, discountIdx == this.merchandise.Count, true));
                    botPieces++;
                }
            }
            // cash titan offer, (if token not filled) && chances (or if no token titan) && allocatable > already allocated
            if (botPieces < 3 && allocatable > botPieces - 2) 
            {
                if (botPieces < 2 || Random.value < Config.MetaBalance.chanceOfCashTitanPieces)
                {
                    NanoBotModel cashBot = NanoBotModel.RandomBotPiece(botPieces, 99);
                    if (cashBot != null)
                    {
                        this.merchandise.Add(Merchandise.BotPieceMerchandise(cashBot, discountIdx == this.merchandise.Count, false));
                    }
                }
            }
            // ascertain order of other offers
            if (this.randomMerchandise == null)
            {
                this.randomMerchandise = new int[6];
                for (int i = 0; i < 6; i++) this.randomMerchandise[i] = i;
            }
            // Each filler call below appends exactly one offer, and at least two slots are already
            // filled, so at most four shuffled entries are used.
            PUtils.Shuffle(this.randomMerchandise);
            // add to fill up
            int idx = 0;
            int maxHero = NanoBotModel.HighestLevelElite(false);
            while (this.merchandise.Count < 6)
            {
                this.AddPartMerchandise(this.randomMerchandise[idx++], discountIdx, maxHero);
            }
            this.shouldSerialize = true;
            this.freshMerchandise = true;
        }
    }

    /// <summary>
    /// Appends one filler offer of the given type. Type 0 is a metal crate worth
    /// (LimitedPlayerLevel / 2 + roll) * 500; at limited level 6 that is (3 + roll) * 500. Types 2
    /// and 4 try to sell gear and fall back to a type 1 part if the gear is below the minimum level
    /// to sell. Any other type sells a single drop part of that type.
    /// </summary>
    private void AddPartMerchandise(int itemIdx, int discountIdx, int maxHero)
    {
        if (itemIdx == 0) // metal crate
        {
            this.merchandise.Add(Merchandise.MetalMerchandise(
                ((LimitedPlayerLevel() / 2) + PUtils.Rnd(2, 10)) * 500,
                MaxBotLevel(), discountIdx == this.merchandise.Count));
            return;
        }
        int numItems;
        int npart;
        if (itemIdx == 2 || itemIdx == 4)
        {
            // Passing null skips the model-specific search and goes straight to random elites.
            npart = RandomNeededGear(null);
            if (npart == 0)
            {
                // Up to ten random elites are tried for one still below its gear-allowed maximum,
                // and gear for its next level is offered.
                for (int fails = 0; fails < 10; fails++)
                {
                    NanoBotModel anyBot = NanoBotModel.GetRandomUnlockedElite(true);
                    int maxLvl = anyBot.MaxLevelWithGear();
                    if (anyBot.level < maxLvl)
                    {
                        npart = NanoPart.RandomGearPart(anyBot.level + 1); break;
                    }
                }
                if (npart == 0)
                {
                    // Last resort: gear one level above the best elite, capped at the maximum bot
                    // level.
                    npart = NanoPart.RandomGearPart(Mathf.Min(maxHero + 1, Config.MetaBalance.maxBotLevel));
                }
            }
            if (NanoPart.GearLevel(npart) < Config.MetaBalance.minGearLevelToSell)
            {
                itemIdx = 1;
            }
            else
            {
                this.merchandise.Add(Merchandise.GearMerchandise(npart, discountIdx == this.merchandise.Count));
                return;
            }
        }
        int itype = itemIdx;
        int maxH = NanoBotModel.HighestLevelElite(true);
        // Type 5 parts are replaced by type 3 until some elite reaches level 4.
        if (maxH < 4 && itype == 5)
        {
            itype = 3;
        }
        numItems = 1;
        npart = NanoPart.RandomDropPart(itype);
        this.merchandise.Add(Merchandise.PartMerchandise(npart, numItems,
            discountIdx == this.merchandise.Count, MaxBotLevel(), false));
    }

    /// <summary>
    /// True if any offer is a part with this id, so RandomNeededGear can avoid duplicate offers.
    /// </summary>
    private bool HasGearInMerchandise(int gno)
    {
        int count = 0;
        for (int i = 0; i < this.merchandise.Count; i++)
        {
            Merchandise merchandise = this.merchandise[i];
            if (merchandise.itype == Merchandise.Type.part && merchandise.id == gno)
            {
                count++;
            }
        }
        return count > 0;
    }

    /// <summary>
    /// Picks gear a hero still needs that is not already offered: up to ten draws from the given
    /// model if it is real, then up to ten draws from random unlocked elites. Returns zero when
    /// every draw was already on the shelf.
    /// </summary>
    private int RandomNeededGear(NanoBotModel model)
    {
        if (model != null && model.IsReal())
        {
            for (int i = 0; i < 10; i++)
            {
                int gno = model.RandomNeededGear();
                if (!this.HasGearInMerchandise(gno))
                {
                    return gno;
                }
            }
        }
        for (int i = 0; i < 10; i++)
        {
            model = NanoBotModel.GetRandomUnlockedElite(true);
            int gno = model.RandomNeededGear();
            if (!this.HasGearInMerchandise(gno))
            {
                return gno;
            }
        }
        return 0;
    }

    /// <summary>
    /// Seconds until the next batch; when the batch is already due it refreshes at once, sets
    /// refreshed, and returns the time until the batch after. Unknown server time (zero) gives zero
    /// and no refresh.
    /// </summary>
    public int SecondsToNextMerchandiseBatch(int now, out bool refreshed)
    {
        refreshed = false;
        if (now > 0)
        {
            int seconds = this.merchantRefreshedAt + Config.MetaBalance.shopRefreshFrequency - now;
            if (seconds < 1)
            {
                this.RefreshMerchandise(now, false);
                refreshed = true;
                seconds = this.merchantRefreshedAt + Config.MetaBalance.shopRefreshFrequency - now;
            }
            return seconds;
        }
        return 0;
    }

    /// <summary>
    /// Refreshes first so the answer reflects the current batch; only offers with stock left count.
    /// </summary>
    public bool PartSoldByMerchant(int now, int partId)
    {
        this.RefreshMerchandise(now, false);
        for (int i = 0; i < this.merchandise.Count; i++)
        {
            Merchandise merchandise = this.merchandise[i];
            if (merchandise.itype == Merchandise.Type.part && merchandise.id == partId && merchandise.left > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same check as PartSoldByMerchant for bot-piece offers of the given model type.
    /// </summary>
    public bool BotPieceSoldByMerchant(int now, NanoBotModel model)
    {
        this.RefreshMerchandise(now, false);
        for (int i = 0; i < this.merchandise.Count; i++)
        {
            Merchandise merchandise = this.merchandise[i];
            if (merchandise.itype == Merchandise.Type.botPiece && merchandise.id == (int)model.btype && (merchandise.left > 0))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts piece offers still in stock; sold-out offers do not reserve pieces.
    /// </summary>
    public int BotPiecesSoldByMerchant()
    {
        int count = 0;
        for (int i = 0; i < this.merchandise.Count; i++)
        {
            Merchandise merchandise = this.merchandise[i];
            if (merchandise.itype == Merchandise.Type.botPiece && merchandise.left > 0)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Example: 10 missing pieces, an open chest holding a blueprint, 2 blueprint titan missions
    /// and 1 piece offer in stock leaves 10 - 1 - 2 - 1 = 6.
    /// </summary>
    public int BotPiecesAllocatable() // allocatable means not reserved for chests, titan missions or the merchant
    {
        int missing = NanoBotModel.TotalMissingPieces();
        if (LootChest.HasOpen() && LootChest.opened.hasBlueprint)
        {
            missing--;
        }
        return missing - TitanMission.BlueprintMissions() - this.BotPiecesSoldByMerchant();
    }

    public bool CanBuyMoreTickets()
    {
        // More tickets may be sold while the player holds no more than the reserve limit for their
        // level.
        return NanoPart.PartCount(NanoPart.Core.farm_ticket) <= Config.MetaBalance.TicketReserveLimitForSellingMore(this.playerLevel);
    }

    /// <summary>
    /// With ignoreLimit the reserve limit is skipped, but the merchant must still have ticket
    /// stock.
    /// </summary>
    public bool TicketsToGet(int now, bool ignoreLimit)
    {
        return (ignoreLimit || this.CanBuyMoreTickets())
            && this.PartSoldByMerchant(now, (int)NanoPart.Core.farm_ticket);
    }

    /// <summary>
    /// Rolls a rare or common drop for the map, steering the rare rate toward the configured
    /// chance. Counters 0 and 1 track drops counted and rares given for gear level up to 4,
    /// counters 2 and 3 for higher gear. With chance 0.1 after 100 drops the expected count is 10:
    /// 3 rares given triples the chance (below 5), 7 doubles it (below 8), 13 halves it (above 12),
    /// 16 cuts it to 0.3 times (above 15), and 9 leaves it as it is.
    /// </summary>
    public int GetNextDrop(int mapNo)
    {
        int rareDrop = NanoPart.RareDrop(mapNo);
        float chance = NanoPart.RareDropChance(mapNo);
        int dix = NanoPart.GearLevel(rareDrop) > 4 ? 2 : 0;
        int dropsCounted = this.dropCounters[dix];
        int rareDropsGiven = this.dropCounters[dix+1];
        if (rareDropsGiven < chance * dropsCounted * 0.5f)
        {
            chance *= 3f;
        }
        else if (rareDropsGiven < chance * dropsCounted * 0.8f)
        {
            chance *= 2f;
        }
        else if (rareDropsGiven > chance * dropsCounted * 1.5f)
        {
            chance *= 0.3f;
        }
        else if (rareDropsGiven > chance * dropsCounted * 1.2f)
        {
            chance *= 0.5f;
        }
        if (Random.value < chance)
        {
            this.dropCounters[dix + 1]++;
        }
        else
        {
            rareDrop = NanoPart.CommonDrop(mapNo);
        }
        // Maps with no rare chance do not count, so they cannot skew the ratio for maps that have
        // one.
        if (chance > 0f)
        {
            this.dropCounters[dix]++;
        }
        if (NanoMeta.debugLogging)
        {
            Debug.Log(string.Format(".. drops after: {0}/{1}  {2}/{3}", dropCounters[0], dropCounters[1], dropCounters[2], dropCounters[3]));
        }
        return rareDrop;
    }

    /// <summary>
    /// Rounds down to the start of the UTC day; 100000 becomes 86400.
    /// </summary>
    private int StartOfDay(int ts)
    {
        return ts / 86400 * 86400;
    }

    public bool MissionsLocked()
    {
        return this.InTutorial();
    }

    /// <summary>
    /// Adds one mission per elapsed recreate period, at most maxOpen, or up to maxOpen when
    /// forcedFill is set. Example with period 3600 and max 3: last 0 and now 10000 gives 2 periods,
    /// so 2 missions are added if room exists and last becomes 7200. Periods are consumed even when
    /// the list is full, so a full list does not build up missions for later. Unknown server time
    /// or the tutorial returns false.
    /// </summary>
    public bool RefreshDailyMissions(int serverTs, bool forcedFill = false)
    {
        if (serverTs == 0 || this.MissionsLocked())
        {
            return false;
        }
        bool added = false;
        int maxOpen = Config.MetaBalance.maxOpenDailyMissions;
        int toCreate = Mathf.Clamp((serverTs - this.lastDailyCreatedAt) / Config.MetaBalance.dailyMissionsRecreateTime, 0, maxOpen);
        if (forcedFill)
        {
            toCreate = maxOpen;
        }
        while (toCreate-- > 0)
        {
            if (this.openDailyMissions.Count < Config.MetaBalance.maxOpenDailyMissions)
            {
                MetaMission.AddDailyMission(this, this.openDailyMissions, this.lastOpenMapNo);
                added = true;
            }
            this.lastDailyCreatedAt += Config.MetaBalance.dailyMissionsRecreateTime;
        }
        // Clamps the timer back to now when a forced fill moved it into the future or the list is
        // full, so the next slot is a full period away.
        if (this.lastDailyCreatedAt > serverTs || this.openDailyMissions.Count == Config.MetaBalance.maxOpenDailyMissions)
        {
            this.lastDailyCreatedAt = serverTs;
        }
        if (added)
        {
            this.shouldSerialize = true;
        }
        return added;
    }

    /// <summary>
    /// When the list was full its timer was being held at the present, so it restarts now and the
    /// freed slot refills one full period after the discard.
    /// </summary>
    public void DiscardMission(int serverTs, MissionProgress mp)
    {
        if (this.openDailyMissions.Count >= Config.MetaBalance.maxOpenDailyMissions)
        {
            this.lastDailyCreatedAt = serverTs;
        }
        AnalyticsHub.TrackMetaEvent(AnalyticsHub.EVENT_DISCARD_MISSION, mp.mission.mtype.ToString());
        PUtils.PopAny(this.openDailyMissions, mp);
        if (NanoMeta.debugLogging)
        {
            Debug.Log("Discarded mission");
        }
        this.shouldSerialize = true;
    }

    /// <summary>
    /// Clamped to between zero and one period, so an overdue slot shows zero and a timer in the
    /// future never shows more than a period.
    /// </summary>
    public int SecondsToNextDaily(int serverTs)
    {
        return Mathf.Clamp(this.lastDailyCreatedAt + Config.MetaBalance.dailyMissionsRecreateTime - serverTs, 0, Config.MetaBalance.dailyMissionsRecreateTime);
    }

    /// <summary>
    /// Removes claimed missions and marks the rest as seen; the index only advances when nothing
    /// was removed, so no entry is skipped.
    /// </summary>
    private void CleanMissionList(List<MissionProgress> mlist)
    {
        int i = 0;
        while (i < mlist.Count)
        {
            MissionProgress missionProgress = mlist[i];
            if (missionProgress.state == MissionProgress.State.claimed)
            {
                mlist.RemoveAt(i);
            }
            else
            {
                missionProgress.MarkAsSeen();
                i++;
            }
        }
    }

    public void CleanClaimedMissions()
    {
        this.CleanMissionList(this.openDailyMissions);
    }

    /// <summary>
    /// FulfilledMissions is called before states are read, and its count is discarded.
    /// </summary>
    public int FreshMissions()
    {
        int count = 0;
        this.FulfilledMissions();
        for (int i = 0; i < this.openDailyMissions.Count; i++)
        {
            if (this.openDailyMissions[i].state == MissionProgress.State.fresh)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts daily missions fulfilled plus achievements fulfilled but not claimed, so one number
    /// covers both.
    /// </summary>
    public int FulfilledMissions()
    {
        int count = 0;
        for (int i = 0; i < this.openDailyMissions.Count; i++)
        {
            if (this.openDailyMissions[i].Fulfilled(true))
            {
                count++;
            }
        }
        count += Achievement.FulfilledButNotClaimed();
        return count;
    }

    /// <summary>
    /// The evolved bot gains a level, so tnl rises by one to match CalcTnl, and the player level is
    /// derived again from the bots.
    /// </summary>
    public void BotEvolved(NanoBotModel model)
    {
        AnalyticsHub.TrackUnlockEvent(AnalyticsHub.UNLOCK_TYPE_XP, model.btype.ToString(), model.level);
        this.tnl++;
        this.SetLevelAndXp();
        this.shouldSerialize = true;
    }

    /// <summary>
    /// Equipment affects the bot-derived player level, so level and XP are recomputed.
    /// </summary>
    public void PartEquipped()
    {
        this.SetLevelAndXp();
        this.shouldSerialize = true;
    }

    public void MerchantItemBought()
    {
        Achievement.MerchantItemBought();
        this.shouldSerialize = true;
    }

    public void BonusBuildingDestroyed()
    {
        for (int i = 0; i < this.openDailyMissions.Count; i++)
        {
            this.openDailyMissions[i].BonusBuildingDestroyed();
        }
    }

    public void HeroUsedInBattle(NanoBotModel model, bool wasWin)
    {
        for (int i = 0; i < this.openDailyMissions.Count; i++)
        {
            this.openDailyMissions[i].HeroUsed(model, wasWin);
        }
    }

    public bool MustSelectToActive()
    {
        return this.MustSelectBots();
    }

    /// <summary>
    /// True when the active items have room for another hero under the current slot count.
    /// </summary>
    private bool MustSelectBots()
    {
        return this.activeItems.CanAddBotModel(this.MaxBotModelsInUse());
    }

    /// <summary>
    /// Stops at the first model, basic included, that needs an alert or has meta equips.
    /// </summary>
    public bool InventoryHiliteNeeded()
    {
        int maxLevel = this.MaxBotLevel();
        for (int i = NanoBotModel.FIRST_BASIC; i < NanoBotModel.models.Length; i++)
        {
            NanoBotModel model = NanoBotModel.models[i];
            if (model.NeedAlert(maxLevel) || model.metaEquips > 0)
            {
                return true;
            }
        }
        return false;
    }

    public void UpdateBotFlags()
    {
        for (int i = NanoBotModel.FIRST_BASIC; i < NanoBotModel.models.Length; i++)
        {
            NanoBotModel model = NanoBotModel.models[i];
            model.UpdateFlags();
        }
    }

    /// <summary>
    /// Hero slots come from HeroUnlocked or the save, clamped to the in-game hero limit.
    /// </summary>
    public int MaxBotModelsInUse()
    {
        return this.heroBotSlots;
    }

    /// <summary>
    /// Clamps the frontier to the last existing map, because it may sit one past the end; if no map
    /// is found, map 1 is used after an error log.
    /// </summary>
    public NanoLevelMap LastMapToPlay()
    {
        NanoLevelMap map = NanoWorld.FindMapByNo(Mathf.Min(this.lastOpenMapNo, NanoWorld.lastMapNo));
        if (map == null)
        {
            Debug.LogError(">> Cannot find map of lastOpenMapNo " + this.lastOpenMapNo);
            map = NanoWorld.FindMapByNo(1);
        }
        if (NanoMeta.debugLogging)
        {
            Debug.Log("Setting last map to play to " + map.no);
        }
        return map;
    }

    /// <summary>
    /// A next world is offered only once the frontier map is the last in its world, has at least
    /// one star, and the star total meets the next world's requirement.
    /// </summary>
    public NanoWorld WorldToUnlock()
    {
        NanoLevelMap map = NanoWorld.FindMapByNo(this.lastOpenMapNo);
        if (map != null && map.IsLast() && map.stars > 0)
        {
            NanoWorld nextWorld = map.world.Next();
            if (nextWorld != null && nextWorld.starsNeededToUnlock <= this.totalStarmapStars)
            {
                return nextWorld;
            }
        }
        return null;
    }

    /// <summary>
    /// A negative nextOpenMapIndex marks a world not yet opened; setting it to zero makes a
    /// repeated call find nothing to do, so the reward is paid once.
    /// </summary>
    public void UnlockNewWorld(int now)
    {
        NanoWorld world = this.WorldToUnlock();
        if (world != null && world.nextOpenMapIndex < 0)
        {
            this.UnlockMap(world.FirstMapNo());
            world.nextOpenMapIndex = 0;
            this.AwardWorldUnlockedReward(world, now);
        }
    }

    /// <summary>
    /// Opening world number 1 also ends the tutorial by running AfterTutorial.
    /// </summary>
    private void AwardWorldUnlockedReward(NanoWorld world, int now)
    {
        int reward = Config.MetaBalance.CashFromWorldUnlock(world.no);
        this.AwardCash(reward, AnalyticsHub.GAIN_UNLOCK_WORLD);
        AnalyticsHub.TrackUnlockEvent(AnalyticsHub.UNLOCK_TYPE_WORLD, world.worldId, world.no);
        if (world.no == 1)
        {
            this.AfterTutorial();
        }
        this.shouldSerialize = true;
    }

    /// <summary>
    /// Three paths. Multiplayer wins only set a flag. Warp wins add shards scaled by run length and
    /// stars, update the best result, and choose the next warp map. Campaign wins add newly earned
    /// stars to the total (training maps excepted) and advance the frontier. Daily missions see
    /// every win, with newStars zero outside the campaign path.
    /// </summary>
    public void WinMap(NanoWorld activeWorld, NanoLevelMap activeMap, int stars, bool warpWin)
    {
        int newStars = 0;
        bool multiplayer = false;
        if (activeMap.IsMultiplayer())
        {
            multiplayer = true;
        }
        else if (warpWin)
        {
            int shards = Config.MetaBalance.WarpShardsFromWin(this.warpMapsWonThisTime, stars);
            this.warpShardsGained += shards;
            this.warpShardsFullTotal += shards;
            this.warpBestResult = Mathf.Max(this.warpBestResult, this.warpShardsGained);
            Achievement.WarpShardsGained(this.warpShardsGained);
            this.warpMapsWonThisTime++;
            // The next warp map depends on the current one, wins this run, campaign progress and
            // best result.
            this.warpCurrentMapNo = Config.MetaBalance.WarpMapToPlay(this.warpCurrentMapNo, this.warpMapsWonThisTime, this.lastOpenMapNo, this.warpBestResult);
        }
        else
        {
            if (this.lastOpenMapNo == 1)
            {
                this.AfterFirstTutorial();
            }
            int oldStars = activeMap.stars;
            if (activeMap.UpdateStars(stars))
            {
                // Only improvement counts: 2 stars before and 3 now adds 1 to the total.
                newStars = stars - oldStars;
                if (!activeMap.IsTraining())
                {
                    this.totalStarmapStars += newStars;
                }
            }
            // Replaying an older map never moves the frontier. The very last map moves it one past
            // the end; the last map of any other world leaves it for UnlockNewWorld.
            if (activeMap.no == this.lastOpenMapNo)
            {
                if (this.lastOpenMapNo == NanoWorld.lastMapNo)
                {
                    this.lastOpenMapNo++;
                }
                else if (!activeMap.IsLast())
                {
                    this.UnlockMap(this.lastOpenMapNo + 1);
                }
            }
        }
        for (int i = 0; i < this.openDailyMissions.Count; i++)
        {
            this.openDailyMissions[i].MapWon(stars, newStars, warpWin, multiplayer);
        }
    }

    /// <summary>
    /// Only moves the frontier forward, so a lower number is ignored.
    /// </summary>
    private void UnlockMap(int no)
    {
        if (no > this.lastOpenMapNo)
        {
            this.lastOpenMapNo = no;
            NanoLevelMap map = NanoWorld.FindMapByNo(this.lastOpenMapNo);
            if (map != null)
            {
                AnalyticsHub.TrackUnlockEvent(AnalyticsHub.UNLOCK_TYPE_MAP, map.mapId, map.no);
            }
        }
    }

    /// <summary>
    /// Available once a warp has ever been opened, or once the last map of the world at index 1 has
    /// stars.
    /// </summary>
    public bool WarpZoneAvailableAtAll()
    {
        return this.warpsOpened > 0 || PUtils.Last(NanoWorld.worlds[1].maps).stars > 0;
    }

    public bool WarpOpen()
    {
        return this.warpCurrentMapNo > 0;
    }

    /// <summary>
    /// With unknown time (zero) the full closed time is shown. Example: closed at 1000, closed time
    /// 3600, now 2000 leaves 2600 seconds; past the end it is zero.
    /// </summary>
    public int SecondsToWarpOpen(int now)
    {
        if (now == 0)
        {
            return Config.MetaBalance.warpClosedTime;
        }
        return Mathf.Max(this.warpClosedAt + Config.MetaBalance.warpClosedTime - now, 0);
    }

    /// <summary>
    /// True when the warp zone has been unlocked, no run is open and the cooldown has ended.
    /// </summary>
    public bool ReturnBecauseWarp(int now)
    {
        return this.WarpZoneAvailableAtAll() && !this.WarpOpen() && this.SecondsToWarpOpen(now) == 0;
    }

    /// <summary>
    /// Starts a run from zero wins and full lives; the first map is chosen as if no map had been
    /// won yet.
    /// </summary>
    public void OpenWarp()
    {
        this.warpCurrentMapNo = Config.MetaBalance.WarpMapToPlay(0, 0, this.lastOpenMapNo, this.warpBestResult);
        this.warpShardsGained = 0;
        this.warpMapsWonThisTime = 0;
        this.warpLives = Config.MetaBalance.warpMaxLives;
        this.warpsOpened++;
        NanoBotModel.InitAllForWarp();
        this.shouldSerialize = true;
    }

    /// <summary>
    /// Results are reported only if a run was active, but the closing time is always stamped, which
    /// restarts the cooldown.
    /// </summary>
    public void CloseWarp(int now)
    {
        this.warpClosedAt = now;
        if (this.warpCurrentMapNo > 0)
        {
            AnalyticsHub.TrackWarpEnd(this.warpMapsWonThisTime, this.warpShardsGained, this.warpCurrentMapNo, this.warpLives, NanoBotModel.ElitesUsableInWarp());
            CloudHub.instance.ReportWarpResult(this.warpShardsGained);
        }
        this.warpCurrentMapNo = 0;
        this.warpMapsWonThisTime = 0;
        this.warpShardsGained = 0;
        this.warpLives = 0;
        this.shouldSerialize = true;
    }

    public bool CanPlayMoreWarp()
    {
        return this.WarpOpen() && this.warpLives > 0;
    }

    /// <summary>
    /// Balance rises for each active hero that cannot enter the warp and falls for each benched
    /// hero that can. True when at least one active hero is unusable and enough usable ones sit on
    /// the bench: 1 unusable active and 2 usable benched gives -1, so true; 2 unusable and 1 usable
    /// gives 1, so false. The loop starts after FIRST_BASIC and so skips the basic model.
    /// </summary>
    public bool ShouldChangeActiveWarpHeroes()
    {
        int unusable = 0;
        int balance = 0;
        NanoBotModel[] heroes = this.activeItems.HeroesAsArray();
        for (int i = NanoBotModel.FIRST_BASIC + 1; i < NanoBotModel.models.Length; i++)
        {
            NanoBotModel model = NanoBotModel.models[i];
            if (PUtils.Contains(heroes, model))
            {
                if (!model.CanBeUsedInWarp())
                {
                    unusable++;
                    balance++;
                }
            }
            else if (model.CanBeUsedInWarp())
            {
                balance--;
            }
        }
        return unusable > 0 && balance <= 0;
    }

    /// <summary>
    /// Missions only count enemies killed early: with a 30-second limit and 10 turns per second,
    /// kills up to turn 300 count.
    /// </summary>
    public void BotKilled(bool isEnemy, bool isHero, int turn)
    {
        Achievement.BotKilled(isEnemy);
        if (isEnemy && turn <= Config.MetaBalance.killMissionSecondLimit * GameMap.TURNS_PER_SECOND)
        {
            for (int i = 0; i < this.openDailyMissions.Count; i++)
            {
                this.openDailyMissions[i].EnemyBotKilled(isHero);
            }
        }
    }

    /// <summary>
    /// Claimable once per UTC day and only while a daily token part is held; unknown time gives
    /// false.
    /// </summary>
    public bool HasDailyTokensToClaim(int now)
    {
        bool result = false;
        if (now > 0)
        {
            int dayStart = this.StartOfDay(now);
            if (this.lastHandledDailyTs < dayStart && NanoPart.PartCount(NanoPart.Core.daily_tokens) > 0)
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Using one daily part lowers tnl by the 8 CalcTnl counts per part; AwardTokens then adds its
    /// own share.
    /// </summary>
    public void ClaimDailyTokens(int now)
    {
        if (this.HasDailyTokensToClaim(now))
        {
            NanoPart.UsePart(NanoPart.Core.daily_tokens, 1);
            this.tnl -= 8;
            int amount = Config.MetaBalance.tokensFromDailyTokenChest;
            this.lastHandledDailyTs = now;
            this.AwardTokens(amount, AnalyticsHub.GAIN_DAILY_CHEST);
        }
    }

    /// <summary>
    /// Only amounts from 1 to 9998 are applied; anything else is ignored without a log. tnl gains 3
    /// per token, matching CalcTnl. An empty analytics key skips both tracking and the TokenMod
    /// record.
    /// </summary>
    public void AwardTokens(int tokensGained, string analyticsKey)
    {
        if (tokensGained > 0 && tokensGained < 9999)
        {
            this.tokens += tokensGained;
            this.tokensAcquiredIngame += tokensGained;
            this.tnl += tokensGained * 3;
            this.shouldSerialize = true;
            if (!string.IsNullOrEmpty(analyticsKey))
            {
                AnalyticsHub.TrackTokenGain(analyticsKey, tokensGained);
                this.tokenMods.Add(new TokenMod(tokensGained, this.tokens, analyticsKey));
            }
            if (NanoMeta.debugLogging)
            {
                Debug.Log("Awarded " + tokensGained + " tokens");
            }
        }
    }

    /// <summary>
    /// Bought tokens feed the same ledger as awarded ones but are also added to justBoughtTokens
    /// for UseTokens.
    /// </summary>
    public void BoughtTokens(int tokensGained)
    {
        if (tokensGained > 0 && tokensGained < 9999)
        {
            this.tokens += tokensGained;
            this.tokensBought += tokensGained;
            this.justBoughtTokens += tokensGained;
            this.tnl += tokensGained * 3;
            this.shouldSerialize = true;
            AnalyticsHub.TrackTokenGain(AnalyticsHub.GAIN_SHOPPED, tokensGained);
            this.tokenMods.Add(new TokenMod(tokensGained, this.tokens, AnalyticsHub.GAIN_SHOPPED));
        }
    }

    /// <summary>
    /// Drills are stored as parts, 8 tnl each as in CalcTnl; tokensBoughtAsDaily records their
    /// token value, and the TokenMod has amount zero because tokens only change when a drill is
    /// claimed.
    /// </summary>
    public void BoughtDaily(int days)
    {
        NanoPart.AddPart(NanoPart.Core.daily_tokens, days);
        this.tnl += days * 8;
        this.tokensBoughtAsDaily += days * Config.MetaBalance.tokensFromDailyTokenChest;
        this.tokenMods.Add(new TokenMod(0, this.tokens, "Bought " + days + " crystal drills"));
        this.shouldSerialize = true;
    }

    /// <summary>
    /// Checks tokens == acquired + rewarded + bought - spent, logs the parts and marks an oddity on
    /// mismatch; DeserializeFrom uses the result to rebuild the balance.
    /// </summary>
    private bool TMatch()
    {
        if (this.tokens != this.tokensAcquiredIngame + this.tokensRewarded + this.tokensBought - this.tokensSpent)
        {
            Debug.LogError("Token mismatch found");
            Debug.LogWarning(string.Concat(new object[] {
                "Tokens do not match: ",
                this.tokens,
                " ! ",
                this.tokensAcquiredIngame,
                "+",
                this.tokensBought,
                "+",
                this.tokensRewarded,
                "-",
                this.tokensSpent
            }));
            NanoMeta.MarkOddity(true);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fails without changes if the balance is short. tnl drops by one per token: minus 3 for the
    /// balance and plus 2 for tokensSpent, as in CalcTnl. Example: justBoughtTokens 5 and a spend
    /// of 8 reports purchased tokens as used and leaves justBoughtTokens at 0.
    /// </summary>
    public bool UseTokens(int tokensUsed, string sink = "")
    {
        if (this.tokens >= tokensUsed)
        {
            if (NanoMeta.debugLogging)
            {
                Debug.Log("Used " + tokensUsed + " tokens");
            }
            this.tokens -= tokensUsed;
            this.tokensSpent += tokensUsed;
            this.tnl -= tokensUsed;
            bool hadBoughtTokens = this.justBoughtTokens > 0;
            this.justBoughtTokens = Mathf.Max(this.justBoughtTokens - tokensUsed, 0);
            this.shouldSerialize = true;
            AnalyticsHub.TrackTokenUse(sink, tokensUsed, hadBoughtTokens);
            this.tokenMods.Add(new TokenMod(-tokensUsed, this.tokens, sink));
            this.TMatch();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fails without changes if cash is short; on success cash and cashSpent move together, so the
    /// cash ledger still balances.
    /// </summary>
    public bool UseCash(int cost)
    {
        if (this.cash >= cost)
        {
            this.cash -= cost;
            this.cashSpent += cost;
            this.shouldSerialize = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds to cash and cashGained together, so cash still equals gained minus spent; an empty key
    /// skips analytics.
    /// </summary>
    public void AwardCash(int cash, string analyticsKey)
    {
        this.cash += cash;
        this.cashGained += cash;
        this.shouldSerialize = true;
        if (!string.IsNullOrEmpty(analyticsKey))
        {
            AnalyticsHub.TrackCashGain(analyticsKey, cash);
        }
    }

    /// <summary>
    /// Rebuilds the tnl checksum from scratch: 3 per held token, 2 per spent token, the level of
    /// every model from FIRST_BASIC onward, and 8 per held daily token part. Example: 10 tokens, 4
    /// spent, bot levels totalling 12 and 1 drill give 30 + 8 + 12 + 8 = 58.
    /// </summary>
    private void CalcTnl()
    {
        int value = this.tokens * 3 + this.tokensSpent * 2;
        for (int i = NanoBotModel.FIRST_BASIC; i < NanoBotModel.models.Length; i++)
        {
            value += NanoBotModel.models[i].level;
        }
        value += NanoPart.PartCount(NanoPart.Core.daily_tokens) * 8;
        this.tnl = value;
    }

    /// <summary>
    /// No cap is applied; HasMaxEnergy uses &gt;=, so a pool at or above the maximum counts as full
    /// and its timer is cleared.
    /// </summary>
    public void AwardEnergy(int energy)
    {
        this.energy += energy;
        if (this.HasMaxEnergy())
        {
            this.energyReplenishStartedAt = 0;
        }
    }

    public void FillEnergyToMax()
    {
        if (this.energy < Config.MetaBalance.maxEnergy)
        {
            this.energy = Config.MetaBalance.maxEnergy;
            this.energyReplenishStartedAt = 0;
        }
    }

    public void FillPvpEnergyToMax()
    {
        if (this.pvpEnergy < Config.Multiplayer.maxPvpEnergy)
        {
            this.pvpEnergy = Config.Multiplayer.maxPvpEnergy;
            this.pvpEnergyReplenishStartedAt = 0;
        }
    }

    public int PlayerLevel()
    {
        return this.playerLevel;
    }

    public int LimitedPlayerLevel()
    {
        return Config.MetaBalance.LimitedPlayerLevel(this.playerLevel);
    }

    public int MaxBotLevel()
    {
        return Config.MetaBalance.maxBotLevel;
    }

    /// <summary>
    /// Capped just below 1 so a bar never shows as full before the level-up lands; 50 of 100 XP
    /// shows 0.5.
    /// </summary>
    public float PlayerCurrentXpPercent()
    {
        return Mathf.Clamp((float)this.playerXp / Config.MetaBalance.XpToNextLevel(this.playerLevel), 0f, 0.995f);
    }

    /// <summary>
    /// Spends XP level by level, carrying the remainder: needing 100 at level 1 and 150 at level 2,
    /// adding 300 gives level 2 with 200, then level 3 with 50. Returns true if any level was
    /// gained.
    /// </summary>
    public bool AddXp(int xp)
    {
        bool result = false;
        this.playerXp += xp;
        int oldLevel = this.playerLevel;
        for (int xpNeeded = Config.MetaBalance.XpToNextLevel(this.playerLevel); this.playerXp >= xpNeeded;
            xpNeeded = Config.MetaBalance.XpToNextLevel(this.playerLevel))
        {
            this.playerXp -= xpNeeded;
            this.playerLevel++;
        }
        if (this.playerLevel > oldLevel)
        {
            result = true;
            AnalyticsHub.TrackUnlockEvent(AnalyticsHub.UNLOCK_TYPE_XP, "playerLevel", this.playerLevel);
        }
        return result;
    }

    public bool NeedPlayerLevelCatchup()
    {
        return this.playerLastLevel < this.playerLevel;
    }

    /// <summary>
    /// One reward set for the current level is paid, however many levels were passed since the last
    /// catch-up, together with full energy in both pools.
    /// </summary>
    public void CatchUpPlayerLevel()
    {
        if (this.playerLastLevel < this.playerLevel)
        {
            this.playerLastLevel = this.playerLevel;
            this.FillEnergyToMax();
            this.FillPvpEnergyToMax();
            this.AwardTokens(Config.MetaBalance.TokensFromNewLevel(this.playerLevel), AnalyticsHub.GAIN_NEW_PLAYER_LEVEL);
            this.AwardCash(Config.MetaBalance.CashFromNewLevel(this.playerLevel), AnalyticsHub.GAIN_NEW_PLAYER_LEVEL);
        }
    }

    /// <summary>
    /// Player level and XP are derived from the bot models, which replaces any level set before it
    /// runs.
    /// </summary>
    private void SetLevelAndXp()
    {
        int xp;
        this.playerLevel = NanoBotModel.FindPlayerLevel(out xp);
        this.playerXp = xp;
    }

    public int TotalBotLevel()
    {
        int total = 0;
        for (int i = NanoBotModel.FIRST_BASIC; i < NanoBotModel.models.Length; i++)
        {
            NanoBotModel model = NanoBotModel.models[i];
            if (model.level > 0)
            {
                total += model.level;
            }
        }
        return total;
    }

    /// <summary>
    /// Basic model power plus the two strongest other models: basic 10 with others at 7, 9 and 4
    /// gives 10 + 9 + 7 = 26.
    /// </summary>
    public int MaxPowerLevel()
    {
        int power = NanoBotModel.basicModel.PowerLevel();
        int best = 0;
        int second = 0;
        for (int i = NanoBotModel.FIRST_BASIC + 1; i < NanoBotModel.models.Length; i++)
        {
            NanoBotModel model = NanoBotModel.models[i];
            int level = model.PowerLevel();
            if (level > best)
            {
                second = best;
                best = level;
            }
            else if (level > second)
            {
                second = level;
            }
        }
        power += best + second;
        return power;
    }

    public bool AlreadyClaimed(HackDonation donation)
    {
        return this.claimedHacks.Contains(donation.donationId);
    }

    /// <summary>
    /// Starts counting wins again for the new bundle so the rating prompt needs fresh wins.
    /// </summary>
    public void UpdateToNewBundle()
    {
        this.winsAtStartOfBundle = this.mapsWon;
    }

    /// <summary>
    /// Asks at most once per bundle, only after more than 20 wins since the bundle began, and only
    /// right after a victory.
    /// </summary>
    public bool ShouldRate(NanoMainLoop master)
    {
        return this.lastRateAppBundle != master.meta.bundleVersion &&
            this.mapsWon > this.winsAtStartOfBundle + 20 && master.map.gameEndedToVictory;
    }

    public void Rated(NanoMainLoop master)
    {
        this.lastRateAppBundle = master.meta.bundleVersion;
        this.shouldSerialize = true;
    }

    /// <summary>
    /// Setting the baseline 99 wins back puts the player past the 20-win threshold at once.
    /// </summary>
    public void DebugResetRating()
    {
        this.lastRateAppBundle = string.Empty;
        this.winsAtStartOfBundle = this.mapsWon - 99;
    }

    /// <summary>
    /// Credits XP and cash for every training map from the frontier on, as one-star plays. Cash is
    /// added directly, so SetCash derives cashGained again afterwards. Afterwards the tutorial
    /// setup runs, training maps are marked passed, and mapsWon is set to the number of training
    /// maps.
    /// </summary>
    public void SkipTutorial()
    {
        if (NanoMeta.debugLogging)
        {
            Debug.Log("<<<<< SKIPPING TUTORIAL >>>>>");
        }
        for (int no = this.lastOpenMapNo; no <= NanoWorld.lastTrainingMapNo; no++)
        {
            NanoLevelMap map = NanoWorld.FindMapByNo(no);
            if (map != null)
            {
                this.AddXp(Config.MetaBalance.XpFromMap(map.Threat(), 1));
                this.cash += Config.MetaBalance.CashFromMapPlay(map.RewardTier(), 1, false);
            }
        }
        this.SetCash(this.cash);
        if (this.lastOpenMapNo == 1)
        {
            this.AfterFirstTutorial();
        }
        this.AfterTutorial();
        NanoWorld.MarkTrainingMapsAsPassed();
        this.UnlockMap(NanoWorld.lastTrainingMapNo);
        this.mapsWon = NanoWorld.TrainingWorld().maps.Count;
        this.PostSkip();
    }

    /// <summary>
    /// Shared finish for the skip and debug jumps: clears titan missions, rebuilds bot flags,
    /// derives the level again, syncs achievements, fills daily missions at once, and recomputes
    /// tnl last so it covers every change made before.
    /// </summary>
    private void PostSkip()
    {
        TitanMission.ClearAllMissions();
        NanoBotModel.ResetAllFlags(); // before update flags
        this.UpdateBotFlags();
        this.SetLevelAndXp();
        Achievement.UpdateProgressByPlayer(this);
        this.RefreshDailyMissions(NanoMeta.instance.ServerTimeNow(), true);
        this.CalcTnl();
    }

    /// <summary>
    /// HeroUnlocked sets justUnlockedBot on each call, so it is cleared afterwards; the active team
    /// is then set to killer and harvester.
    /// </summary>
    public void JumpToMidgame()
    {
        if (NanoMeta.debugLogging)
        {
            Debug.Log("<<<<< JUMP TO MIDGAME >>>>>");
        }
        this.TutorialHeroAppear();
        this.lastOpenMapNo = MIDGAME_MAPNO;
        this.mapsWon += NanoPlayerData.MIDGAME_MAPNO;
        NanoWorld.UnlockMapsUntil(this.lastOpenMapNo);
        this.totalStarmapStars = NanoWorld.TotalStars();
        int bonusCash = 8000;
        this.AwardCash(bonusCash, string.Empty);
        this.AwardTokens(60, string.Empty);
        this.HeroUnlocked(NanoBotModel.Find(NanoBotModel.Type.tank));
        this.HeroUnlocked(NanoBotModel.Find(NanoBotModel.Type.harvester));
        this.justUnlockedBot = null;
        this.activeItems.Clear(false);
        this.activeItems.Add(NanoBotModel.Find(NanoBotModel.Type.killer));
        this.activeItems.Add(NanoBotModel.Find(NanoBotModel.Type.harvester));
        this.titanMissionsFinished = 10;
        this.PostSkip();
    }

    public void DebugJumpDay(int now)
    {
        this.FillEnergyToMax();
        this.RefreshDailyMissions(now, true);
        this.debugDayJumpsDone++;
    }

    /// <summary>
    /// The amount goes to tokensRewarded, so the token ledger still balances.
    /// </summary>
    public void DebugGetTokens(int amount)
    {
        this.tokens += amount;
        this.tokensRewarded += amount;
        this.debugTokensGained += amount;
    }

    /// <summary>
    /// Excess tokens are taken out of tokensRewarded to keep the token ledger balanced; both energy
    /// timers start now so regeneration runs from empty.
    /// </summary>
    public void DebugLoseMost(int now)
    {
        int excess = this.tokens - 4;
        if (excess > 0)
        {
            this.tokens = 4;
            this.tokensRewarded -= excess;
        }
        this.SetCash(35);
        this.energy = 0;
        this.energyReplenishStartedAt = now;
        this.pvpEnergy = 0;
        this.pvpEnergyReplenishStartedAt = now;
        NanoPart.DoReset();
        this.UpdateBotFlags();
    }

    public void DebugAddEnergy()
    {
        int energy = Mathf.Min(5, Config.MetaBalance.maxEnergy - this.energy);
        this.energy += energy;
        if (this.HasMaxEnergy())
        {
            this.energyReplenishStartedAt = 0;
        }
    }

    /// <summary>
    /// Token ledger: 610 acquired minus 600 spent equals the 10 held, with rewarded and bought zero
    /// after DoReset.
    /// </summary>
    public void DebugPvpSetup()
    {
        this.DoReset();
        this.SetCash(5000);
        this.tokens = 10;
        this.tokensAcquiredIngame = 600 + this.tokens;
        this.tokensSpent = this.tokensAcquiredIngame - this.tokens;
        this.playerLevel = this.playerLastLevel = 6;
        this.playerXp = 100;
        this.DebugSetAllToLevel(5, false);
        this.lastOpenMapNo = NanoWorld.lastMapNo;
        NanoWorld.UnlockMapsUntil(this.lastOpenMapNo);
        this.totalStarmapStars = NanoWorld.UpdateUnlocking();
        this.mapsWon = this.lastOpenMapNo + 100;
        this.heroBotSlots = 2;
        this.activeItems.Clear(false);
        this.activeItems.Add(NanoBotModel.Find(NanoBotModel.Type.killer_b));
        this.activeItems.Add(NanoBotModel.Find(NanoBotModel.Type.harvester_b));
        this.titanMissionsFinished = 20;
        this.PostSkip();
    }

    /// <summary>
    /// Token ledger: 1600 acquired minus 1000 spent equals the 600 held.
    /// </summary>
    public void UnlockAll()
    {
        this.DoReset();
        this.SetCash(60000);
        this.tokens = 600;
        this.tokensAcquiredIngame = 1600;
        this.tokensSpent = 1000;
        this.playerLevel = this.playerLastLevel = 11;
        this.playerXp = 200;
        this.pvpAttacksWon = 1;
        this.pvpDefensesWon = 1;
        this.DebugSetAllToLevel(1, true);
        this.lastOpenMapNo = NanoWorld.lastMapNo;
        NanoWorld.UnlockMapsUntil(this.lastOpenMapNo);
        this.totalStarmapStars = NanoWorld.UpdateUnlocking();
        this.mapsWon = this.lastOpenMapNo + 20;
        this.heroBotSlots = 2;
        this.activeItems.Clear(false);
        this.activeItems.Add(NanoBotModel.Find(NanoBotModel.Type.killer));
        this.activeItems.Add(NanoBotModel.Find(NanoBotModel.Type.harvester));
        this.titanMissionsFinished = 50;
        this.PostSkip();
    }

    /// <summary>
    /// The stored level changes only when raising it, or when lowering is allowed; SetLevelAndXp
    /// then derives the final value from the bots.
    /// </summary>
    public void DebugSetAllToLevel(int level, bool noLowering = false)
    {
        if (this.playerLevel < level || (!noLowering && level < this.playerLevel))
        {
            this.playerLevel = this.playerLastLevel = level;
            this.playerXp = 0;
        }
        NanoBotModel.SetAllToLevel(level, noLowering);
        this.SetLevelAndXp();
    }

    /// <summary>
    /// Puts the last claim just before today's start so a claim is allowed; 3 drills add 24 tnl, 8
    /// each.
    /// </summary>
    public void DebugGetDaily()
    {
        this.lastHandledDailyTs = StartOfDay(NanoMeta.instance.ServerTimeNow()) - 10;
        NanoPart.AddPart(NanoPart.Core.daily_tokens, 3);
        this.tnl += 24;
    }

    /// <summary>
    /// Saved play time plus the unscaled time of this session.
    /// </summary>
    public int GetTimePlayed()
    {
        return PUtils.RoundToInt(Time.unscaledTime - this.timeAtStart + this.timePlayed);
    }

    /// <summary>
    /// Lifetime statistics saved under "records"; DeserializeRecords reads these keys back, some
    /// only for newer versions.
    /// </summary>
    private JSONObject SerializePlayerRecords()
    {
        return new JSONObject
        {
            {
                "playedSince",
                this.gameVersionWhenCreated
            },
            {
                "playedSinceTs",
                this.serverTsWhenCreated
            },
            {
                "currentLocale",
                LS.locale
            },
            {
                "mapsWon",
                this.mapsWon
            },
            {
                "mapsLost",
                this.mapsLost
            },
            {
                "mapsAborted",
                this.mapsAborted
            },
            {
                "mapsFarmed",
                this.mapsFarmed
            },
            {
                "warpsOpened",
                this.warpsOpened
            },
            {
                "warpMapsWon",
                this.warpMapsWonThisTime
            },
            {
                "warpBestResult",
                this.warpBestResult
            },
            {
                "pvpAttacksWon",
                this.pvpAttacksWon
            },
            {
                "pvpAttacksLost",
                this.pvpAttacksLost
            },
            {
                "pvpDefensesWon",
                this.pvpDefensesWon
            },
            {
                "pvpDefensesLost",
                this.pvpDefensesLost
            },
            {
                "pvpSeasonsClaimed",
                this.pvpSeasonsClaimed
            },
            {
                "timePlayed",
                this.GetTimePlayed()
            },
            {
                "longestGap",
                this.longestActivityGap
            },
            {
                "tokensBought",
                this.tokensBought
            },
            {
                "tokensBoughtAsDaily",
                this.tokensBoughtAsDaily
            },
            {
                "tokensAcquired",
                this.tokensAcquiredIngame
            },
            {
                "tokensRewarded",
                this.tokensRewarded
            },
            {
                "tokensSpent",
                this.tokensSpent
            },
            {
                "cashSpent",
                this.cashSpent
            },
            {
                "dailyMissionsClaimed",
                this.dailyMissionsClaimed
            },
            {
                "achievementsClaimed",
                Achievement.TotalClaimed()
            },
            {
                "titanMissionsFinished",
                this.titanMissionsFinished
            },
            {
                "titanMissionsDiscarded",
                this.titanMissionsDiscarded
            },
            {
                "titanMissionsTimerSkipped",
                this.titanMissionsTimerSkipped
            },
            {
                "extraDayJumps",
                this.debugDayJumpsDone
            },
            {
                "extraTokens",
                this.debugTokensGained
            },
            {
                "lastRateAppBundle",
                this.lastRateAppBundle
            },
            {
                "winsAtStartOfBundle",
                this.winsAtStartOfBundle
            }
        };
    }

    /// <summary>
    /// Game state saved under "pdata". Merchant slots are keyed by index as seven-number arrays in
    /// the order ParseMerchandiseItem reads. Only maps with stars are saved. Claimed missions are
    /// left out, and winWithHero missions add the hero type. Unlocked bots save level, evolve
    /// level, elite warp data and skills, then fitted parts; locked bots with pieces save [0,
    /// pieces].
    /// </summary>
    private JSONObject SerializePlayerData()
    {
        JSONObject data = new JSONObject();
        data.Add("playerLevel", this.playerLevel);
        data.Add("playerLastLevel", this.playerLastLevel);
        data.Add("playerXp", this.playerXp);
        // Checks the cash ledger before writing; a mismatch is only logged and marked, and the
        // save goes ahead.
        if (this.cashGained != this.cash + this.cashSpent)
        {
            Debug.LogError("Cash mismatch");
            Debug.LogWarning(string.Concat(new object[]
            {
                "Cash != gained-spent ",
                this.cash,
                " vs ",
                this.cashGained,
                "-",
                this.cashSpent
            }));
            NanoMeta.MarkOddity(false);
        }
        data.Add("cash", this.cash);
        data.Add("tokens", this.tokens);
        data.Add("energy", this.energy);
        data.Add("replenishStart", this.energyReplenishStartedAt);
        data.Add("pvpEnergy", this.pvpEnergy);
        data.Add("pvpReplenishStart", this.pvpEnergyReplenishStartedAt);
        data.Add("pvpRank", this.pvpRank);
        data.Add("pvpTrophies", this.pvpTrophies);
        data.Add("lastPvpMapIdsUsed", this.lastPvpMapIdsUsed);
        data.Add("lastPvpPoolScored", this.lastPvpPoolScored);
        data.Add("pvpDefenseMapId", this.pvpDefenseMapId);
        data.Add("heroBotSlots", this.heroBotSlots);
        JSONObject merchJson = new JSONObject();
        for (int i = 0; i < this.merchandise.Count; i++)
        {
            Merchandise merchandise = this.merchandise[i];
            if (merchandise != null)
            {
                JSONArray item = new JSONArray();
                item.Add((int)merchandise.itype);
                item.Add(merchandise.id);
                item.Add(merchandise.count);
                item.Add(merchandise.cost);
                item.Add((!merchandise.costAsTokens) ? 0 : 1);
                item.Add(merchandise.discountPercent);
                item.Add(merchandise.left);
                merchJson.Add(i.ToString(), item);
            }
        }
        data.Add("merchandise", merchJson);
        data.Add("merchantRefreshedAt", this.merchantRefreshedAt);
        data.Add("lastOpenMapNo", this.lastOpenMapNo);
        data.Add("totalStars", this.totalStarmapStars);
        JSONObject mapsJson = new JSONObject();
        for (int i = 0; i < NanoWorld.worlds.Count; i++)
        {
            NanoWorld world = NanoWorld.worlds[i];
            for (int j = 0; j < world.maps.Count; j++)
            {
                NanoLevelMap map = world.maps[j];
                if (map.stars > 0)
                {
                    mapsJson.Add(map.mapId, map.stars);
                }
            }
        }
        data.Add("maps", mapsJson);
        data.Add("warpCurrentMapNo", this.warpCurrentMapNo);
        data.Add("warpMapsWon", this.warpMapsWonThisTime);
        data.Add("warpShardsGained", this.warpShardsGained);
        data.Add("warpRewardClaimedUntil", this.warpRewardClaimedUntil);
        data.Add("warpClosedAt", this.warpClosedAt);
        data.Add("warpLives", this.warpLives);
        data.Add("warpShardsFullTotal", this.warpShardsFullTotal);
        JSONObject missionsJson = new JSONObject();
        for (int i = 0; i < this.openDailyMissions.Count; i++)
        {
            MissionProgress missionProgress = this.openDailyMissions[i];
            if (missionProgress.state != MissionProgress.State.claimed)
            {
                JSONArray missionArr = new JSONArray();
                missionArr.Add((int)missionProgress.state);
                missionArr.Add(missionProgress.progress);
                if (missionProgress.mission.mtype == MetaMission.Type.winWithHero)
                {
                    missionArr.Add((int)missionProgress.mission.botModel.btype);
                }
                missionsJson.Add(missionProgress.mission.mid.ToString(), missionArr);
            }
        }
        data.Add("dailyMissions", missionsJson);
        data.Add("lastDailyCreatedAt", this.lastDailyCreatedAt);
        data.Add("titanMissions", TitanMission.SerializeMissions());
        JSONObject achievementsJson = new JSONObject();
        for (int i = 0; i < Achievement.achievements.Length; i++)
        {
            Achievement achievement = Achievement.achievements[i];
            if (achievement.progress != 0)
            {
                achievementsJson.Add(achievement.id.ToString(), achievement.progress);
            }
        }
        data.Add("achievements", achievementsJson);
        data.Add("medals", Achievement.MedalsValue());
        data.Add("teamLevel", this.PlayerLevel());
        data.Add("maxPowerLevel", this.MaxPowerLevel());
        JSONObject botsJson = new JSONObject();
        for (int i = 0; i < NanoBotModel.models.Length; i++)
        {
            NanoBotModel model = NanoBotModel.models[i];
            if (model.level > 0)
            {
                JSONArray botArr = new JSONArray();
                botArr.Add(model.level);
                botArr.Add(model.evolveLevel);
                if (model.Elite())
                {
                    botArr.Add(model.warpDamage);
                    botArr.Add(model.timesUsed);
                    for (int j = 0; j < NanoBotModel.SKILLS; j++)
                    {
                        botArr.Add(model.skillLevel[j]);
                    }
                }
                for (int k = 0; k < NanoBotModel.PARTS; k++)
                {
                    botArr.Add(model.fittedParts[k]);
                }
                botsJson.Add(((int)model.btype).ToString(), botArr);
            }
            else if (model.pieces > 0)
            {
                JSONArray piecesArr = new JSONArray();
                piecesArr.Add(0);
                piecesArr.Add(model.pieces);
                botsJson.Add(((int)model.btype).ToString(), piecesArr);
            }
        }
        data.Add("bots", botsJson);
        this.activeItems.SerializeTo(data);
        JSONObject partsJson = new JSONObject();
        foreach (KeyValuePair<int, int> part in NanoPart.parts)
        {
            if (NanoPart.Exists(part.Key))
            {
                partsJson.Add(part.Key.ToString(), part.Value);
            }
        }
        data.Add("parts", partsJson);
        data.Add("hacksExpireAt", this.hacksExpireAt);
        JSONArray hacksArr = new JSONArray();
        for (int i = 0; i < this.claimedHacks.Count; i++)
        {
            hacksArr.Add(this.claimedHacks[i]);
        }
        data.Add("claimedHacks", hacksArr);
        data.Add("lastKnownGuildLevel", this.lastKnownGuildLevel);
        data.Add("lastHandledDailyTs", this.lastHandledDailyTs);
        data.Add("chestHistory", LootChest.SerializeKarma());
        StoreHub.instance.SerializeConsumed(data, "consumed");
        StoreHub.instance.SerializeUsed(data, "used");
        JSONArray dropsArr = new JSONArray();
        for (int i = 0; i < this.dropCounters.Length; i++)
        {
            dropsArr.Add(this.dropCounters[i]);
        }
        data.Add("drops", dropsArr);
        return data;
    }

    /// <summary>
    /// Checks the token ledger, then compares the running tnl with a fresh CalcTnl; a mismatch is
    /// logged and marked, and the recomputed value is kept from then on.
    /// </summary>
    public void SerializeTo(JSONObject obj)
    {
        this.TMatch();
        int oldTnl = this.tnl;
        this.CalcTnl();
        if (oldTnl != this.tnl)
        {
            Debug.LogWarning("TNL fail");
            NanoMeta.MarkOddity(false);
        }
        obj.Add("records", this.SerializePlayerRecords());
        obj.Add("pdata", this.SerializePlayerData());
    }

    /// <summary>
    /// Fields added in later save versions are read only for those versions, so older saves keep
    /// the DoReset defaults.
    /// </summary>
    private void DeserializeRecords(JSONObject obj, int version)
    {
        this.gameVersionWhenCreated = obj.GetString("playedSince");
        this.serverTsWhenCreated = (int)obj.GetNumber("playedSinceTs");
        this.mapsWon = (int)obj.GetNumber("mapsWon");
        this.mapsLost = (int)obj.GetNumber("mapsLost");
        this.mapsAborted = (int)obj.GetNumber("mapsAborted");
        this.mapsFarmed = (int)obj.GetNumber("mapsFarmed");
        this.warpsOpened = (int)obj.GetNumber("warpsOpened");
        this.warpBestResult = (int)obj.GetNumber("warpBestResult");
        if (version >= 62)
        {
            this.pvpAttacksWon = PUtils.GetInt(obj, "pvpAttacksWon");
            this.pvpAttacksLost = PUtils.GetInt(obj, "pvpAttacksLost");
            this.pvpDefensesWon = PUtils.GetInt(obj, "pvpDefensesWon");
            this.pvpDefensesLost = PUtils.GetInt(obj, "pvpDefensesLost");
            if (obj.ContainsKey("pvpSeasonsClaimed"))
            {
                this.pvpSeasonsClaimed = PUtils.GetInt(obj, "pvpSeasonsClaimed");
            }
        }
        this.timePlayed = (int)obj.GetNumber("timePlayed");
        this.longestActivityGap = (int)obj.GetNumber("longestGap");
        this.tokensAcquiredIngame = (int)obj.GetNumber("tokensAcquired");
        this.tokensSpent = (int)obj.GetNumber("tokensSpent");
        this.tokensRewarded = (int)obj.GetNumber("tokensRewarded");
        this.tokensBought = (int)obj.GetNumber("tokensBought");
        if (obj.ContainsKey("tokensBoughtAsDaily"))
        {
            this.tokensBoughtAsDaily = PUtils.GetInt(obj, "tokensBoughtAsDaily");
        }
        this.cashSpent = (int)obj.GetNumber("cashSpent");
        this.dailyMissionsClaimed = (int)obj.GetNumber("dailyMissionsClaimed");
        if (version >= 68)
        {
            this.titanMissionsFinished = PUtils.GetInt(obj, "titanMissionsFinished");
            this.titanMissionsDiscarded = PUtils.GetInt(obj, "titanMissionsDiscarded");
            this.titanMissionsTimerSkipped = PUtils.GetInt(obj, "titanMissionsTimerSkipped");
        }
        this.debugDayJumpsDone = (int)obj.GetNumber("extraDayJumps");
        this.debugTokensGained = (int)obj.GetNumber("extraTokens");
        if (version >= 73)
        {
            this.lastRateAppBundle = obj.GetString("lastRateAppBundle");
            this.winsAtStartOfBundle = PUtils.GetInt(obj, "winsAtStartOfBundle");
        }
    }

    /// <summary>
    /// Reads in dependency order: bots before active items and parts, and maps before working out
    /// the frontier. playerLevel read here is replaced at the end by SetLevelAndXp.
    /// </summary>
    private void DeserializePlayerData(JSONObject obj, int version)
    {
        if (version >= 68)
        {
            this.playerLevel = PUtils.GetInt(obj, "playerLevel");
            this.playerXp = PUtils.GetInt(obj, "playerXp");
            this.playerLastLevel = !obj.ContainsKey("playerLastLevel") ? this.playerLevel : PUtils.GetInt(obj, "playerLastLevel");
        }
        this.cash = (int)obj.GetNumber("cash");
        this.tokens = (int)obj.GetNumber("tokens");
        // Energy is capped at the maximum; the timer is loaded only when the pool is not full, so
        // a full pool keeps zero from DoReset.
        this.energy = Mathf.Min((int)obj.GetNumber("energy"), Config.MetaBalance.maxEnergy);
        if (!this.HasMaxEnergy())
        {
            this.energyReplenishStartedAt = (int)obj.GetNumber("replenishStart");
        }
        if (version >= 62)
        {
            this.pvpEnergy = Mathf.Min(PUtils.GetInt(obj, "pvpEnergy"), Config.Multiplayer.maxPvpEnergy);
            this.pvpRank = PUtils.GetInt(obj, "pvpRank");
            this.pvpTrophies = PUtils.GetInt(obj, "pvpTrophies");
            if (version >= 63)
            {
                this.pvpEnergyReplenishStartedAt = PUtils.GetInt(obj, "pvpReplenishStart");
                this.lastPvpMapIdsUsed = obj.GetArray("lastPvpMapIdsUsed");
                this.lastPvpPoolScored = obj.GetString("lastPvpPoolScored");
            }
        }
        if (version >= 64)
        {
            this.pvpDefenseMapId = obj.GetString("pvpDefenseMapId");
        }
        this.heroBotSlots = Mathf.Clamp((int)obj.GetNumber("heroBotSlots"), 0, Config.Map.maxPlayerIngameHeroes);
        // The list is padded to six null slots so each slot key can be written to its own index;
        // only leading empty slots are removed afterwards.
        if (obj.ContainsKey("merchandise") && version >= 69)
        {
            while(this.merchandise.Count < 6) this.merchandise.Add(null);
            this.IterateData(obj, "merchandise", ParseMerchandiseItem, version);
            this.merchantRefreshedAt = (int)obj.GetNumber("merchantRefreshedAt");
            while (this.merchandise.Count > 0 && this.merchandise[0] == null)
            {
                this.merchandise.RemoveAt(0);
            }
        }
        this.openDailyMissions.Clear();
        this.IterateData(obj, "dailyMissions", ParseDailyMissionItem, version);
        this.lastDailyCreatedAt = (int)obj.GetNumber("lastDailyCreatedAt");
        this.IterateData(obj, "achievements", ParseAchievementItem, version);
        this.IterateData(obj, "bots", ParseBotItem, version);
        this.activeItems.DeserializeFrom(obj, this.heroBotSlots);
        this.IterateData(obj, "parts", ParsePartItem, version);
        this.lastHandledDailyTs = PUtils.GetInt(obj, "lastHandledDailyTs");
        if (version >= 71)
        {
            this.hacksExpireAt = PUtils.GetInt(obj, "hacksExpireAt");
            JSONArray hacks = obj.GetArray("claimedHacks");
            for (int i = 0; i < hacks.Length; i++)
            {
                this.claimedHacks.Add(hacks[i].Str);
            }
        }
        if (version >= 72)
        {
            this.lastKnownGuildLevel = PUtils.GetInt(obj, "lastKnownGuildLevel");
        }
        if (version >= 67)
        {
            TitanMission.DeserializeMissions(obj.GetArray("titanMissions"), version, this);
        }
        // The saved frontier is only a hint: the frontier is rebuilt from the highest map with
        // stars.
        int savedOpenMapNo = PUtils.GetInt(obj, "lastOpenMapNo");
        this.lastOpenMapNo = 0;
        this.IterateData(obj, "maps", ParseMapItem, version);
        this.totalStarmapStars = NanoWorld.TotalStars();
        if (NanoMeta.debugLogging)
        {
            Debug.Log("Last open map from serialized: by stars " + this.lastOpenMapNo + " vs lastOpenMapNo " + savedOpenMapNo);
        }
        NanoLevelMap nextMap = NanoWorld.FindMapByNo(this.lastOpenMapNo + 1);
        // If the map after the highest starred one is missing or is not the first of a world, or
        // nothing has stars, the frontier is the next map. A first map of a new world is opened
        // only if the save already had it open: starred up to 12, map 13 opening world 2 and a
        // saved 13 opens world 2 at 13; a saved 12 keeps the frontier at 12.
        if (nextMap == null || nextMap.indexInWorld > 0 || this.lastOpenMapNo == 0)
        {
            this.lastOpenMapNo++;
        }
        else if (savedOpenMapNo == this.lastOpenMapNo + 1 && nextMap != null && nextMap.world.nextOpenMapIndex < 0)
        {
            nextMap.world.nextOpenMapIndex = 0;
            this.lastOpenMapNo = savedOpenMapNo;
            if (NanoMeta.debugLogging)
            {
                Debug.Log("New planet has been opened already");
            }
        }
        if (this.lastOpenMapNo > NanoWorld.lastTrainingMapNo)
        {
            NanoWorld.MarkTrainingMapsAsPassed();
        }
        if (NanoMeta.debugLogging)
        {
            Debug.Log("Final lastOpenMapNo: " + this.lastOpenMapNo);
        }
        // warp info
        this.warpCurrentMapNo = Mathf.Min((int)obj.GetNumber("warpCurrentMapNo"), NanoWorld.lastMapNo);
        this.warpClosedAt = (int)obj.GetNumber("warpClosedAt");
        if (version >= 59)
        {
            this.warpLives = PUtils.GetInt(obj, "warpLives");
        }
        else if (this.warpCurrentMapNo > 0)
        {
            // Saves from before warp lives give a running warp one life.
            this.warpLives = 1;
        }
        if (version >= 60)
        {
            this.warpShardsGained = PUtils.GetInt(obj, "warpShardsGained");
            this.warpMapsWonThisTime = PUtils.GetInt(obj, "warpMapsWon");
            if (version >= 61)
            {
                this.warpRewardClaimedUntil = PUtils.GetInt(obj, "warpRewardClaimedUntil");
            }
            if (version >= 71)
            {
                this.warpShardsFullTotal = PUtils.GetInt(obj, "warpShardsFullTotal");
            }
        }
        else
        {
            // Saves before version 60 have no run data, so any warp is closed with a closing time
            // of 1, which leaves the cooldown over for any current time.
            this.CloseWarp(1);
        }
        if (version >= 60 && version < 71)
        {
            // Versions 60 to 70 stored the full shard total under this key.
            this.warpShardsFullTotal = PUtils.GetInt(obj, "seasonScore");
        }
        if (version >= 70)
        {
            LootChest.DeserializeKarma(obj.GetArray("chestHistory"), version);
        }
        if (version >= 76)
        {
            JSONArray dropJarr = obj.GetArray("drops");
            // Reads no more than both the saved array and the counter array hold.
            for (int i = 0; i < dropJarr.Length && i < this.dropCounters.Length; i++)
            {
                this.dropCounters[i] = (int)dropJarr[i].Number;
            }
        }
        this.SetLevelAndXp();
        StoreHub.instance.DeserializeConsumed(obj, "consumed");
        StoreHub.instance.DeserializeUsed(obj, "used");
    }

    /// <summary>
    /// Calls the parser once for each key/value pair of the named sub-object.
    /// </summary>
    private void IterateData(JSONObject obj, string key, ParseDelegate parser, int version)
    {
        JSONObject data = obj.GetObject(key);
        foreach (KeyValuePair<string, JSONValue> pair in data)
        {
            parser(pair.Key, pair.Value, version);
        }
    }

    /// <summary>
    /// Restores the stars and keeps the highest map number that has stars, which
    /// DeserializePlayerData uses to rebuild the frontier.
    /// </summary>
    private void ParseMapItem(string mid, JSONValue val, int version)
    {
        NanoLevelMap item = NanoWorld.FindMap(mid);
        if (item != null)
        {
            this.lastOpenMapNo = Mathf.Max(this.lastOpenMapNo, item.no);
            item.UpdateStars((int)val.Number);
        }
    }

    /// <summary>
    /// Missions that no longer exist, and hero missions whose hero cannot be found, are dropped
    /// with a warning.
    /// </summary>
    private void ParseDailyMissionItem(string mid, JSONValue val, int version)
    {
        JSONArray array = val.Array;
        MissionProgress.State state = (MissionProgress.State)((int)array[0].Number);
        int progress = (int)array[1].Number;
        MetaMission metaMission = MetaMission.FindById(int.Parse(mid));
        if (metaMission == null)
        {
            Debug.LogWarning("Could not find mission '" + mid + "' anymore, ignored");
            return;
        }
        if (metaMission.mtype == MetaMission.Type.winWithHero)
        {
            if (array.Length > 2)
            {
                metaMission.botModel = NanoBotModel.Find((NanoBotModel.Type)((int)array[2].Number));
            }
            if (metaMission.botModel == null)
            {
                Debug.LogWarning("Could not find bot model for daily mission, ignored");
                return;
            }
        }
        this.openDailyMissions.Add(new MissionProgress(metaMission, state, progress));
    }

    /// <summary>
    /// Slot keys outside 0 to 5 are ignored. Fields are read in the order SerializePlayerData
    /// writes them. Before version 76 the stock value is mapped so a positive stored value becomes
    /// 0 and anything else 1.
    /// </summary>
    private void ParseMerchandiseItem(string key, JSONValue val, int version)
    {
        JSONArray array = val.Array;
        int idx = 0;
        int slot = int.Parse(key);
        if (slot < 0 || slot >= 6)
        {
            return;
        }
        Merchandise.Type itype = (Merchandise.Type)((int)array[idx++].Number);
        int id = (int)array[idx++].Number;
        int count = (int)array[idx++].Number;
        int cost = (int)array[idx++].Number;
        bool costAsTokens = array[idx++].Number > 0;
        int discount = (int)array[idx++].Number;
        int left = (int)array[idx++].Number;
        if (version < 76)
        {
            left = left > 0 ? 0 : 1;
        }
        this.merchandise[slot] = new Merchandise(itype, id, count, cost, costAsTokens, discount, left);
    }

    private void ParseAchievementItem(string key, JSONValue val, int version)
    {
        Achievement.SetProgress(int.Parse(key), (int)val.Number);
    }

    /// <summary>
    /// Layout depends on version. Before 65 the evolve slot is followed by an old level, and elites
    /// become that plus one. From 70 it is the evolve level. Skills follow for pre-65 saves and
    /// elites, floored at 0 and capped at 1 for versions 68 to 71. Parts start after the skills, or
    /// at the same index when no skills were read, and any part that does not fit its slot is
    /// replaced by the slot's own gear.
    /// </summary>
    private void ParseBotItem(string key, JSONValue val, int version)
    {
        NanoBotModel model = NanoBotModel.Find((NanoBotModel.Type)int.Parse(key));
        if (model != null)
        {
            int idx = 0;
            JSONArray array = val.Array;
            int level = (int)array[idx++].Number;
            model.level = level;
            if (level > 0)
            {
                int evolveOrXp = PUtils.ParseJsonInt(array[idx++]);
                if (version < 65)
                {
                    int oldLevel = (int)array[idx++].Number;
                    if (model.Elite())
                    {
                        model.level = oldLevel + 1;
                    }
                }
                else if (version >= 70)
                {
                    model.evolveLevel = evolveOrXp;
                }
                int skill = 0;
                if (version < 65 || model.Elite())
                {
                    model.warpDamage = (int)array[idx++].Number;
                    model.timesUsed = PUtils.ParseJsonInt(array[idx++]);
                    for (; skill < NanoBotModel.SKILLS; skill++)
                    {
                        model.skillLevel[skill] = Mathf.Max((int)array[idx + skill].Number, 0);
                        if (version >= 68 && version < 72)
                        {
                            model.skillLevel[skill] = Mathf.Min(model.skillLevel[skill], 1); // removed ver 72
                        }
                    }
                }
                if (version >= 68 || model.Elite())
                {
                    for (int i = 0; i < NanoBotModel.PARTS; i++)
                    {
                        int part = (int)array[idx + skill + i].Number;
                        if (part > 0)
                        {
                            int slotGear = model.GearToSlot(model.level, i);
                            if (slotGear > 0 && NanoPart.IsFittable(slotGear, part))
                            {
                                model.fittedParts[i] = part;
                            }
                            else
                            {
                                model.fittedParts[i] = slotGear;
                            }
                        }
                    }
                }
                // Old basic data is converted: the basic level becomes the player level, XP is
                // halved and capped at three quarters of the next level, and the basic level
                // becomes half the old first skill rounded up. Example: old skill 4 gives level 2
                // with slots 1 and 3 fitted; old skill 3 gives level 2 without them.
                if (version < 68)
                {
                    if (model.btype == NanoBotModel.Type.basic) // old skill -> new player level and old basic lvl
                    {
                        this.playerLevel = this.playerLastLevel = level;
                        this.playerXp = Mathf.Min(evolveOrXp / 2, Config.MetaBalance.XpToNextLevel(level) * 3 / 4);
                        int oldSkill = model.skillLevel[0];
                        model.level = (oldSkill + 1) / 2;
                        if (oldSkill % 2 == 0)
                        {
                            model.fittedParts[1] = model.GearToSlot(model.level, 1);
                            model.fittedParts[3] = model.GearToSlot(model.level, 3);
                        }
                    }
                    else
                    {
                        model.SetSkillPoints(false);
                    }
                }
            }
            else
            {
                // Pieces are capped one short of piecesNeeded, so loading never unlocks a bot.
                model.pieces = Mathf.Min((int)array[idx++].Number, model.piecesNeeded - 1);
            }
        }
    }

    /// <summary>
    /// Old part ids are converted as they load. Each crate of id 5 pays 50 cash. Bonus-6 gear is
    /// spread over bonuses 1 to 5 with extra ones on 5: a count of 7 gives bonuses 1, 2, 3, 4, 5,
    /// 5, 5. Late gear of level 1 becomes level 2 gear with the same bonus. Other known parts load
    /// as they are, and unknown ids are dropped.
    /// </summary>
    private void ParsePartItem(string key, JSONValue val, int version)
    {
        int pid = int.Parse(key);
        if (pid == 5) // old basic crate -> convert to cash
        {
            this.AwardCash((int)val.Number * 50, AnalyticsHub.GAIN_MIGRATE);
        }
        // outdated bonuses, move to the basic
        else if (NanoPart.IsGear(pid) && NanoPart.BonusNo(pid) == 6)
        {
            int count = (int)val.Number;
            for (int i = 0; i < count; i++)
            {
                NanoPart.AddPart(NanoPart.GearNo(NanoPart.GearLevel(pid), Mathf.Min(1 + i, 5)), 1);
            }
        }
        // old level 1 late gears, move to level 2 basic
        else if (NanoPart.IsGear(pid) && NanoPart.GearLevel(pid) == 1 && NanoPart.IsLateGear(pid))
        {
            NanoPart.AddPart(NanoPart.GearNo(2, NanoPart.BonusNo(pid)), (int)val.Number);
        }
        // standard things
        else if (NanoPart.Exists(pid))
        {
            NanoPart.AddPart(pid, (int)val.Number);
        }
        else
        {
            Debug.Log("--- discarding unknown part " + pid);
        }
    }


    /// <summary>
    /// DoReset runs first so values missing from the save keep new-player defaults and dropCounters
    /// exists. SetCash then derives cashGained, which is not saved, and CalcTnl rebuilds the
    /// checksum. If the token ledger does not balance, the balance is rebuilt from acquired plus
    /// rewarded plus bought minus spent.
    /// </summary>
    public void DeserializeFrom(JSONObject json, int version)
    {
        this.timeAtStart = Time.unscaledTime;
        this.DoReset();
        this.DeserializeRecords(json.GetObject("records"), version);
        this.DeserializePlayerData(json.GetObject("pdata"), version);
        this.SetCash(this.cash);
        this.CalcTnl();
        this.UpdateBotFlags();
        Achievement.UpdateProgressByPlayer(this);
        AnalyticsHub.InitAdjustRetentionEvents();
        if (CloudHub.instance.ReadyForReporting())
        {
            Achievement.ReportAll();
        }
        if (!this.TMatch())
        {
            this.tokens = this.tokensAcquiredIngame + this.tokensRewarded + this.tokensBought - this.tokensSpent;
        }
    }
}
