/*
 * Holds the game's balance tables and formulas as static read-only values and small pure
 * functions, grouped into nested classes: mission stubs, map combat, stat bonuses, the meta
 * economy, multiplayer trophies and chest contents. Several values are built from others in the
 * same class, such as turn counts from GameMap.TURNS_PER_SECOND and counter damage from
 * basicBotAttackTime, so declaration order matters. Chest weights are stored in a fixed index
 * order that BaseChestItem decodes. ItemsInUse keeps the player's chosen heroes in an array sized
 * by Config.Map.maxPlayerIngameHeroes, plus one hack value, and can copy, clear and round-trip
 * them through JSON.
 */
using System;
using UnityEngine;

public static class Config {
    // Mission stats
    public static readonly MissionStub[][] missionStubs =
    {
        new [] {new MissionStub(1, 120, 100)},
        new [] {new MissionStub(1, 180, 50), new MissionStub(2, 120, 100)},
        new [] {new MissionStub(3, 2400, 150), new MissionStub(4, 600, 300)},
        new [] {new MissionStub(5, 7200, 300), new MissionStub(7, 1800, 600)},
        new [] {new MissionStub(9, 14400, 450), new MissionStub(13, 3600, 900)},
        new [] {new MissionStub(11, 21600, 625), new MissionStub(16, 7200, 1250)},
        new [] {new MissionStub(13, 32400, 875), new MissionStub(19, 10800, 1750)},
        new [] {new MissionStub(15, 43200, 1250), new MissionStub(22, 14400, 2500)},
        new [] {new MissionStub(17, 54000, 1750), new MissionStub(25, 18000, 3500)},
        new [] {new MissionStub(19, 75600, 2250), new MissionStub(28, 25200, 4500)},
        new [] {new MissionStub(21, 129600, 2750), new MissionStub(31, 43200, 5500)},
    };

    /// <summary>
    /// Plain value type with public mutable fields, so assigning a stub copies all three numbers.
    /// </summary>
    public struct MissionStub{
        public int power;
        public int duration;
        public int cost;
        public MissionStub(int power, int duration, int cost)
        {
            this.power=power;
            this.duration=duration;
            this.cost=cost;
        }
    }

    #region Map stats

    public static class Map{

        /// <summary>
        /// Map numbers are split into ranges by these bounds: normal maps end at 5999, multiplayer
        /// uses world 6000 with maps from 6001, and warp uses world 9000 with maps from 9001.
        /// </summary>
        public static readonly int LAST_NORMAL_MAP= 5999;
        public static readonly int MULTI_WORLD_NO=6000; // special world number for multi
        public static readonly int WARP_WORLD_NO=9000;
        public static readonly int FIRST_WARP_MAP= 9001;
        public static readonly int FIRST_MULTI_MAP=6001;

        /// <summary>
        /// ItemsInUse allocates its hero array with exactly this many slots.
        /// </summary>
        public static readonly int maxPlayerIngameHeroes=2;

        public static readonly int timeLimitInSeconds=0;
        public static readonly int timeLimitInSecondsInMultiplayer=150;

        public static readonly int extraTimeToKillLast=0;

        public static readonly float handicapAtkMultiplier= 0.75f;
        public static readonly float handicapBodyMultiplier= 0.75f;

        /// <summary>
        /// 121 is 11 squared, so these ranges are meant to be compared against squared distances,
        /// which avoids a square root.
        /// </summary>
        public static readonly int squaredHomeDefenderRange = 121;
        public static readonly int squaredCrusaderRange=  121; // 11 squares from home

        public static readonly float attackBonusPerBot= 1f/3; // in basic bots atk

        public static readonly float scrapFromCorpse= 3.5f;
        public static readonly float botSizeToScrapMultiplier=5f;
        public static readonly float playerScrapInflationPerSecond=1.002f;

        public static readonly float freezeFromSpawnInSeconds= 1/5f;
        public static readonly float corpseDecayInSeconds= 12;

        public static readonly float squaresPerSecondWithSpeed100= 5;
        public static readonly float multiplierForDrag= 2;

        public static readonly float basicBotAttackTime= 0.5f;

        /// <summary>
        /// Floating product, so half a second in turns keeps a fractional part when the turn rate
        /// is odd.
        /// </summary>
        public static readonly float turnsToDie= 0.5f*GameMap.TURNS_PER_SECOND;

        public static readonly int moveDelayFromCrushInTurns= GameMap.TURNS_PER_SECOND;

        public static readonly float rageDamageMultiplierForBasicsVsBots= 4;
        public static readonly float rageMoveDelayMultiplierForAllBots= 0.769f;

        public static readonly float resurrectFrequenceInSeconds= 1.5f;

        public static readonly int minDelayToFirstHero=5*GameMap.TURNS_PER_SECOND;
        public static readonly int minDelayToSecondHero=5*GameMap.TURNS_PER_SECOND;

        public static readonly float heroAggroMaxRange=10; // lower to make hunts harder
        public static readonly float heroHuntBasicMaxRange=20;
        public static readonly int heroHuntCheckOldTurnLimit= GameMap.TURNS_PER_SECOND*1;
        /// <summary>
        /// Multiplication runs before the integer division, so fractions of a second are truncated
        /// to whole turns; a rate of 15 turns per second would give 15*5/10 = 7.
        /// </summary>
        public static readonly int heroKeepSameHuntTargetMinTurns= GameMap.TURNS_PER_SECOND*5/10;
        public static readonly int heroAvoidTimeInTurns= GameMap.TURNS_PER_SECOND*3/10;
        public static readonly int heroAvoidBuildingTimeInTurns= GameMap.TURNS_PER_SECOND*4/10;
        public static readonly int heroAvoidBlockerTimeInTurns= GameMap.TURNS_PER_SECOND*1/10;
        /// <summary>
        /// Squared distance limits: 49 is 7 squared and 100 is 10 squared.
        /// </summary>
        public static readonly int heroToBuildingCloserRangeLimit= 7*7;
        public static readonly int heroToBuildingLongerRangeLimit= 10*10;

        public static readonly int heroDropOnDemandTriggerRange= 5;
        public static readonly int heroDropOnDemandDelayInTurns= GameMap.TURNS_PER_SECOND;

        public static readonly float nukeHeroHpMultiplier= 0.5f;
        public static readonly float nukeHeroFreezeInSeconds= 2;
        public static readonly float dropBlockDamageToHero= 550;

        /// <summary>
        /// 1800f forces floating division, so the result is not truncated whatever the turn rate.
        /// </summary>
        public static readonly float acidDamagePer3Turns= 1800f/GameMap.TURNS_PER_SECOND;
        public static readonly float acidDamageMultiplierVsHero= 2;

        public static readonly float turretAttacksPerSecond= 3;
        public static readonly int turretDamagePerAttack= 900;
        public static readonly float turretRange= 10;

        public static readonly float secondsToDieWithoutHome= 10;
        public static readonly float secondsToDieWithoutHomeForHero= 20;

        public static readonly float damageMultiplierVsBreakables= 1f/4; // applies to spawn holes, breakables and bonus buildings
        public static readonly float damageMultiplierVsBuildings= 1f/4; // applies to regular building blocks
        public static readonly float damageMultiplierVsPlayerBase= 1f/8; // applies to player team base
        public static readonly float damageMultiplierVsTurrets= 0f;
        public static readonly int nukeSpawnWindow=120; // no spawns between nukes
        public static readonly int scrapTriggerForWave=100;
        public static readonly float maxScrapPerBuilding=300;
        public static readonly int maxBotReserve=99;
        public static readonly float dropBlockDamageToBuilding=80;
        public static readonly float dropBlockDamageToPlayerSpawn=40;
        public static readonly float rageDamageMultiplierForBasicsVsBuildings=1.5f;

        public static readonly float bigWaveScrapThresholdMultiplier=1.8f;
        public static readonly float bigWaveScrapMultiplier=5f/3f;
        /// <summary>
        /// Derived from basicBotAttackTime declared earlier in this class; static initializers run
        /// in textual order, so moving that field below would make this read 0. Here 0.9*0.5 =
        /// 0.45.
        /// </summary>
        public static readonly float scrapFromSingleSpawnPointHit=0.9f*basicBotAttackTime;
        /// <summary>
        /// 0.7*0.5 = 0.35 scrap per hit.
        /// </summary>
        public static readonly float scrapFromSingleBonusBuildingHit=0.7f*basicBotAttackTime;

        public static readonly int playerSpawnBaseHP=3000;
        public static readonly int weakEnemySpawnBaseHP= 3000;
        /// <summary>
        /// Depends on weakEnemySpawnBaseHP being declared above it; evaluates to 6000.
        /// </summary>
        public static readonly int toughEnemySpawnBaseHP= weakEnemySpawnBaseHP*2;
        public static readonly int bonusBuildingBaseHP=3000;
        public static readonly int turretHP=4000;
        public static readonly float botReserveAtkMultiplier=1;
        /// <summary>
        /// 600*0.5 = 300.
        /// </summary>
        public static readonly float genericBuildingCounterDamage=600*basicBotAttackTime;
        /// <summary>
        /// Two entries, each given in turns.
        /// </summary>
        public static readonly int[] bonusBuildingArrivalTurn= { 8 * GameMap.TURNS_PER_SECOND,
                                                                20 * GameMap.TURNS_PER_SECOND };
        public static readonly int[] bonusBuildingStayingTime= {40 * GameMap.TURNS_PER_SECOND,
                                                                60 * GameMap.TURNS_PER_SECOND};
        public static readonly float bonusBuildingTimeoutFreezeFromHit= 1;
        public static readonly float bonusBuildingDepartureWarningThreshold= 4;
        public static readonly int multiplierForDepartureSpeedAtEnd= 5;
        public static readonly float boostTargetingTargetSpeed= 0.05f;
        public static readonly float boostTargetingSpeedModifier= 0.1f;

        public static readonly float delayAfterVictory= 1.5f; //waiting time between post loot and map outro

        /// <summary>
        /// Linear: level 3 gives 0.3.
        /// </summary>
        public static float HackBonus(int level) => level * 0.1f;

        /// <summary>
        /// turn%10 yields 0..9, so the multiplier cycles from 1.0 to 1.9; turn 23 gives 1.3. A
        /// negative turn keeps a negative remainder in C#, so -3 gives 0.7.
        /// </summary>
        public static float EnemyHeroCooldownMultiplier(int turn) => 1+((turn%10)*0.1f);

        /// <summary>
        /// Chance rises toward 1 as spawns pass without a bigger wave. Common: 0 spawns gives 0, 2
        /// gives 0.5, 6 gives 0.75. Rare: 6 spawns gives 0.5. Any other rule gives 0.
        /// </summary>
        public static float ChanceForBiggerWave(MapRoot.SpecialRule rule, int spawnsSinceLastBiggerWave) {
            if(rule==MapRoot.SpecialRule.commonBiggerWaves){
                return 1f-2f/(spawnsSinceLastBiggerWave+2);
            }
            if(rule==MapRoot.SpecialRule.rareBiggerWaves){
                return 1f-6f/(spawnsSinceLastBiggerWave+6);
            }
            return 0.0f;
        }
        /// <summary>
        /// Levels 0 and 1 give 1, which matches 1.05^0 at level 1; level 2 gives 1.05, level 5
        /// gives 1.05^4 ≈ 1.2155.
        /// </summary>
        public static float MultiplierForSpawnPointHp(int level){ // this is for multi fairness, to make old maps harder
            if(level<2){
                return 1f;
            }
            return Mathf.Pow(1.05f, level-1);
        }
        /// <summary>
        /// Compounds 1.5% per level above 1 on the base and passes the result to RoundToInt; level
        /// 11 gives 3000*1.015^10 ≈ 3481.6, about 3482.
        /// </summary>
        public static int PlayerSpawnHp(int playerLevel){
            if(playerLevel<2) {
                return playerSpawnBaseHP;
            }
            return (Mathf.Pow(1.015f, playerLevel-1)*playerSpawnBaseHP).RoundToInt();
        }
        /// <summary>
        /// Same curve as MultiplierForSpawnPointHp: 1 below level 2, then 1.05^(level-1).
        /// </summary>
        public static float TurretDamageMultiplier(int level){ // this is for multi fairness, to make old maps harder
            if(level<2){
                return 1f;
            }
            return Mathf.Pow(1.05f, level-1);
        }
        /// <summary>
        /// Base is 800*0.5 = 400 at levels 1 and below; level 3 gives 400*1.05^2 = 441.
        /// </summary>
        public static float BaseSpawnCounterDamage(int level){ // this is for multi fairness, to make old maps harder
            int effectiveness = Mathf.Max(0, level-1);
            return 800*basicBotAttackTime * Mathf.Pow(1.05f, effectiveness);
        }
        /// <summary>
        /// Same curve as the spawn point and turret damage multipliers.
        /// </summary>
        public static float MultiplierForTurretHp(int level){ // this is for multi fairness, to make old maps harder
            if(level<2){
                return 1f;
            }
            return Mathf.Pow(1.05f, level-1);
        }
        /// <summary>
        /// The bonus building number scales linearly: building 0 gives 0.5 and building 1 gives 1.0
        /// before the level factor; building 1 at level 3 gives 1.0*1.1^2 = 1.21.
        /// </summary>
        public static float MultiplierForBonusBuildingHp(int bonusBuildingNo, int level){ // this is for multi fairness, to make old maps harder
            var effectiveness = Mathf.Max(level-1, 0);
            return (bonusBuildingNo+1) / 2.0f * Mathf.Pow(1.1f, effectiveness);

        }
        /// <summary>
        /// Base 600*0.5 = 300, compounding 5% per level above 1; level 3 gives 330.75.
        /// </summary>
        public static float BonusBuildingCounterDamage(int level){ // this is for multi fairness, to make old maps harder
            var effectiveness = Mathf.Max(0, level-1);
            return 600*basicBotAttackTime * Mathf.Pow(1.05f, effectiveness);

        }
    }
    #endregion

    #region Stats
    public static class Stats{
        public static readonly int baseCooldown= 20;
        public static readonly int baseCooldownForLasting= 25;
        public static readonly float acceleratedMultiplier= 1f/2;

        public static readonly int skillMaxLevel=5;
        public static readonly float specialDurationPerLevel=1;
        public static readonly int specialDamagePerLevel=1000;
        public static readonly int specialEffectValuePerLevel=10;
        public static readonly float specialPercentPerLevel=0.1f;

        /// <summary>
        /// Per-level step for the larger bonuses: nothing at levels 0 and 1, then level+8, so level
        /// 2 gives 10 and level 3 gives 11.
        /// </summary>
        public static int BiggerStatEffect(int level)
        {
            if (level < 2) {
                return 0;
            }
            return level + 8;
        }

        /// <summary>
        /// Sum of BiggerStatEffect over levels 2..level as an arithmetic series,
        /// (first+last)*count/2. Level 4 gives (10+12)*3/2 = 33 = 10+11+12. The terms are
        /// consecutive integers, so the integer division is exact.
        /// </summary>
        private static int CumulativeBiggerStateEffect(int level) {
            if (level < 2) {
                return 0;
            }
            return ((BiggerStatEffect(2) + BiggerStatEffect(level)) * (level - 1) / 2);
        }

        /// <summary>
        /// Smaller step starts one level later: nothing below 3, then level+4, so level 3 gives 7.
        /// </summary>
        public static int SmallerStatEffect(int level)
        {
            if (level < 3) {
                return 0;
            }
            return level + 4;
        }

        /// <summary>
        /// Sum of SmallerStatEffect over 3..level: level 5 gives (7+9)*3/2 = 24 = 7+8+9.
        /// </summary>
        private static int CumulativeSmallerStateEffect(int level) {
            if (level < 3) {
                return 0;
            }
            return ((SmallerStatEffect(3) + SmallerStatEffect(level)) * (level - 2) / 2);
        }
        public static int BasicBotAtkBonus(int level) => CumulativeBiggerStateEffect(level);
        public static int BasicBotDefBonus(int level) => CumulativeBiggerStateEffect(level);
        /// <summary>
        /// Equipping counts as one extra level before the sum, so level 3 gives 21 normally and 33
        /// when equipped.
        /// </summary>
        public static int HeroAtkBonus(int level, bool equipped=false) {
            if(equipped) level++;
            return CumulativeBiggerStateEffect(level);
        }
        public static int HeroDefBonus(int level, bool equipped=false) {
            if(equipped) level++;
            return CumulativeBiggerStateEffect(level);
        }
        /// <summary>
        /// Not cumulative: one point per level above 2, so level 5 gives 3, or 4 when equipped.
        /// </summary>
        public static int HeroCooldownBonus(int level, bool equipped=false) {
            if(equipped) level++;
            return Mathf.Max(0, level - 2);
        }
        /// <summary>
        /// Uses the smaller series, so nothing appears until the effective level reaches 3.
        /// </summary>
        public static int HeroAtkSpeedBonus(int level, bool equipped=false) {
            if(equipped) level++;
            return CumulativeSmallerStateEffect(level);
        }

        /// <summary>
        /// Turns a whole percent into a factor: 25 gives 1.25, -10 gives 0.9.
        /// </summary>
        public static float BonusPercentAsMultiplier(int percent) => 1f+percent*0.01f;

        // common stuff
        public static float SpecialDuration(int lvl) => 4+lvl*specialDurationPerLevel;

        /// <summary>
        /// Level 3 gives 2000+3*1000 = 5000.
        /// </summary>
        public static int SpecialDamage(int lvl) => 2000+lvl*specialDamagePerLevel;

        /// <summary>
        /// Level 2 gives 30.
        /// </summary>
        public static int SpecialEffectValue(int lvl) => 10+lvl*specialEffectValuePerLevel;

        /// <summary>
        /// Level 5 gives 0.2+0.5 = 0.7.
        /// </summary>
        public static float SpecialPercent(int lvl) => 0.2f+lvl*specialPercentPerLevel;
    }
    #endregion

    #region Meta Balance

    public static class MetaBalance {
        // gameplay balance
        public static readonly int initialCash=0;
        public static readonly int initialTokens= 20;
        public static readonly int maxEnergy= 7;
        public static readonly int secondsToReplenishEnergy=720;
        public static readonly int maxBonusBuildings= 2;

        // xp
        private static readonly int[] xpNeed={0,60,80,90,100,110,120,130,140,150,160,170,190,210,230,250,270,300,330,360,390,420,450,480,510,540,570,600,630,680,0};

        /// <summary>
        /// FindCurrentLevel stops here; xpNeed has 31 entries, so its loop reads at most indexes
        /// 1..29.
        /// </summary>
        public static int maxXpLevel = 30;
        public static readonly int maxBotLevel = 10;

        // world unlock
        private static readonly int[] worldUnlockCash = {0,500,600,700,800,900,1000,1250,1500};

        // merchants
        private static int[] gearTokenCost ={0,2,5,10,15,30,50,70,90,120,150};

        // recycle
        public static readonly int minGearLevelToSell= 2;

        // rewarded video
        public static readonly int videoAdReward=500;
        public static readonly int videoAdsPerTrader=2;
        private static int[] dropRecycleValue ={0, 5,5,25,25,50,50};

        // craftCost
        private static int[] craftCost= {0,50,200,500,1500,2000,2000,3000,4000,5000,6000,};
        private static int[] craftCostLate= {0,  0,500,1000,1500,2000,2500,2500,3000,4000,5000,};

        // daily missions
        public static readonly int maxOpenDailyMissions=3;
        /// <summary>
        /// 4*60*60*2 = 28800 seconds.
        /// </summary>
        public static readonly int dailyMissionsRecreateTime=4*60*60*2; // 8 hours
        public static readonly int killMissionHeroValue=100;
        public static readonly int killMissionSecondLimit=120;

        // achievements
        public static readonly int easyAchievementReward=5;
        public static readonly int moderateAchievementReward=8;
        public static readonly int hardAchievementReward=10;
        public static readonly int extremeAchievementReward=20;

        // shop
        public static readonly int buyFullEnergyTokenCost=5;
        public static readonly int buyFullPvpEnergyTokenCost=5;
        public static readonly float chanceOfTokenTitanPieces = 0.7f;
        public static readonly float chanceOfCashTitanPieces = 0.5f;
        public static readonly int shopRefreshFrequency=4*60*60;

        // warp related
        public static readonly int warpClosedTime= 60 * 120;
        public static readonly int warpFullDamage=100; // how much damage will reach the base
        public static readonly int warpMaxLives= 3;

        public static int[] warpShardThresholds = {0,5,10,20,40,60,80,100,120,150,200,300,500,1000,2000,5000,10000,
                                            10000000}; // last item not shown in UI
        public static int[] warpRewards =         {0,500,1000,2000,3000,4000,5000,6000,8000,10000,12500,15000,20000,25000,30000,40000,50000,
                                            500000};


        public static readonly int recreateMissionCost=1;
        public static readonly int freeToDiscardCostLimit=99; // mission cost limit where "trash it" is free
        public static readonly int levelOneMissionLimitIfHasUnlockedLevelTwo=10;
        public static readonly int levelOneFinalMissionLimit=20;
        public static readonly int tokensFromDailyTokenChest=2*10;
        public static readonly int newAllianceCost= 10;
        public static readonly int maxFriends=9;

        /// <summary>
        /// World 1 and below are never star-locked. World 2 needs one star per map in earlier
        /// worlds and world 3 needs 1.5 per map; from world 4 on it needs two per map plus
        /// firstMapNoInWorld-20-tutorialMaps when that is positive. With 5 tutorial maps and a
        /// world starting at map 46: 40 earlier maps, so 80+21 = 101.
        /// </summary>
        public static int StarLockLimit(int worldNo, int firstMapNoInWorld, int tutorialMaps){
            if( worldNo < 2 ){
                return 0;
            }
            var totalMapsInPreviousWorlds = firstMapNoInWorld - tutorialMaps -1;
            if( worldNo == 2 ){
                return totalMapsInPreviousWorlds;
            }
            if( worldNo == 3 ){
                return totalMapsInPreviousWorlds*3/2;
            }

            var limit= totalMapsInPreviousWorlds*2;
            var firstMapOfCurrentWorld= firstMapNoInWorld-20-tutorialMaps;
            if(firstMapOfCurrentWorld>0)
                limit+=firstMapOfCurrentWorld;

            return limit;
        }

        /// <summary>
        /// Direct lookup with no bounds check: level 1 gives 60, level 30 gives the trailing 0, and
        /// a level outside 0..30 throws IndexOutOfRangeException.
        /// </summary>
        public static int XpToNextLevel(int currentLevel){
            return xpNeed[currentLevel];
        }

        /// <summary>
        /// Subtracts each level's need from xp until the rest is too small, leaving the progress
        /// inside the current level in xp. 150 xp: minus 60 leaves 90, minus 80 leaves 10, and 10
        /// &lt; 90 stops at level 3 with xp 10. At maxXpLevel the loop ends and any leftover xp
        /// stays.
        /// </summary>
        public static int FindCurrentLevel(ref int xp){
            var currentLevel= 1;

            for(; currentLevel<maxXpLevel; currentLevel++){
                var need= xpNeed[currentLevel];
                if(xp<need)
                    break;
                xp-=need;
            }
            return currentLevel;
        }
        public static int XpFromMap(int threat, int stars){
            return 0;
        }

        public static int XpFromEquip(){
            return 10;
        }
        public static int XpFromPromote(){
            return 50;
        }

        public static int TokensFromNewLevel(int newLevel){
            return 3;
        }

        public static int CashFromNewLevel(int newLevel){
            return 0;
        }

        /// <summary>
        /// Clamped, so world 12 pays the last entry (1500) and a negative world pays 0.
        /// </summary>
        public static int CashFromWorldUnlock(int worldNo){
            return worldUnlockCash[Mathf.Clamp(worldNo, 0,worldUnlockCash.Length-1)];
        }

        /// <summary>
        /// Stars multiply the cash by 5 unless the map was farmed or no stars were won: tier 3 with
        /// 2 stars gives (6+18)*5 = 120, farmed gives 24.
        /// </summary>
        public static int CashFromMapPlay(int rewardTier, int stars, bool farmed){

            var starMultiplier= farmed || stars==0 ? 1 : 5;
            return (rewardTier*2+18)*starMultiplier;
        }

        /// <summary>
        /// threat/3 is integer division: threat 30 with stars gives (10+20)*5 = 150, without stars
        /// 30.
        /// </summary>
        public static int CashFromPvpMatch(int threat, int stars){
            var winRatio= stars==0 ? 1 : 5;
            return (threat/3+20)*winRatio;
        }


        public static int LimitedPlayerLevel(int playerLevel){
            // Caps at twice maxBotLevel, which is 20.
            return Mathf.Min(playerLevel, maxBotLevel*2);
        }

        public static int TicketMerchantCost() => 0;
        public static int TicketReserveLimitForSellingMore(int playerLevel) => 30;

        /// <summary>
        /// Integer division: level 1 gives 15/5 = 3, and any level of 20 or more gives 34/5 = 6.
        /// </summary>
        public static int TicketsSold(int playerLevel)
        {
            return (LimitedPlayerLevel(playerLevel) + 14) / 5;
        }

        /// <summary>
        /// Price per unit is chosen by gear level and then multiplied by count; levels below 2 use
        /// the 200 rate.
        /// </summary>
        public static int DropMerchantCost(int partNo, int count){
            var level= NanoPart.GearLevel(partNo);
            if(level>5)
                return 5000*count;
            if(level==5)
                return 4000*count;
            if(level==4)
                return 2500*count;
            if(level==3)
                return 2000*count;
            if(level==2)
                return 250*count;
            return 200*count;
        }

        /// <summary>
        /// No clamp: gearTokenCost has 11 entries, so gear levels 0..10 are valid and others throw.
        /// </summary>
        public static int GearMerchantTokenCost(int id)
        {
            return gearTokenCost[NanoPart.GearLevel(id)];
        }

        public static int BotPieceCost(int piecesNeeded){
            switch(piecesNeeded){
                case 4: return 3000;
                case 3: return 2000;
                default: return 1000;
            }
        }

        /// <summary>
        /// Drops use the clamped recycle table; other parts yield ten times their token cost, so a
        /// level 3 gear gives 10*10 = 100.
        /// </summary>
        public static int MetalFromRecycle(int partNo)
        {
            if(NanoPart.IsDrop(partNo))
                return dropRecycleValue[Mathf.Clamp(NanoPart.GearLevel(partNo), 0, dropRecycleValue.Length-1)];

            return GearMerchantTokenCost(partNo)*10;
        }
        /// <summary>
        /// Picks the late table for late gear, where level 1 costs 0; both tables have 11 entries
        /// and are indexed without a clamp.
        /// </summary>
        public static int CraftCost(int partNo){
            var level= NanoPart.GearLevel(partNo);
            return NanoPart.IsLateGear(partNo) ? craftCostLate[level] : craftCost[level];
        }

        public static int TokensFromMission(MetaMission.Length length){

            switch(length){
                case MetaMission.Length.s:
                    return 2;
                case MetaMission.Length.m:
                    return 3;
                case MetaMission.Length.l:
                    return 4;
                default:
                    return 0;
            }

        }

        /// <summary>
        /// The cases are the literal values of the four achievement reward fields, easy 5 through
        /// extreme 20, so changing those fields without these cases leaves rank 0.
        /// </summary>
        public static int RewardToMedalRank(int reward){
            switch(reward){
                case 20:
                    return 4;
                case 10:
                    return 3;
                case 8:
                    return 2;
                case 5:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Grows with the capped level: level 0 gives 50, level 20 gives 100.
        /// </summary>
        private static float TokenMetalDivider(int limitedLevel) => 50 + limitedLevel*2.5f;

        /// <summary>
        /// Rounds up, so any positive count costs at least one token; 1000 at level 20 gives
        /// 1000*0.3/100 = 3.
        /// </summary>
        public static int MetalPileTokenCost(int count, int limitedLevel) => Mathf.CeilToInt(count*0.3f/TokenMetalDivider(limitedLevel));

        public static int PartTokenCost(int cost, int limitedLevel) => Mathf.CeilToInt(cost*0.2f/TokenMetalDivider(limitedLevel));

        public static int BotPieceTokenCost(int cost) => Mathf.CeilToInt(cost/100f);

        /// <summary>
        /// Half the missing cash over the divider, rounded up: 150 missing at level 0 gives 75/50 =
        /// 1.5, so 2.
        /// </summary>
        public static int TokenCostOfMissingCash(int missingCash, int limitedLevel) =>  Mathf.CeilToInt(missingCash*0.5f/TokenMetalDivider(limitedLevel));

        /// <summary>
        /// One token per 20 minutes up to 6 hours, then one per 30 minutes plus 6. The switch jumps
        /// the price: 21600 costs 18, 21601 costs 13+6 = 19, 43200 costs 24+6 = 30.
        /// </summary>
        public static int TokenCostOfTimeJump(int secs){ // skip instead of boost
            if(secs>21600) // 6h
                return Mathf.CeilToInt(secs/1800f)+6;
            return Mathf.CeilToInt(secs/1200f);
        }


        /// <summary>
        /// The range for the next warp map is the four-map band for the current win count, capped
        /// at the last map: 0 wins gives 10..13, 2 wins gives 18..21.
        /// </summary>
        public static int WarpMapToPlay(int previousMapNo, int previousMapsWon, int lastOpenMapNo, int warpBestResult){
                var minMap= MinWarpMapNo(previousMapsWon);
                var maxMap= Mathf.Min(MinWarpMapNo(previousMapsWon+1)-1, NanoWorld.lastMapNo);
                return PUtils.Rnd(minMap, maxMap);
        }

        /// <summary>
        /// Four map numbers per previous win, starting at 10, never beyond NanoWorld.lastMapNo.
        /// </summary>
        private static int MinWarpMapNo(int previousWon){
            return Mathf.Min(previousWon*4+10, NanoWorld.lastMapNo);
        }

        /// <summary>
        /// Shards grow with the win streak: 2 earlier wins and 3 stars give 3*3 = 9.
        /// </summary>
        public static int WarpShardsFromWin(int previouslyWonWarpsMaps, int stars){
            var total=previouslyWonWarpsMaps+1;
            return total*stars;
        }


        /// <summary>
        /// warpShardThresholds and warpRewards are parallel 18-entry arrays, so the threshold index
        /// picks the reward directly: 25 shards reaches the 20 threshold at index 3, which pays
        /// 2000.
        /// </summary>
        public static int WarpCashReward(int shards){
            var ix= ThresholdIndex(warpShardThresholds, shards, false);
            return warpRewards[ix];
        }

        /// <summary>
        /// 25 shards gives 20; exactly 40 gives 40, since a threshold counts as reached when equal.
        /// </summary>
        public static int WarpPrevThreshold(int shards){
            return warpShardThresholds[ThresholdIndex(warpShardThresholds, shards, false)];
        }

        /// <summary>
        /// 25 shards gives 40; exactly 40 gives 60.
        /// </summary>
        public static int WarpNextThreshold(int shards){
            return warpShardThresholds[ThresholdIndex(warpShardThresholds, shards, true)];
        }

        /// <summary>
        /// Finds the first threshold strictly above value and returns its index when next is set,
        /// otherwise the one before. A value at or above every threshold returns the last index for
        /// both. A value below the first threshold returns -1 when next is false, which the warp
        /// methods would then use as an index.
        /// </summary>
        public static int ThresholdIndex(int[] thresholds, int value, bool next){
            for(var xx=0; xx<thresholds.Length; xx++){
                var v= thresholds[xx];
                if(v>value){
                    return next ? xx : xx-1;
                }
            }
            return thresholds.Length-1;
        }


        public static int BonusRolePower(int level){
            return level*2;
        }

        /// <summary>
        /// Mission skips cost as much as a jump twice as long: 3600 seconds becomes 7200, so 6
        /// tokens.
        /// </summary>
        public static int TokenCostOfTimeJumpForMission(int secs)
        {
            return TokenCostOfTimeJump(secs*2);
        }

        /// <summary>
        /// Chest level 6 with more than three picks costs 6/2+3 = 6 tokens, otherwise 10.
        /// </summary>
        public static int TokenCostOfExtraMissionShots(int chestLevel, int picksPossibleToAdd)
        {
            if(picksPossibleToAdd>3)
                return chestLevel/2+3;
            return chestLevel+4;
        }
    }
    #endregion

    // multiplayer pvp
    #region Multiplayer
    public static class Multiplayer {
        public static readonly int maxPvpEnergy=5;
        public static readonly int secondsToReplenishPvpEnergy=1200;
        public static readonly int startTrophies=1000;
        public static readonly int pvpMaxRank= 5;
        public static readonly int pvpSeasonMinSizeForRewards=6;

        /// <summary>
        /// Six entries, indexed by rank 0..5 in SeasonTokenReward.
        /// </summary>
        private static int[] poolTokensGroup0 = {0,25,30,40,50,65};
        public static readonly int matchHistoryReloadDelay=60;
        public static readonly int poolReloadDelay=300;
        public static readonly int findMatchReloadDelay=900;

        public static readonly int extraBotsPerDefeat=5;
        public static readonly int maxDefeatsCounted=10;

        public static readonly int buildingMinGap=3;
        public static readonly int homeMinSquaredFreeSpace=224;
        public static readonly int homeMinDirectSpace=13;
        public static readonly int homeMinSquaredFreeSpaceToSpawn=440;
        public static readonly int homeMinDirectSpaceToSpawn=19;

        /// <summary>
        /// Group 0 reads the table by rank, with no bounds check; group 1 always pays 5 and any
        /// other group 0.
        /// </summary>
        public static int SeasonTokenReward(int group, int rank){
            if(group==0)
                return poolTokensGroup0[rank];
            if(group==1)
                return 5;
            return 0;
        }

        /// <summary>
        /// Group 0 pays no cash, group 1 pays 1250 per rank, every other group 500 per rank: group
        /// 1 at rank 3 gives 3750.
        /// </summary>
        public static int SeasonCashReward(int group, int rank){
            if(group==0)
                return 0;
            if(group==1)
                return rank*1250;
            return rank*500;
        }

        /// <summary>
        /// The trophy gap is scaled by 300 and clamped to -0.8..1, so the result lies between 0.2
        /// and 2. A 1000-trophy winner against a 1150-trophy loser gives 1+0.5 = 1.5.
        /// </summary>
        private static float EloMultiplier(int winner, int loser){
            return 1f+(Mathf.Clamp((loser-winner)/300f, -0.8f, 1));
        }

        /// <summary>
        /// Wrapper around TrophiesModifier that keeps only the attacker's change.
        /// </summary>
        public static int AttackerTrophyMod(int attackerTrophies, int defenderTrophies, int result, int defeats){
            int forAttacker, forDefender;

            TrophiesModifier(attackerTrophies, defenderTrophies, result, defeats, out forAttacker, out forDefender);
            return forAttacker;
        }

        /// <summary>
        /// A zero result changes nothing for either side. Otherwise the Elo factor, scaled by
        /// recent defeats, sets a base of ten trophies. With factor 1.5 and result 1, the attacker
        /// gains 15 and the defender loses 15; with result 2, the attacker gains 30 and the
        /// defender still loses 15.
        /// </summary>
        public static void TrophiesModifier(int attackerTrophies, int defenderTrophies, int result, int defeats, out int forAttacker, out int forDefender){
            if(result==0){
                forAttacker= 0;
                forDefender= 0;
                return;
            }

            float emod= EloMultiplier(attackerTrophies, defenderTrophies);

            // added v1.1.2 to decrease swing for so many defeats
            if(defeats>0){
                // Each defeat removes a tenth, capped at nine: 3 defeats give 0.7 of the swing,
                // and 9 or more give 0.1.
                emod *= (10f-Mathf.Min(defeats,9))/10;
            }

            // The attacker's change is signed by result; the defender's is that rounded amount
            // once, against the result's sign: lost on an attacker's win, gained on a loss.
            forAttacker=(10*emod).RoundToInt()*result;
            forDefender=(-10*emod).RoundToInt()*Math.Sign(result);
        }


        /// <summary>
        /// Only the first attempt costs anything: rank 2 gives 250, and any earlier try makes it
        /// free.
        /// </summary>
        public static int SkipCost(int rank, int timesTriedToWin){
            if(timesTriedToWin>0)
                return 0;
            return rank*50+150;
        }

        /// <summary>
        /// Five bots per defeat, counting at most 10 defeats, so at most 50.
        /// </summary>
        public static int ExtraOwnBots(int defeats){
            if(defeats<1)
                return 0;
            return Mathf.Min(defeats, maxDefeatsCounted)*extraBotsPerDefeat;
        }

        /// <summary>
        /// Rank is clamped so that the effect is 0..4, and fewer spawn points get more bots each:
        /// rank 3 with one spawn point gives 2*7 = 14, and four or more points (or zero) use 2 per
        /// step.
        /// </summary>
        public static int ExtraEnemyBots(int pvpRank, int spawnPoints){
            var effectiveness = Mathf.Clamp(pvpRank-1, 0, pvpMaxRank-1);
            switch(spawnPoints){
                case 1: return effectiveness*7;
                case 2: return effectiveness*4;
                case 3: return effectiveness*3;
            }
            return effectiveness*2;
        }

        /// <summary>
        /// With pvpMaxRank 5, worlds 0..2 serve ranks below 3, 4 and 5, and worlds 5..8 serve ranks
        /// above 1..4. Any other world value serves every rank.
        /// </summary>
        public static bool MapUsedByRank(NanoLevelMap lmap, int rank){
            switch(lmap.pvpWorldForRank){
                case 0:
                    return rank<pvpMaxRank-2;
                case 1:
                    return rank<pvpMaxRank-1;
                case 2:
                    return rank<pvpMaxRank;
                case 5:
                    return rank>1;
                case 6:
                    return rank>2;
                case 7:
                    return rank>3;
                case 8:
                    return rank>4;
            }
            return true;
        }
    }

    #endregion

    public static class Chest {

        public static readonly int initialForcedPart = 12000;

        public static readonly int maxChestItemSlots = 10;

        /// <summary>
        /// The argument order must follow the ChestRatios constructor; the array it builds is in
        /// the index order BaseChestItem reads.
        /// </summary>
        public static ChestRatios chestRatio= new ChestRatios(
              4 /*cash*/ ,
              3/*paste*/,
              2/*xp*/,
              0/*tokens*/,
              1/*lowerGear*/);


        public static readonly float chanceOfHarvesterPieceDrop=0.8f;
        public static readonly float chanceOfBlueprintDrop=0.1f;
        public static readonly float chanceOfBlueprintDropLotsMissing=0.2f;


        /// <summary>
        /// Decodes an index of ChestRatios.ratios: 0 cash, 1 xp, 2 paste, 3 tokens, 4 lowerGear.
        /// Any index outside 1..4 also yields cash.
        /// </summary>
        public static ChestItem BaseChestItem(int ratioIndex){
            switch(ratioIndex){
                case 1:
                    return new ChestItem(ChestItem.Type.xp);
                case 2:
                    return new ChestItem(ChestItem.Type.paste);
                case 3:
                    return new ChestItem(ChestItem.Type.tokens);
                case 4:
                    return new ChestItem(ChestItem.Type.lowerGear);
                default:
                    return new ChestItem(ChestItem.Type.cash);
            }
        }

        /// <summary>
        /// Chest levels 1, 2 and any unlisted level give gear level 1.
        /// </summary>
        public static int LowerGearLevel(int chestLevel){
            switch(chestLevel){
                case 10: return PUtils.Rnd(4,6);
                case 9: return PUtils.Rnd(3,5);
                case 8: return PUtils.Rnd(3,4);
                case 7: return PUtils.Rnd(2,4);
                case 6: return PUtils.Rnd(2,3);
                case 5: return PUtils.Rnd(1,3);
                case 4: return PUtils.Rnd(1,2);
                case 3: return PUtils.Rnd(1,2);
                default: return 1;
            }
        }

        /// <summary>
        /// Levels outside 2..10 fall to the 20..30 range.
        /// </summary>
        private static int CashByLevel(int level){
            switch(level){
                case 10: return PUtils.Rnd(1100,1720);
                case 9: return PUtils.Rnd(900,1405);
                case 8: return PUtils.Rnd(700,1095);
                case 7: return PUtils.Rnd(500,780);
                case 6: return PUtils.Rnd(350,545);
                case 5: return PUtils.Rnd(250,390);
                case 4: return PUtils.Rnd(180,280);
                case 3: return PUtils.Rnd(120,190);
                case 2: return PUtils.Rnd(60,95);
                default: return PUtils.Rnd(20,30);
            }
        }

        /// <summary>
        /// The random cash passes through PUtils.RoundToRounder before it is returned.
        /// </summary>
        public static int CashItemValue(int chestLevel){
            var cash= CashByLevel(chestLevel);
            return PUtils.RoundToRounder(cash);
        }

        private static int NanopasteByLevel(int level){
            switch(level){
                case 10: return PUtils.Rnd(11,12);
                case 9: return PUtils.Rnd(10,11);
                case 8: return PUtils.Rnd(9,10);
                case 7: return PUtils.Rnd(6,7);
                case 6: return PUtils.Rnd(4,5);
                case 5: return PUtils.Rnd(3,4);
                case 4: return PUtils.Rnd(2,3);
                default: return 1;
            }
        }

        /// <summary>
        /// The result depends only on chest level.
        /// </summary>
        public static int PasteItemValue(int chestLevel, bool jackpot){
            return NanopasteByLevel(chestLevel);
        }

        /// <summary>
        /// Bounds use integer division: chest level 12 gives bounds 2 and 3, while a jackpot uses 2
        /// and 4 and then adds 2. Low levels can give a zero lower bound.
        /// </summary>
        public static int TokenItemValue(int chestLevel, bool jackpot){
            if(jackpot)
                return PUtils.Rnd(chestLevel/5, chestLevel/3)+2;
            return PUtils.Rnd(chestLevel/6, chestLevel/4);
        }

        /// <summary>
        /// Reads the xp table with the chest level as an xp level. The value is 10–15% of that
        /// need, truncated to int before the jackpot factor of 3, then rounded by
        /// PUtils.RoundToRounder. Chest level 5 gives 11..16 before rounding, and levels past 30
        /// throw.
        /// </summary>
        public static int XpItemValue(int chestLevel, bool jackpot){
            var multiplier= jackpot ? 3 : 1;
            return PUtils.RoundToRounder((int)(MetaBalance.XpToNextLevel(chestLevel)*UnityEngine.Random.Range(0.1f, 0.15f))*multiplier);
        }

        /// <summary>
        /// The constructor stores the weights as cash, xp, paste, tokens, lowerGear, swapping paste
        /// and xp from the parameter order. Config.Chest passes 4,3,2,0,1 and gets {4,2,3,0,1}.
        /// </summary>
        public struct ChestRatios{
            public int[] ratios;
            public ChestRatios(int cash, int paste, int xp, int tokens, int lowerGear){
                ratios= new int[]{cash, xp, paste, tokens, lowerGear};
            }
        }
    }
}

/// <summary>
/// Holds one loadout: up to maxPlayerIngameHeroes hero models, filled from the front, and one hack
/// value.
/// </summary>
public class ItemsInUse {

    /// <summary>
    /// Unused slots hold NanoBotModel.none; heroesInUse counts the filled slots at the front.
    /// </summary>
    private NanoBotModel[] heroes;
    private int heroesInUse;

    public int hack;

    /// <summary>
    /// The array must exist before Copy or Clear, since both write into it instead of allocating.
    /// </summary>
    public ItemsInUse(ItemsInUse source=null){

        heroes= new NanoBotModel[Config.Map.maxPlayerIngameHeroes];
        if(source!=null){
            Copy(source);
        } else {
            Clear();
        }
    }

    /// <summary>
    /// Element by element into this object's own array; both arrays share one constant length, so
    /// the indexes match.
    /// </summary>
    public void Copy(ItemsInUse source){
        for(var xx=0; xx<heroes.Length; xx++){
            heroes[xx]= source.heroes[xx];
        }
        heroesInUse=source.heroesInUse;
        hack= source.hack;
    }

    /// <summary>
    /// spareHacks keeps the current hack while the hero slots are reset.
    /// </summary>
    public void Clear(bool spareHacks=false){
        for(var xx=0; xx<heroes.Length; xx++){
            heroes[xx]= NanoBotModel.none;
        }
        heroesInUse=0;
        if(!spareHacks)
            hack= NanoPart.emptyHack;
    }

    /// <summary>
    /// Callers may pass a limit below the array length; the array length still caps it.
    /// </summary>
    public bool CanAddBotModel(int max) => heroesInUse<max && heroesInUse<heroes.Length;

    /// <summary>
    /// Adding a model already present, or adding to a full loadout, does nothing. Once cleared, the
    /// slots hold NanoBotModel.none, so adding none is also ignored.
    /// </summary>
    public void Add(NanoBotModel item){
        if(heroes.Contains(item) || !CanAddBotModel(heroes.Length)){
            return;
        }
        heroes[heroesInUse++]=item;
    }

    /// <summary>
    /// Returns the internal array itself, so changes made by the caller change this loadout.
    /// </summary>
    public NanoBotModel[] HeroesAsArray() => heroes;

    /// <summary>
    /// The array includes any NanoBotModel.none filler slots.
    /// </summary>
    public NanoBotModel RandomHero() => heroes.PickRandom();

    public bool InUse(NanoBotModel item) => heroes.Contains(item);

    /// <summary>
    /// Replaces only the first matching slot and leaves heroesInUse unchanged; a model that is
    /// absent leaves everything unchanged.
    /// </summary>
    public void ReplaceBot(NanoBotModel itemToRemove, NanoBotModel itemToAdd){
        var indexOfItemToRemove= Array.IndexOf(heroes, itemToRemove);
        if(indexOfItemToRemove != -1){
            heroes[indexOfItemToRemove]=itemToAdd;
        }
    }

    #region json
    /// <summary>
    /// Writes every slot, filler slots included, as the integer of its btype under "selectedBots",
    /// and the hack under "selectedHack".
    /// </summary>
    public void SerializeTo(Boomlagoon.JSON.JSONObject obj){
        var bots = new Boomlagoon.JSON.JSONArray();
        for(var xx=0;xx<heroes.Length; xx++){
            bots.Add((int)heroes[xx].btype);
        }
        obj.Add("selectedBots", bots);
        obj.Add("selectedHack", hack);
    }

    /// <summary>
    /// Starts from Clear, which resets both heroes and hack. A saved bot is kept only if Find
    /// returns a model with a level of at least 0 that is Elite, and only while maxBots allows.
    /// </summary>
    public void DeserializeFrom(Boomlagoon.JSON.JSONObject itemObj, int maxBots){
        Clear();

        // Next free slot; it advances with heroesInUse, so the two stay equal.
        var x=0;

        var bots= itemObj.GetArray("selectedBots");
        for(var xx=0; xx<bots.Length; xx++){
            var modelType= (NanoBotModel.Type)(int)bots[xx].Number;
            NanoBotModel model= NanoBotModel.Find(modelType);
            if(model!=null
                    && model.level>=0
                    && model.Elite()
                    && CanAddBotModel(maxBots) )
            {
                heroes[x++]=model;
                heroesInUse++;
            }
        }
    }
    #endregion
}
