/*
 * Runs the PvP arena panel and keeps four things in step with the backend: the player's own
 * defense, the season ranking pool, the defense history and a queue of opponent defenses.
 * NeedBackendOps combines the need checks, whose timestamps stay zero until something has loaded.
 * RunBackendOp starts one matching request through master.meta. The result handlers (PoolLoaded,
 * DefenseLoadDone, ParseMatches, ParseHistory, DefenseSaveDone, MarkAsSeenDone) store the data and
 * timestamps that end those needs. ExtraUpdate shows the processing overlay while needs remain,
 * then either asks to claim an ended season or redraws once, and MatchOver queues battle results
 * and trophy changes for reporting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;
using UnityEngine.UI;


public class MultiplayerWindow : PanelWindow
{
    public GameObject processingOverlay;
    public GameObject seasonOnContainer;
    public Text seasonCountdownLabel;
    public Collection rankBadges;
    public Collection poolRows;
    public GameObject notInLeagueContainer;
    public GameObject newHistoryItemsIndicator;
    public Text newHistoryItemsLabel;
    public NanoButton attackButton;
    public NanoButton defenseConfigureButton;

    public Collection currentRankIconCollection;
    public Text rankTitle;
    public Text rankSubtitle;
    public Text rankHint;

    // multiplayer stuff
    private PlayerDefense ownDefense;
    /// <summary>
    /// Serialized snapshot of the defense as last downloaded or last passed to SaveModifiedDefense;
    /// SaveDefense uploads this snapshot and ResetDefenseEdits restores from it.
    /// </summary>
    private JSONObject ownSavedDefenseJson;
    /// <summary>
    /// Set by SaveModifiedDefense and cleared only by a successful DefenseSaveDone, so a failed
    /// save is sent again by the next RunBackendOp.
    /// </summary>
    private bool needToSave;
    /// <summary>
    /// True once the backend holds a defense for the player; until then MustSetupDefense blocks
    /// attacks, a pool join is not attempted and the timed match and history reloads stay off.
    /// </summary>
    private bool defenseSavedToBackend;
    /// <summary>
    /// Set by SkipMatch(true) when the opponent list ran out, so ParseMatches starts the first
    /// match of the fresh list.
    /// </summary>
    private bool startAfterLoad;
    /// <summary>
    /// False makes RunBackendOp fetch the own defense; InitNewOwnDefense also sets it, so a locally
    /// created defense is not replaced by a download.
    /// </summary>
    private bool ownDefenseDownloaded;

    // ranking pool
    private bool refreshed;
    [NonSerialized]
    public int hideHistoryUntilTs;
    /// <summary>
    /// Zero means never loaded and forces a load; 1 (set by Clear with a reset) turns the next load
    /// into a join; 10 (set by MatchOver) is old enough to force a reload; otherwise it is the
    /// server time of the last PoolLoaded. NotReady treats values below 5 as not yet loaded.
    /// </summary>
    private int poolLoadTs;
    private string activePoolId;
    private int poolEndTs;
    public int unseen{ get; private set; }
    public int poolSize{ get; private set; }
    public int playerPosition{ get; private set; }
    public int playerBracket{ get; private set; }
    public List<MultiplayerHistoryMatch> matchHistory{ get; private set; }
    private bool claimingLastSeason;
    /// <summary>
    /// Trophies of the pool entry listed just before the player, captured in PoolLoaded; MatchOver
    /// requests a pool reload once the player's trophies reach it.
    /// </summary>
    private int prevPositionTrophies;

    // find match stuff
    private List<PlayerDefense> findMatchDefenses;
    private int findMatchListTs;
    private List<NanoOtherPlayer> pool;
    /// <summary>
    /// Defenses whose match results still have to be reported, oldest first; an entry leaves the
    /// head once its lastReported flag is set.
    /// </summary>
    private List<PlayerDefense> needToSaveAsMatches;
    /// <summary>
    /// Match ids marked seen locally and not yet sent; MarkAsSeenDone empties it.
    /// </summary>
    private JSONArray markAsSeen;
    private int matchHistoryTs;

    // revenge stuff
    private MultiplayerHistoryMatch activeRevenge;
    /// <summary>
    /// Matches revenged during this session; ParseHistory forces their revengesLeft to zero even
    /// when freshly downloaded history still allows more, and keeps only the ten most recent ids.
    /// </summary>
    private List<string> revengedMatchIds;


    public override void Prepare()
    {
        findMatchDefenses = new List<PlayerDefense> ();
        needToSaveAsMatches = new List<PlayerDefense> ();
        matchHistory = new List<MultiplayerHistoryMatch>();
        revengedMatchIds = new List<string>();
        pool = new List<NanoOtherPlayer> ();
        markAsSeen = new JSONArray ();

        seasonOnContainer.SetActive(false);
        notInLeagueContainer.SetActive(false);
        newHistoryItemsIndicator.SetActive(false);
        rankBadges.gameObject.SetActive(false);
        poolRows.gameObject.SetActive(false);

        // Clear(false) resets state without touching player data and leaves ownDefenseDownloaded
        // false, so a defense download is among the first backend ops.
        Clear(false);

        base.Prepare();

        // Registers this window as master.pvp.
        master.pvp = this;
    }

    protected override void ExtraShow()
    {
        SetIndicator();
    }

    protected override void ExtraUpdate()
    {
        bool needToLoad = NeedBackendOps();
        this.processingOverlay.SetActive(needToLoad);

        if (needToLoad)
        {
            this.notInLeagueContainer.SetActive(false);
            newHistoryItemsIndicator.SetActive(false);
            this.seasonOnContainer.SetActive(this.HasPool());
            // Clearing refreshed makes the first frame after loading finishes redraw with the new
            // data.
            this.refreshed = false;
        }
        else
        {
            if (SeasonToClaim())
            {
                // claimingLastSeason keeps the season-end popup from being shown again on every
                // frame while the claim is pending; it resets once no season is left to claim.
                if (!claimingLastSeason)
                {
                    claimingLastSeason = true;
                    master.popups.Show(PopupId.pvpSeasonEnd, true);
                }
            }
            else
            {
                claimingLastSeason = false;
                if (!refreshed)
                {
                    Refresh();
                    refreshed = true;
                }
                if (this.HasPool())
                {
                    // Because SeasonToClaim was false, the pool end is still ahead and secsLeft is
                    // positive here.
                    var secsLeft = this.SecondsToPoolEnd();
                    this.seasonCountdownLabel.text = LS.ToMyUpper(LS.Format("w.pvp.text.season_ends_in_X", PUtils.CooldownToString(secsLeft, true, false)));
                }
            }
        }
    }

    /// <summary>
    /// Returns zero without a pool; for a pool whose end has passed the difference is negative and
    /// is not clamped.
    /// </summary>
    public int SecondsToPoolEnd()
    {
        if (this.HasPool())
        {
            return (this.poolEndTs - master.meta.ServerTimeNow());
        }

        return 0;
    }

    #region Publics
    /// <summary>
    /// With nukeOwnDefense, the current pool id is first recorded as scored, so a later PoolLoaded
    /// of that finished pool is dropped. A fresh own defense on a new map then replaces the old
    /// one, and poolLoadTs becomes 1 so the next pool request is a join.
    /// </summary>
    public void Clear(bool nukeOwnDefense = false)
    {
        this.ownDefense = null;
        this.ownDefenseDownloaded = nukeOwnDefense;
        if (nukeOwnDefense)
        {
            master.pdata.lastPvpPoolScored = activePoolId;
            InitNewOwnDefense(true);
        }

        this.findMatchDefenses.Clear();
        this.pool.Clear();
        this.needToSaveAsMatches.Clear();
        this.matchHistory.Clear();
        this.revengedMatchIds.Clear();

        if (nukeOwnDefense)
            this.hideHistoryUntilTs = master.meta.ServerTimeNow();

        this.poolLoadTs = nukeOwnDefense ? 1 : 0;
        this.activePoolId = string.Empty;
        this.matchHistoryTs = 0;
        this.findMatchListTs = 0;
        this.unseen = 0;
        this.needToSave = false;
    }

    /// <summary>
    /// True only for the sentinels 0 and 1 set before any PoolLoaded; the MatchOver sentinel 10 and
    /// real timestamps count as ready.
    /// </summary>
    public bool NotReady()
    {
        return poolLoadTs < 5;
    }

    /// <summary>
    /// Called every frame from ExtraUpdate; NeedToReportMatches also drops already-reported entries
    /// from the report queue as a side effect.
    /// </summary>
    public bool NeedBackendOps()
    {
        return !ownDefenseDownloaded || needToSave || NeedToReportMatches() || NeedToMarkSeen() || NeedToLoadPool() || NeedToDownloadHistory() || NeedToDownloadMatches();
    }

    /// <summary>
    /// Starts at most one request per call, in this priority order: reports first so a pool reload
    /// after a win sees the trophies won, then the pool so the defense and matches follow the right
    /// season, then defense load and save, seen marks, history, matches. Returns false if nothing
    /// was started.
    /// </summary>
    public bool RunBackendOp()
    {
        if (NeedBackendOps())
        {
            if (NeedToReportMatches())
            {
                // Only the queue head is sent; it stays queued until its lastReported flag is set,
                // and NeedToReportMatches then removes it.
                master.meta.ReportMatch(needToSaveAsMatches[0]);
            }
            else if (NeedToLoadPool())
            {
                // After a first load has found no pool, poolLoadTs is nonzero, so this request
                // becomes a join.
                master.meta.LoadPool(JoinInsteadLoad());
            }
            else if (!ownDefenseDownloaded)
            {
                master.meta.LoadDefense();
            }
            else if (needToSave)
            {
                master.meta.SaveDefense(ownSavedDefenseJson);
            }
            else if (NeedToMarkSeen())
            {
                master.meta.MarkSeen(markAsSeen);
            }
            else if (NeedToDownloadHistory())
            {
                master.meta.LoadHistory();
            }
            else if (NeedToDownloadMatches())
            {
                master.meta.FindMatch();
            }
            else
            {
                return false;
            }
            return true;
        }

        return false;
    }

    public bool Unlocked()
    {
        // Players already in a pool keep access even with fewer than three unlocked elites.
        return HasPool() || NanoBotModel.UnlockedElites() >= 3;
    }

    public bool HasPool()
    {
        return !string.IsNullOrEmpty(activePoolId);
    }
    #endregion

    #region Privates
    /// <summary>
    /// needDefense true highlights the configure button and shows the not-in-league panel; false
    /// highlights attack and shows the season panel.
    /// </summary>
    private void SetUpHudForDefense(bool needDefense)
    {
        attackButton.SetHighlighted(!needDefense);
        seasonOnContainer.SetActive(!needDefense);
        defenseConfigureButton.SetHighlighted(needDefense);
        notInLeagueContainer.SetActive(needDefense);
    }

    private bool JoinInsteadLoad()
    {
        // Joins once a load has happened (or Clear set the sentinel 1) and the player is still
        // without a pool.
        return (poolLoadTs > 0 && !HasPool());
    }

    private bool NeedToLoadPool()
    {
        // Three cases: never loaded; no pool but a saved defense, which is when a join is
        // attempted; or a pool whose last load is older than poolReloadDelay. With the MatchOver
        // sentinel poolLoadTs = 10, any real server time exceeds 10 plus the delay, so the third
        // case fires at once.
        return (poolLoadTs == 0 || (!HasPool() && defenseSavedToBackend) || (HasPool() && master.meta.ServerTimeNow() > (poolLoadTs + Config.Multiplayer.poolReloadDelay)));
    }

    /// <summary>
    /// Removes leading entries that are already reported, one per recursion, and answers whether an
    /// unreported head remains. Example: a queue of reported, reported, unreported is cut down to
    /// the unreported entry and returns true.
    /// </summary>
    private bool NeedToReportMatches()
    {
        if (needToSaveAsMatches.Count == 0)
            return false;
        
        var def = needToSaveAsMatches [0];
        if (def.lastReported)
        {
            needToSaveAsMatches.RemoveAt (0);
            return NeedToReportMatches ();
        }
        else
            return true;
    }

    private bool NeedToDownloadMatches()
    {
        // A zero findMatchListTs, set when SkipMatch empties the list, forces a fetch; timed
        // refreshes after findMatchReloadDelay happen only once a defense is saved.
        return (findMatchDefenses == null || findMatchListTs == 0 || (defenseSavedToBackend && master.meta.ServerTimeNow() > (findMatchListTs + Config.Multiplayer.findMatchReloadDelay)));
    }

    private bool NeedToMarkSeen()
    {
        return markAsSeen.Length > 0;
    }

    public bool NeedToDownloadHistory()
    {
        // Loads history once at start, then again whenever matchHistoryReloadDelay has passed, but
        // only after the own defense is saved.
        return (matchHistoryTs == 0 || (defenseSavedToBackend && master.meta.ServerTimeNow() > (matchHistoryTs + Config.Multiplayer.matchHistoryReloadDelay)));
    }

    public bool MustSetupDefense()
    {
        // Attacks are allowed only after the own defense exists and the backend has stored it.
        return ownDefense == null || !defenseSavedToBackend;
    }

    public NanoBotModel RandomDefenseHero()
    {
        if (ownDefense != null)
        {
            return ownDefense.RandomDefendingHero();
        }

        return null;
    }

    /// <summary>
    /// Appends the map id to the recently used list in player data and removes the first entry
    /// whenever more than three are held, so the list stays at four once full. A map already
    /// present is not added again.
    /// </summary>
    private void AddAsUsed(NanoLevelMap lmap)
    {
        if (!HasUsed(lmap))
        {
            if (master.pdata.lastPvpMapIdsUsed.Length > 3)
                master.pdata.lastPvpMapIdsUsed.Remove(0);
            master.pdata.lastPvpMapIdsUsed.Add(lmap.mapId);
        }
        else if (NanoMeta.debugLogging)
            Debug.Log("--- Has " + lmap.mapId + " as already used map, suspicious");
    }

    private bool HasUsed(NanoLevelMap lmap)
    {
        for (int i = 0; i < master.pdata.lastPvpMapIdsUsed.Length; i++)
        {
            if (master.pdata.lastPvpMapIdsUsed[i].Str == lmap.mapId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Starts from a random pick among all multiplayer maps, which is kept when no map qualifies.
    /// It then walks the maps, skipping those not allowed for the player's rank, disabled by the
    /// backend or recently used, and each qualifying map may replace the pick by a PUtils.Rnd draw
    /// bounded by the count of qualifying maps seen before it.
    /// </summary>
    private NanoLevelMap PickRandomMap()
    {
        int candidates = 0;
        NanoLevelMap lmap = PUtils.PickRandom(NanoWorld.multiplayerWorld.maps);
        for (int i = 0; i < NanoWorld.multiplayerWorld.maps.Count; i++)
        {
            NanoLevelMap map = NanoWorld.multiplayerWorld.maps[i];
            if (!Config.Multiplayer.MapUsedByRank(map, master.pdata.pvpRank))
            {
                continue;
            }

            if (master.meta.ArenaMapDisabled(map.mapId))
            {
                if (NanoMeta.debugLogging)
                    Debug.Log("ooooo Map " + map.mapId + " disabled by backend");
                continue;
            }

            if (!HasUsed(map))
            {
                // candidates++ passes the count before this map and then increments it, so the
                // first qualifying map uses the bound 0.
                if (PUtils.Rnd(0, candidates++) == 0)
                    lmap = map;
            }
        }
        return lmap;
    }

    /// <summary>
    /// freshNew discards the remembered map id; otherwise a remembered id that still resolves is
    /// reused, and only a missing one leads to PickRandomMap. The new defense counts as unsaved, so
    /// MustSetupDefense becomes true and a pool join waits until it is saved.
    /// </summary>
    public void InitNewOwnDefense(bool freshNew = false)
    {
        NanoLevelMap lmap = null;
        if (freshNew)
        {
            master.pdata.pvpDefenseMapId = string.Empty;
        }

        if (!string.IsNullOrEmpty(master.pdata.pvpDefenseMapId))
        {
            lmap = NanoWorld.FindMap(master.pdata.pvpDefenseMapId);
        }

        if (lmap == null)
        {
            lmap = PickRandomMap();
        }
        
        this.ownDefense = new PlayerDefense(lmap);
        master.pdata.pvpDefenseMapId = lmap.mapId;
        AddAsUsed(lmap);
        
        this.ownSavedDefenseJson = null;
        this.defenseSavedToBackend = false;
        // Marked as downloaded so RunBackendOp does not fetch a defense that would replace this
        // local one.
        this.ownDefenseDownloaded = true;
        this.refreshed = false;

        if (NanoMeta.debugLogging)
            Debug.Log("Player own defense set for map " + this.ownDefense.lmap.mapId);
    }

    public void PoolLoaded(JSONObject poolJson, bool wasJoin)
    {
        // The load time is stored first, so even an answer without a pool ends the never-loaded
        // state.
        poolLoadTs = master.meta.ServerTimeNow ();

        if (poolJson == null || !poolJson.ContainsKey("poolId"))
        {
            // No pool id means no active season; a new defense is prepared on the remembered map.
            activePoolId = string.Empty;
            if (NanoMeta.debugLogging)
                Debug.Log("No active pool");
            InitNewOwnDefense();
        }
        else
        {
            activePoolId = poolJson.GetString("poolId");
            this.poolEndTs = PUtils.GetInt(poolJson, "end");
            bool poolOver = false;
            // An ended pool keeps its id so SeasonToClaim offers the claim, unless it was already
            // scored, in which case it is dropped. Its players are not added to the pool list, and
            // the player's trophies are left as they are.
            if (poolEndTs < master.meta.ServerTimeNow())
            {
                poolOver = true;
                InitNewOwnDefense();

                if (activePoolId == master.pdata.lastPvpPoolScored)
                {
                    activePoolId = string.Empty;
                    if (NanoMeta.debugLogging)
                        Debug.Log("pool is over and scored already!");
                    return;
                }
            }
            else
            {
                pool.Clear();
            }
            
            var players = poolJson.GetArray("players");
            if (players == null || players.Length == 0)
            {
                Debug.LogError("Got pool without players!");
                poolSize = 0;
            }
            else
            {
                poolSize = players.Length;
            }

            prevPositionTrophies = 0;

            var aheadTrophies = 0;

            // aheadTrophies carries the previous entry's trophies, so prevPositionTrophies gets
            // the trophies of the entry listed just before the player. Example: trophies 120, 95
            // (player), 80 give 120; if the player is listed first it stays 0, which disables the
            // reload check in MatchOver.
            for (int i = 0; i < poolSize; i++)
            {
                JSONObject plr = players[i].Obj;
                string pid = plr.GetString("playerId");
                var trophies = PUtils.GetInt(plr, "trophies");
                if (pid == master.meta.playerId)
                {
                    if (!poolOver)
                    {
                        master.pdata.pvpTrophies = trophies;
                        prevPositionTrophies = aheadTrophies;
                    }
                    playerBracket = PUtils.GetInt(plr, "bracket");
                    playerPosition = PUtils.GetInt(plr, "position");
                }

                aheadTrophies = trophies;

                if (!poolOver)
                {
                    NanoOtherPlayer p = new NanoOtherPlayer(plr.GetObject("playerSubState"));
                    p.pvpTrophies = trophies; // from playerSubState, its some old one, dunno why
                    p.poolBracket = PUtils.GetInt(plr, "bracket");
                    p.poolPosition = PUtils.GetInt(plr, "position");
                    p.isMe = pid == master.meta.playerId;
                    pool.Add(p);
                }
            }

            if (NanoMeta.debugLogging)
                Debug.Log("+++ Player position is " + playerPosition + " with list of " + poolSize + "/" + pool.Count + " players");
        }
    }

    public void DefenseLoadDone(JSONObject defenseJson, string pid)
    {
        if (NanoMeta.debugLogging)
            Debug.Log("Got defense for " + pid);

        PlayerDefense def = PlayerDefense.Deserialize (defenseJson);
        // An empty pid means this is the player's own defense; any other pid is an opponent's
        // defense fetched for a revenge.
        if (string.IsNullOrEmpty(pid))
        {
            ownDefenseDownloaded = true;

            // A stored defense becomes both the live defense and the saved snapshot; without one,
            // a local defense is created and must be saved before attacking.
            if (def != null)
            {
                this.ownDefense = def;
                this.ownSavedDefenseJson = defenseJson;
                this.defenseSavedToBackend = true;
            }
            else
            {
                if (NanoMeta.debugLogging)
                    Debug.Log("Player has no defense for used multiplayer map...");
                
                InitNewOwnDefense();
            }
        }
        else
        {
            if (def != null)
            {
                def.ts = master.meta.ServerTimeNow();
                // called from multiplayer history screen
                if (this.activeRevenge != null && activeRevenge.attacker.pid == pid)
                {
                    if (NanoMeta.debugLogging)
                        Debug.Log("Got defense for " + activeRevenge.attacker.alias + ", continue..");
                    // Swaps in the pool's object for this attacker when present, so the defender
                    // carries current bracket and position; StartRevenge then finds the defense
                    // set and loads the map.
                    activeRevenge.attacker = FreshFromPool(activeRevenge.attacker);
                    def.defender = activeRevenge.attacker;
                    def.revengeToMatchId = activeRevenge.matchId;
                    activeRevenge.defense = def;
                    StartRevenge(this.activeRevenge);
                }
                else
                {
                    Debug.LogWarning("Unexpected or no longer needed defense");
                }
            }
            else
            {
                // Without a usable defense the revenge cannot be played, so it is marked done and
                // the history popup is shown again.
                if (this.activeRevenge != null && activeRevenge.attacker.pid == pid)
                {
                    if (NanoMeta.debugLogging)
                        Debug.Log("No proper defense - mark revenge as done");
                    MarkAsRevenged(activeRevenge);
                    master.popups.Show(PopupId.defenseHistory);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the opponent list with entries whose defense deserializes and whose player has an
    /// id. All entries get the same load time, and matching pool entries are refreshed from the
    /// newer player data.
    /// </summary>
    public void ParseMatches(JSONArray matches)
    {
        var ts = master.meta.ServerTimeNow();

        findMatchDefenses.Clear();

        for (int i = 0; i < matches.Length; i++)
        {
            var matchJson = matches[i].Obj;
            var def = PlayerDefense.Deserialize(matchJson.GetObject("defense"));
            if (def != null)
            {
                var plr = new NanoOtherPlayer(matchJson.GetObject("playerSubState"));
                if (string.IsNullOrEmpty(plr.pid))
                {
                    Debug.LogWarning("Got defense with player without player: " + matchJson);
                    continue;
                }
                def.ts = ts;
                findMatchDefenses.Add(def);
                def.defender = plr;
                UpdatePoolPlayer(plr);
            }
        }
            
        findMatchListTs = ts;
        if (NanoMeta.debugLogging)
            Debug.Log("Downloaded " + findMatchDefenses.Count + " enemy defenses");

        // Continues a SkipMatch(true) that ran out of opponents by starting the first new one.
        if (startAfterLoad)
        {
            LoadNextMatch();
            startAfterLoad = false;
        }
    }

    public void ParseHistory(JSONArray history)
    {
        var ts = master.meta.ServerTimeNow();

        matchHistory.Clear();
        unseen = 0;
        for (int i = 0; i < history.Length; i++)
        {
            var matchJson = history[i].Obj;
            MultiplayerHistoryMatch match = new MultiplayerHistoryMatch(matchJson);
            if (revengedMatchIds.Contains(match.matchId))
                match.revengesLeft = 0;
            matchHistory.Add(match);
            UpdatePoolPlayer(match.attacker);
            // unseen is recounted from the downloaded seen flags on every parse.
            if (!match.seen)
                unseen++;
        }

        while (revengedMatchIds.Count > 10)
            revengedMatchIds.RemoveAt(0);
        
        matchHistoryTs = ts;
        if (NanoMeta.debugLogging)
            Debug.Log("Downloaded " + matchHistory.Count + " history items, with " + unseen + " unseen");
    }

    /// <summary>
    /// On success the remembered map id is cleared, so a later non-fresh InitNewOwnDefense picks a
    /// random map; on failure needToSave stays true and RunBackendOp sends the save again.
    /// </summary>
    public void DefenseSaveDone(bool success)
    {
        if (success)
        {
            needToSave = false;
            defenseSavedToBackend = true;
            master.pdata.pvpDefenseMapId = string.Empty;
            if (NanoMeta.debugLogging)
                Debug.Log(">>> defense map SAVED");
        }
    }

    public void ReplayLoaded(MultiplayerHistoryMatch match, JSONObject replay)
    {
        // Plays the replay only when it has frames and MatchReplay can rebuild its defense;
        // otherwise replayId is cleared and the history popup returns.
        if (replay != null && replay.ContainsKey("frames"))
        {
            match.replay = replay;
            var def = MatchReplay.instance.Deserialize(replay);
            if (def != null)
            {
                if (NanoMeta.debugLogging)
                    Debug.Log("## replay parsed with defense for map " + def.lmap.mapId);
                master.map.SetActiveMap(def.lmap, def);
                master.map.LoadLevel(GameMap.MapLoadType.replay);
                AnalyticsHub.TrackReplayWatch(match);
                return;
            }
        }

        Debug.LogError("Something went wrong when trying to get replay");
        match.replayId = null;
        master.popups.Show(PopupId.defenseHistory);
    }

    /// <summary>
    /// The snapshot is taken now, so edits made after this call are not uploaded until it is called
    /// again; only player-triggered saves are tracked in analytics.
    /// </summary>
    public void SaveModifiedDefense(bool playerTriggered)
    {
        this.needToSave = true;
        this.ownSavedDefenseJson = ownDefense.Serialize();
        if (playerTriggered)
        {
            AnalyticsHub.TrackSaveDefense(this.ownDefense, this.HasPool());
        }
    }

    /// <summary>
    /// Rebuilds the defense from the last snapshot and drops unsaved edits; with no snapshot the
    /// live defense is kept.
    /// </summary>
    public void ResetDefenseEdits()
    {
        if (ownSavedDefenseJson != null)
            ownDefense = PlayerDefense.Deserialize(ownSavedDefenseJson);
    }

    public void UpdateDefense() 
    {
        if (!HasPool()) return;

        // bots can be upgraded, so we need to check it
        var upgradeMods = ownDefense.UpdateStats();
        
        if (NanoMeta.debugLogging)
            Debug.Log("Updating player defense after stat upgrade, mods: " + upgradeMods);

        // Resaves automatically only when stats changed and the defense is initialized and already
        // stored on the backend; an unsaved defense is left for the player to save.
        if (upgradeMods > 0 && ownDefense.initialized && defenseSavedToBackend)
        {
            SaveModifiedDefense(false);
        }
    }

    public void MarkAllSeen()
    {
        if (unseen > 0)
        {
            // frontend use only, so we don't interfere other match results
            for (int i = 0; i < matchHistory.Count; i++)
            {
                var match = matchHistory[i];
                if (!match.seen)
                {
                    // A match counts each attack; every attack is counted as a defense won, except
                    // one loss if any attack got stars. Example: 3 attacks with best result 2 gives
                    // 2 wins and 1 loss; with no stars, 3 wins.
                    master.pdata.pvpDefensesWon += match.attacks - (match.bestResult > 0 ? 1 : 0);
                    if (match.bestResult > 0)
                    {
                        master.pdata.pvpDefensesLost++;
                    }
                    // wasFresh marks the matches that became seen in this call, as distinct from
                    // those seen earlier.
                    match.wasFresh = true;
                    match.seen = true;
                    markAsSeen.Add(match.matchId);
                }
                else
                {
                    match.wasFresh = false;                
                }
            }
            unseen = 0;
        }
    }

    public void MarkAsSeenDone()
    {
        // Runs after the MarkSeen request; emptying the queue ends NeedToMarkSeen.
        markAsSeen.Clear();
    }

    /// <summary>
    /// Replaces the pool entry with the same pid by the newer player object and carries over its
    /// pool bracket and position; players not in the pool are ignored.
    /// </summary>
    private void UpdatePoolPlayer(NanoOtherPlayer plr)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i].pid == plr.pid)
            {
                plr.poolBracket = pool[i].poolBracket;
                plr.poolPosition = pool[i].poolPosition;
                pool[i] = plr;
                return;
            }
        }
    }

    /// <summary>
    /// Returns the pool's object for the same pid, or the given player when the pool has none.
    /// </summary>
    private NanoOtherPlayer FreshFromPool(NanoOtherPlayer plr)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i].pid == plr.pid)
            {
                return pool[i];
            }
        }
        if (NanoMeta.debugLogging)
            Debug.Log("Player " + plr.pid + " not in pool...");
        return plr;
    }

    private void SetIndicator()
    {
        newHistoryItemsIndicator.SetActive(unseen > 0);
        if (unseen > 0)
            newHistoryItemsLabel.text = unseen.ToString();
    }

    /// <summary>
    /// Without a pool this shows the rank screen: one rank icon, the localized rank name and a
    /// hint. The hint is the arrival text only at rank 1 before any pool was scored.
    /// </summary>
    private void Refresh()
    {
        SetIndicator();

        if (HasPool())
        {
            FillPoolVisuals();
        }
        else
        {
            SetUpHudForDefense(true);
            rankBadges.gameObject.SetActive(false);
            poolRows.gameObject.SetActive(false);

            var rank = master.pdata.pvpRank;

            RankIcon icon = currentRankIconCollection.Create<RankIcon>(1)[0];
            icon.Init(rank, rank);

            string rankName = LS.Get("w.pvp.text.rank_" + rank);
            rankTitle.text = LS.ToMyUpper(rankName);
            rankSubtitle.text = LS.Get("w.pvp.text.subtitle_rank_X");
            if (rank == 1 && string.IsNullOrEmpty(master.pdata.lastPvpPoolScored))
            {
                rankHint.text = LS.Get("w.pvp.text.arrive_rank_1");
            }
            else
            {
                rankHint.text = LS.Get("w.pvp.text.generic_hint");
            }
        }
    }

    /// <summary>
    /// Players are sorted by descending poolPosition, and a reward row for a bracket follows that
    /// bracket's last player, both when the next bracket differs and when the list ends. The row
    /// count is players plus one, plus two when the last player's bracket is below 2. Example:
    /// brackets 2,2,1,0 give 4+1+2 = 7 rows: two players, reward 2, one player, reward 1, one
    /// player, reward 0.
    /// </summary>
    private void FillPoolVisuals()
    {                
        // build pool list
        // sort it beforehand
        pool.Sort(delegate(NanoOtherPlayer p1, NanoOtherPlayer p2) {
            return p2.poolPosition.CompareTo(p1.poolPosition);
        });
        int len = pool.Count + 1;
        if (PUtils.Last(pool).poolBracket < 2)
            len += 2;
        var rows = poolRows.Create<PvpPlayerRow>(len);
        int poolIdx = 0;
        // Starts at 2, so players of bracket 2 appear before any reward row.
        int prevBracket = 2;
        for (int i = 0; i < rows.Length; i++)
        {
            NanoOtherPlayer plr = null;
            int bracket = 1;

            bool needReward = false;
            if (poolIdx < pool.Count)
            {
                plr = pool[poolIdx];
                bracket = plr.poolBracket;
            }
            else
            {
                needReward = true;
            }

            if (bracket != prevBracket)
            {
                needReward = true;
            }

            if (needReward)
            {
                rows[i].InitAsReward(prevBracket, 
                    Config.Multiplayer.SeasonTokenReward(prevBracket, master.pdata.pvpRank), 
                    Config.Multiplayer.SeasonCashReward(prevBracket, master.pdata.pvpRank),
                    master.alliances.AlliancePointsFromBracket(prevBracket, master.pdata.pvpRank));
                // A reward row does not use up the current player; the next row takes that player
                // under the new bracket.
                prevBracket = bracket;
            }
            else
            {
                rows[i].InitAsPlayer(plr.poolPosition, plr, prevBracket);
                poolIdx++;
            }
        }

        // Five rank badges, levels 1 to 5, each set against the current rank.
        var badgesLen = 5;
        var badges = rankBadges.Create<RankIcon>(badgesLen);
        for (int i = 0; i < badges.Length; i++)
        {
            var lvl = i + 1;
            badges[i].Init(lvl, master.pdata.pvpRank);
        }

        rankBadges.gameObject.SetActive(true);
        poolRows.gameObject.SetActive(true);

        SetUpHudForDefense(false);
    }
    #endregion
    #region Back From Battle And Rewards
    public void MatchOver(int stars, int turns, int hackUsed)
    {
        PlayerDefense def = master.map.activeDefense;

        // report match result, we may re-report it
        def.lastResult = stars;
        def.lastReported = false;

        // trophies handling
        Config.Multiplayer.TrophiesModifier(master.pdata.pvpTrophies, def.defender.pvpTrophies, stars, def.timesTriedToWin, out def.lastAttackerTrophyMod, out def.lastDefenderTrophyMod);

        // Trophy changes from TrophiesModifier are applied to both sides, and neither total may
        // fall below 1: 10 trophies with a modifier of -15 give 1.
        master.pdata.pvpTrophies = Mathf.Max(master.pdata.pvpTrophies + def.lastAttackerTrophyMod, 1);
        def.defender.pvpTrophies = Mathf.Max(def.defender.pvpTrophies + def.lastDefenderTrophyMod, 1);

        // A replay is attached only when this attempt beats the defense's best, with more stars or
        // with equal stars and more turns; otherwise an empty object is sent.
        if (stars > def.bestResult || (stars == def.bestResult && turns > def.longestMatch))
        {
            def.replayJson = MatchReplay.instance.Serialize(def, master.pdata.activeItems.HeroesAsArray(), hackUsed);
        }
        else
        {
            if (NanoMeta.debugLogging)
                Debug.Log("--- do not use replay, we have already reported better one");

            def.replayJson = new JSONObject();
        }

        if (stars > def.bestResult)
            def.bestResult = stars;

        if (turns > def.longestMatch)
            def.longestMatch = turns;

        // The same defense is queued again after every attempt; lastReported false keeps it
        // pending until reported.
        this.needToSaveAsMatches.Add(def);

        if (stars > 0)
        {
            master.pdata.pvpAttacksWon++;
            // Resetting matters because timesTriedToWin feeds TrophiesModifier on the next
            // attempt.
            def.timesTriedToWin = 0;

            if (this.activeRevenge != null)
            {
                if (NanoMeta.debugLogging)
                    Debug.Log(">>>>>>>>> Revenge done!");
                MarkAsRevenged(activeRevenge);
                this.activeRevenge.defense = null;
            }
            else
            {
                // last match was skipped, as we won, we can skip once more
                SkipMatch();
            }

            // Reaching the trophies of the entry ahead sets poolLoadTs to the sentinel 10, which
            // NeedToLoadPool treats as stale, so the position is reloaded.
            if (prevPositionTrophies > 0 && master.pdata.pvpTrophies >= prevPositionTrophies)
            {
                if (NanoMeta.debugLogging)
                    Debug.Log("-- request pvp pool refresh as player position most probably changed");
                poolLoadTs = 10;
            }

            this.refreshed = false;
        }
        else
        {
            def.timesTriedToWin++;
            master.pdata.pvpAttacksLost++;
        }
    }

    /// <summary>
    /// Closes revenges on the history entry with this match id and on the given object, and
    /// remembers the id so the next ParseHistory keeps it closed.
    /// </summary>
    private void MarkAsRevenged(MultiplayerHistoryMatch revenged)
    {
        for (int i = 0; i < matchHistory.Count; i++)
        {
            var match = matchHistory[i];
            if (match.matchId == revenged.matchId)
            {
                match.revengesLeft = 0;
            }
        }
        revengedMatchIds.Add(revenged.matchId);
        revenged.revengesLeft = 0;
    }

    public bool SeasonToClaim()
    {
        // True from the moment the pool end passes until LastSeasonClaimed clears the pool id.
        return HasPool() && master.meta.ServerTimeNow() >= poolEndTs;
    }

    public bool SeasonToStart()
    {
        return !HasPool();
    }

    public void LastSeasonClaimed()
    {
        // The season is recorded as scored so PoolLoaded drops it if it is returned again; a fresh
        // defense on a new map follows and must be saved before the next pool is joined.
        this.master.pdata.lastPvpPoolScored = this.activePoolId;
        this.activePoolId = string.Empty;
        this.master.pdata.pvpSeasonsClaimed++;
        Alliance.myOldCurrentPoints = 0;
        InitNewOwnDefense(true);
        Refresh();
    }
    #endregion

    #region Misc Public Functions
    public void RequestRefresh()
    {
        this.refreshed = false;
    }
    #endregion
    #region Play Multiplayer - Find match Logic

    /// <summary>
    /// Drops the head opponent. When the list is then empty it returns true, zeroes findMatchListTs
    /// so the next RunBackendOp fetches opponents, and keeps startAfterwards for ParseMatches;
    /// otherwise the next opponent loads only when startAfterwards is set.
    /// </summary>
    public bool SkipMatch(bool startAfterwards = false)
    {
        if (findMatchDefenses.Count > 0)
        {
            findMatchDefenses.RemoveAt(0);
        }

        if (findMatchDefenses.Count == 0)
        {
            if (NanoMeta.debugLogging)
                Debug.Log("Run out of targets, fetch a new list");
            findMatchListTs = 0;
            startAfterLoad = startAfterwards;
            return true;
        }
        else
        {
            if (startAfterwards)
            {
                LoadNextMatch();
            }
        }
        return false;
    }

    public void LoadNextMatch()
    {
        if (findMatchDefenses.Count > 0)
        {
            // Clearing activeRevenge makes MatchOver treat the battle as a normal match rather
            // than a revenge.
            activeRevenge = null;
            var def = findMatchDefenses[0];
            if (def.defender == null || string.IsNullOrEmpty(def.defender.pid))
            {
                if (NanoMeta.debugLogging)
                    Debug.Log("First match in list has no defender!");
                // Heads without a defender id are dropped one by one until a playable one or an
                // empty list remains.
                findMatchDefenses.RemoveAt(0);
                LoadNextMatch();
                return;
            }

            if (NanoMeta.debugLogging)
                Debug.Log("## pvp against " + def.defender.alias);
            PlanningWindow.PrepareForReturn(PopupId.pvpArena);
            master.map.SetActiveMap(def.lmap, def);
            master.map.LoadLevel(GameMap.MapLoadType.normal);
            
        }
        else
        {
            GenericPopup.instance.Activate(LS.Get("w.pvp.text.no_targets_pop_up_title"), LS.Get("w.pvp.text.no_targets_pop_up_text"));
        }
    }

    /// <summary>
    /// Works in two steps: without a defense it shows the loading popup and requests the attacker's
    /// defense. DefenseLoadDone fills match.defense and calls back here, and this call then loads
    /// the map.
    /// </summary>
    public void StartRevenge(MultiplayerHistoryMatch match)
    {
        this.activeRevenge = match;

        if (match.defense == null)
        {
            master.popups.Show(PopupId.loading);
            master.meta.LoadDefense(match.attacker.pid);
        }
        else
        {
            // Passes the history popup id, where LoadNextMatch passes the arena id.
            PlanningWindow.PrepareForReturn(PopupId.defenseHistory);

            master.map.SetActiveMap(match.defense.lmap, match.defense);
            master.map.LoadLevel(GameMap.MapLoadType.normal);
        }
    }
    #endregion

    #region UGUI Events
    public void PlayMultiplayerClicked()
    {
        if (!this.MustSetupDefense())
        {
            LoadNextMatch();
        }
        else
        {
            // Shown whenever MustSetupDefense holds, that is, before a defense exists and is
            // stored.
            GenericPopup.instance.Activate(LS.Get("w.pvp.text.must_defend_pop_up_title"), LS.Get("w.pvp.text.must_defend_pop_up_text"));
        }
    }

    public void ConfigureMultiplayerClicked()
    {
        master.map.SetActiveMap(ownDefense.lmap, ownDefense);
        master.map.LoadLevel(GameMap.MapLoadType.configure);
    }

    public void HistoryClicked()
    {
        this.master.popups.Show(PopupId.defenseHistory);
    }

    public void LeagueBadgesClicked()
    {
        this.master.trainerOverlay.Activate(TrainerOverlay.Id.arena_leagues);
    }
    #endregion
}
