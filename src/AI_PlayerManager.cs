/*
 * Drives one computer-controlled player. At setup it picks a faction- and difficulty-specific
 * AISettings entry and initializes the economy, production, expansion, combat, power and talent
 * managers that entry holds. AiManagerUpdate then ticks those managers: either all of them on
 * every call, or, with a nonzero think speed, one manager per think interval in a fixed cycle. The
 * production step gathers utility-scored ActionValues, keeps the top-rated share, picks one by
 * weighted random and reserves that choice for a few seconds. Entities and enemies reported before
 * InitializedAIManager runs are queued and applied during it, and HasLost and HasNothingLeft judge
 * defeat against the peak building count.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AI_PlayerManager
{
    /// <summary>
    /// Which manager the next think tick runs when think speeds are nonzero; AiManagerUpdate
    /// advances it Production, Economy, Combat, Talent, Power and back to Production.
    /// </summary>
    [HideInInspector]
    public AIManagers CurrentManager = AIManagers.AM_ProductionManager;
    public enum AIManagers
    {
        AM_ProductionManager,
        AM_EconomyManager,
        AM_CombatManager,
        AM_TalentManager,
        AM_PowerManager
    }

    
    /// <summary>
    /// Cast to int and used as an index into the matching faction's AiSettings list, so
    /// VERY_EASY_AI picks index 0 and VERY_HARD_AI index 4.
    /// </summary>
    [HideInInspector]
    public DifficultyLevel AIDifficultyLevel = DifficultyLevel.EASY_AI;

    /// <summary>
    /// One entry per faction, each holding its per-difficulty settings; InitializedAIManager picks
    /// from the entry whose Faction matches the player.
    /// </summary>
    public List<FactionAiSettings> AIDifficultySettings;
    /// <summary>
    /// Settings chosen at initialization; every manager call goes through it, and the _initialized
    /// checks keep updates and lose checks from using it before it is set.
    /// </summary>
    AISettings _selectedSetting;

    AIPlayer _player;

    /// <summary>
    /// Stays false until InitializedAIManager runs; while false, updates and lose checks return
    /// early and entity notifications are queued instead of applied.
    /// </summary>
    bool _initialized = false;

    [System.Serializable]
    public class FactionAiSettings
    {
        public List<AISettings> AiSettings;
        public FactionType Faction;
    }

    /// <summary>
    /// The numeric order of these members is the index into FactionAiSettings.AiSettings, so
    /// reordering them changes which settings each difficulty loads.
    /// </summary>
    public enum DifficultyLevel
    {
        VERY_EASY_AI,
        EASY_AI,
        MEDIUM_AI,
        HARD_AI,
        VERY_HARD_AI
    }


    /// <summary>
    /// Full configuration for one difficulty of one faction, together with the manager instances
    /// that run on it during play.
    /// </summary>
    [System.Serializable]
    public class AISettings
    {
        [Header("AI Difficulty")]
        public DifficultyLevel AIDifficultyLevel;

        [Header("Shrine Settings")]
        public ShrineSettings ShrineSettings;

        [Header("Think Settings")]
        public ThinkSettings ThinkSettings;

        [Header("Economy Settings")]
        public EconomySettings EconomySettings;

        [Header("Military Settings")]
        public MilitarySettings MilitarySettings;

        [Header("Building Settings")]
        public AI_Expansion_Build BuildExpansionSettings;

        [Header("Unit Settings")]
        public AI_Expansion_CreateUnits UnitExpansionSettings;

        [HideInInspector]
        public AI_TalentManager TalentManager;

        /// <summary>
        /// One power manager per faction, created with the settings object; they are private, so
        /// GetPowerManager is the only access to them.
        /// </summary>
        [HideInInspector]
        AI_MikaPowerManager MikaPowerManager = new AI_MikaPowerManager();

        AI_CharPowerManager CharPowerManager = new AI_CharPowerManager();

        AI_SuznPowerManager SuznPowerManager = new AI_SuznPowerManager();

        /// <summary>
        /// Maps FT_Mika to the Mika manager, FT_Char to the Char manager and FT_Sage to the Suzn
        /// manager; any other faction type yields null.
        /// </summary>
        public AI_PowerManager GetPowerManager(FactionType type)
        {
            switch (type)
            {
                case FactionType.FT_Mika:
                    return MikaPowerManager;
                case FactionType.FT_Char:
                    return CharPowerManager;
                case FactionType.FT_Sage:
                    return SuznPowerManager;
            }

            return null;
        }
    }

    [System.Serializable]
    public class MilitarySettings
    {
        [Header("Attack Party")]
        public bool CanAttack;
        public int AttackPartySize;
        public int MinimumAmountOfUnitsToAttack;
        public int ShrineAttackPartySize;
        public int AmountOfAttackParties;

        [Header("Hunter Party")]
        public bool CanHunt;
        public int HuntingPartySize;
        public int AmountOfHuntingParties;
        public int ResourcePatchesToClear;

        [Header("Defense")]
        public bool CanRetreat;
        public bool UsesPopulationSettings;
        public int PopulationIncreaseValueToKeepAttacking;

        public bool CanOnlyDefendBase = false;
        public float MaxDistanceFromBaseToDefend;

        public bool CanBuildTowers;
        public int AmountOfTowersToBuild;
        public bool BuildsTowersNearSettlement;
        public bool BuildsTowersNearShrine;

        [Header("Army Logic")]
        public bool CanCounterBuild;

        public float TimeToTakeNewRandomPosition;

        [HideInInspector]
        public AI_CombatManagerSage CombatManagerSage = new AI_CombatManagerSage();

        [HideInInspector]
        public AI_CombatManager CombatManager = new AI_CombatManager();

        [HideInInspector] 
        public List<BaseEntity> EnemySettlements = new List<BaseEntity>();

        [HideInInspector]
        public List<Vector3> AttackLocationsList = new List<Vector3>();

        /// <summary>
        /// Returns the Sage-specific manager for FT_Sage and the shared one for every other
        /// faction; the return type requires AI_CombatManagerSage to be an AI_CombatManager.
        /// </summary>
        public AI_CombatManager GetCombatManager(FactionType type)
        {
            if (type == FactionType.FT_Sage)
                return CombatManagerSage;

            return CombatManager;
        }
    }

    /// <summary>
    /// One scripted step. ExecuteHighestRatedAction issues its unit, building and research in that
    /// order, so a step may set one, two or all three.
    /// </summary>
    [System.Serializable]
    public class AiBuildOrder
    {
        [SerializeField]
        public ActionTypeBuilding BuildingType;
        [SerializeField]
        public ActionTypeUnit UnitType;
        [SerializeField]
        public ActionTypeResearch ResearchType;
    }

    [System.Serializable]
    public class EconomySettings
    {
        /// <summary>
        /// Choice kept from the last weighted pick. The production step retries it until the
        /// reservation window ends, then clears all three fields back to AT_None.
        /// </summary>
        [HideInInspector]
        public ActionTypeBuilding ReservedBuildingType;

        [HideInInspector]
        public ActionTypeUnit ReservedUnitType;

        [HideInInspector]
        public ActionTypeResearch ReservedResearchType;

        /// <summary>
        /// While PositionInList is below this array's length, the scripted list is followed instead
        /// of utility scoring.
        /// </summary>
        [SerializeField]
        [Header("BuildOrder")]
        public AiBuildOrder[] BuildOrderList;
        /// <summary>
        /// Index of the current build-order step; RestartAiPlayer resets it to 0.
        /// </summary>
        [HideInInspector]
        public int PositionInList = 0;

        [Header("Villagers")]
        public bool CanBuildWithMultiple = false;
        public int MaxAmountOfBuilders;
        public float TimeToWaitUntilRelocatingBuilding;

        public bool CanBuildNearShrines = false;
        public bool CanBuildForMapControl = false;
        public int MaxDistanceFromSpawnPointToBuild;

        public int MinimumAmountOfVillagersAliveToBuild;

        [Header("Settlement")]
        public bool CanBuildMultipleSettlements = false;
        public int MaxAmountOfSettlements;
        public int AmountNearCrystals = 0;

        [Header("Upgrades")]
        public bool CanUpgrade = false;
        public ResearchToComplete[] UpgradesToComplete;
        public int ReductionOfWeakerEntitiesWhenInNextTier;

        [Header("Trading")]
        public bool CanTrade = false;
        public float MinDistanceFromSettlementToBuild;
        public int AmountOfCaravans;

        [Header("Population")]
        public int PopulationReach;

        [Header("Resource Gathering")]
        public float MaxDistanceFromStorageToGather;

        public bool CanReassignWorkers = false;
        [Range(0, 5)]
        public int FoodToCrystalRatio;
        [Range(0.1f, 1f)]
        public float AllowForReassignDifferenceValue;

        /// <summary>
        /// CanCheat gates all of these. The resource amounts are granted every TimeBetweenCheats
        /// seconds by AiManagerUpdate, while the reduction values are applied only once, at
        /// initialization.
        /// </summary>
        [Header("Cheat")]
        public bool CanCheat = false;
        public float TimeBetweenCheats;
        public bool ResourceCheatEnabled = false;
        public int FoodResourceCheat = 0;
        public int CrystalResourceCheat = 0;
        public int PowerResourceCheat = 0;

        public float BuildCostReductionCheat = 0;
        public float UnitCostReductionCheat = 0;

        public float BuildTimeReductionCheat = 0;
        public float UnitProductionTimeCheat = 0;

        /// <summary>
        /// GetEconomyManager returns this Sage manager for FT_Sage and EconomyManager for every
        /// other faction.
        /// </summary>
        [HideInInspector]
        public AI_EconomyManagerSage EconomyManagerSage = new AI_EconomyManagerSage();
        [HideInInspector]
        public AI_EconomyManager EconomyManager = new  AI_EconomyManager();

        [HideInInspector]
        public AI_ProductionManager ProductionManager = new AI_ProductionManager();

        [HideInInspector]
        public AI_ExpansionManager ExpansionManager = new AI_ExpansionManager();

        public AI_EconomyManager GetEconomyManager(FactionType type)
        {
            if (type == FactionType.FT_Sage)
                return EconomyManagerSage;

            return EconomyManager;
        }
    }

    [System.Serializable]
    public class ResearchToComplete
    {
        public int MaxAmountOfResourcesUntilUpgrade = 0;
        public AnimationCurve ResearchCurve;
        public float ImportanceValue = 0;

        public ActionTypeResearch UpgradesToComplete;
        public FactionType FactionType;
        public BuildingEntityType BuildingType;

        public ResearchTier Tier;
    }

    /// <summary>
    /// Sets the decision pacing. A think speed of 0 makes AiManagerUpdate run every manager on each
    /// call; otherwise one manager runs per interval.
    /// </summary>
    [System.Serializable]
    public class ThinkSettings
    {
        public bool IsStressThinking = false;
        public float GeneralThinkSpeed;
        public float StressThinkSpeed;

        /// <summary>
        /// Fraction of the best utility value an action needs to stay in the draw. For example,
        /// with a best value of 40 and a setting of 0.5, actions below 20 are dropped.
        /// </summary>
        [Range(0f, 1f)]
        public float TopPercentageOfActions;
    }

    [System.Serializable]
    public class ShrineSettings
    {
        public int AmountOfShrinesToCapture = 0;

        public bool UsesPowers;
        public int PowersToUse;
        public PowerUsageType UsageType;

        public int MinimumReserverForIneffectivePowers;

        [HideInInspector]
        public List<ShrineCaptureLogic> ShrineLocations;
    }

    public enum PowerUsageType
    {
        PU_NONE,
        PU_Applicable,
        PU_SpendOnOverflow,
    }

    /// <summary>
    /// Seconds a weighted pick stays reserved before the production step may draw again.
    /// </summary>
    private float _maxTimeUntilReset = 8;

    /// <summary>
    /// Candidate actions refilled by the production step and consumed by ExecuteHighestRatedAction,
    /// which also prunes this list in place.
    /// </summary>
    public List<ActionValues> ActionValuesList = new List<ActionValues>();

    /// <summary>
    /// Entities reported before initialization; they are added to the expansion settings once
    /// InitializedAIManager runs.
    /// </summary>
    List<BaseEntity> _unitsToAddOnInit = new List<BaseEntity>();

    /// <summary>
    /// Time.time at which the next resource grant is due; starting at 0 makes the first grant
    /// happen on the first update with resource cheats on.
    /// </summary>
    float ResourceCheatTimer = 0;

    /// <summary>
    /// Seconds accumulated since the last think tick. It is reset to 0 rather than reduced, so time
    /// past the threshold is not carried into the next interval.
    /// </summary>
    float ThinkTimer;

    /// <summary>
    /// One scored candidate; any of Unit, Building and Research may be set, and all three are
    /// issued when it is picked. It is not marked Serializable, so Unity does not serialize
    /// ActionValuesList.
    /// </summary>
    public class ActionValues
    {
        public ActionTypeUnit Unit;
        public ActionTypeBuilding Building;
        public ActionTypeResearch Research;

        public int value;
    }

    /// <summary>
    /// Holds the Time.time at which the current reservation expires, which is the pick time plus
    /// _maxTimeUntilReset.
    /// </summary>
    float _timeSinceChoicePick = 0f;

    /// <summary>
    /// The last action chosen by the weighted draw.
    /// </summary>
    public ActionValues RecentValues;

    /// <summary>
    /// Enemy entities known to this AI. Before initialization any reported entity is added, and the
    /// list is filtered during InitializedAIManager.
    /// </summary>
    public List<BaseEntity> Enemies = new List<BaseEntity>();

    public AISettings GetSettings()
    {
        return _selectedSetting;
    }

    /// <summary>
    /// Returns the player to an uninitialized state for a new game by clearing the expansion lists,
    /// rewinding the build order and forgetting the lose-check state. InitializedAIManager must run
    /// again before updates or lose checks do anything.
    /// </summary>
    public void RestartAiPlayer()
    {
        _initialized = false;

        //When we restart, we need to clear the lists otherwise its still filled from the previous game
        if (_selectedSetting != null)
        {
            _selectedSetting.UnitExpansionSettings.ClearAllLists();
            _selectedSetting.BuildExpansionSettings.ClearAllLists();

            _selectedSetting.EconomySettings.PositionInList = 0;
        }

        // Without these resets, HasLost would compare the new game's buildings against the
        // previous game's peak and construction-ability latch.
        _maxBuildingAmount = 0;
        _hadConstructionAbilities = false;
    }

    /// <summary>
    /// Binds the player, selects settings, initializes every manager with them, then flushes queued
    /// entities, filters enemies and applies the one-time cheats.
    /// </summary>
    public void InitializedAIManager(AIPlayer player)
    {
        _player = player;

        _initialized = true;

        // When several entries match the faction, the last one wins. A matching entry must exist
        // and hold at least (int)AIDifficultyLevel + 1 settings, for example 3 for MEDIUM_AI.
        foreach(FactionAiSettings factionSettings in AIDifficultySettings)
        {
            if(factionSettings.Faction == player.GetFactionType())
            {
                _selectedSetting = factionSettings.AiSettings[(int)AIDifficultyLevel];
            }
        }

        // Each manager receives the player and the selected settings; the economy manager is
        // chosen by faction, so Sage gets its own.
        _selectedSetting.EconomySettings.GetEconomyManager(_player.GetFactionType()).Initialize(_player, _selectedSetting, _selectedSetting.BuildExpansionSettings, _selectedSetting.UnitExpansionSettings);
        _selectedSetting.EconomySettings.ProductionManager.Initialize(_selectedSetting.BuildExpansionSettings, _player, _selectedSetting);
        _selectedSetting.EconomySettings.ExpansionManager.Initialize(_selectedSetting.BuildExpansionSettings, _player, _selectedSetting);

        _selectedSetting.UnitExpansionSettings.Initialize(_player);

        _selectedSetting.BuildExpansionSettings.Initialize(_player);

        _selectedSetting.MilitarySettings.GetCombatManager(_player.GetFactionType()).Initialize(_selectedSetting, _player);

        _selectedSetting.GetPowerManager(_player.GetFactionType()).Initialize(_player, _selectedSetting);

        _selectedSetting.TalentManager.Initialize(_player);

        // Queued entities are applied only after the expansion settings are initialized.
        // _initialized is already true here, so AddEntityToAiList routes them directly instead of
        // queuing them again.
        foreach (BaseEntity entity in _unitsToAddOnInit)
        {
            AddEntityToAiList(entity);
        }

        _unitsToAddOnInit.Clear();

        // Enemies reported before initialization were added unchecked. The loop runs backwards so
        // RemoveAt does not skip entries, and it drops null, ownerless and allied entries.
        for (int i = Enemies.Count - 1; i >= 0; i--)
        {
            if (Enemies[i] == null || Enemies[i].GetOwner() == null || Enemies[i].IsAllied(_player))
            {
                Enemies.RemoveAt(i);
            }
        }

        // Reductions are applied only here, so changing the cheat values mid-game has no effect
        // until the next initialization.
        if (_selectedSetting.EconomySettings.CanCheat)
        {
            HandleProductionReductionCheat();

            HandleCostReductionCheat();
        }
    }

    /// <summary>
    /// Adds the same build-time value for each listed building type, with ET_None as the unit. For
    /// units it assigns ProductionEfficiency outright rather than adding to it. A value of 0 skips
    /// that part.
    /// </summary>
    public void HandleProductionReductionCheat()
    {
        if (_selectedSetting.EconomySettings.BuildTimeReductionCheat != 0)
        {
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_Settlement, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_House, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_Farm, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_GatherHut, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_MedicHut, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_Barracks, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_Stables, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_WatchTower, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_BerserkerHut, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_TradePost, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_GonSmithery, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
            _player.AddProductionEfficiencyToList(UnitEntityType.ET_None, BuildingEntityType.ET_GonTotem, _selectedSetting.EconomySettings.BuildTimeReductionCheat);
        }

        if (_selectedSetting.EconomySettings.UnitProductionTimeCheat != 0)
        {
            _player.ProductionEfficiency = _selectedSetting.EconomySettings.UnitProductionTimeCheat;
        }
    }

    /// <summary>
    /// Registers BuildCostReductionCheat for each listed building type and UnitCostReductionCheat
    /// for each listed unit type, passing the value for both of the last two parameters. A value of
    /// 0 skips that group.
    /// </summary>
    public void HandleCostReductionCheat()
    {
        if (_selectedSetting.EconomySettings.BuildCostReductionCheat != 0)
        {
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_Settlement, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_House, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_Farm, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_GatherHut, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_MedicHut, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_Barracks, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_Stables, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_WatchTower, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_BerserkerHut, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_TradePost, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_GonSmithery, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_None, BuildingEntityType.ET_GonTotem, _selectedSetting.EconomySettings.BuildCostReductionCheat, _selectedSetting.EconomySettings.BuildCostReductionCheat);
        }

        if (_selectedSetting.EconomySettings.UnitCostReductionCheat != 0)
        {
            _player.AddCostReductionToList(UnitEntityType.ET_Chieftain, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_Villager, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_Medic, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_Warrior, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_Archer, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_FireWarrior, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_PoisonArcher, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_SaberToothRider, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_TriceratopsRider, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_BerserkerMelee, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_BerserkerRange, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_Golem, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
            _player.AddCostReductionToList(UnitEntityType.ET_Caravan, BuildingEntityType.ET_None, _selectedSetting.EconomySettings.UnitCostReductionCheat, _selectedSetting.EconomySettings.UnitCostReductionCheat);
        }
    }

    /// <summary>
    /// Highest building count seen this game. It is shared by HasNothingLeft and HasLost, and each
    /// of them can raise it for the other.
    /// </summary>
    float _maxBuildingAmount = 0;

    /// <summary>
    /// Returns true only once the AI has owned at least one building and now owns none. For
    /// example, a peak of 4 with 0 left returns true, while a player that never built returns
    /// false.
    /// </summary>
    public bool HasNothingLeft()
    {
        if (!_initialized)
            return false;

        float amountOfEntities = _selectedSetting.BuildExpansionSettings.GetAllBuildings().Count;

        if (amountOfEntities > _maxBuildingAmount)
            _maxBuildingAmount = amountOfEntities;

        if (_maxBuildingAmount <= 0)
            return false;

        return amountOfEntities < 1;
    }

    /// <summary>
    /// Latches true the first time the player owns any construction-ability component, so losing
    /// all of them counts as defeat only after they existed.
    /// </summary>
    bool _hadConstructionAbilities = false;

    /// <summary>
    /// Checks several defeat conditions in order: all construction abilities lost, starvation
    /// without a base, or building losses measured against the peak count.
    /// </summary>
    public bool HasLost()
    {
        if (!_initialized)
            return false;

        if(!_hadConstructionAbilities && LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(_player).Count > 0)
        {
            _hadConstructionAbilities = true;
        }

        bool hasConstructionAbilities = false;

        // A component counts while its entity has no animator handler or its animator is not dead.
        foreach(EntityConstructionAbilityCollectionComponent constructionAbility in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(_player))
        {
            if (!constructionAbility.oEntity.HasAnimatorHandler || !constructionAbility.oEntity.AnimatorHandler.IsDead)
            {
                hasConstructionAbilities = true;
            }
        }

        if (_hadConstructionAbilities && !hasConstructionAbilities)
        {
            return true;
        }

        if (_selectedSetting.BuildExpansionSettings != null)
        {
            // The player has lost at once when food is under 50 and it has neither a settlement
            // nor a storage hut.
            if(_player.oPlayerResources.iCurrentFood < 50 && _selectedSetting.BuildExpansionSettings.GetSettlements().Count <= 0 && _selectedSetting.BuildExpansionSettings.GetStorageHuts().Count <= 0)
                return true;

            float amountOfEntities = _selectedSetting.BuildExpansionSettings.GetAllBuildings().Count;

            // A new peak is recorded, and the player is never judged lost on that call.
            if (amountOfEntities > _maxBuildingAmount)
            {
                _maxBuildingAmount = amountOfEntities;
                return false;
            }

            if(_maxBuildingAmount <= 0)
                return false;

            // With a peak above 1, having no buildings left is a loss.
            if (_maxBuildingAmount > 1 && _selectedSetting.BuildExpansionSettings.GetAllBuildings().Count < 1)
                return true;

            // Dropping below 30% of the peak is a loss. A peak of 10 with 2 left gives 0.2 and
            // loses, while 3 left gives 0.3 and passes; a peak of 1 with none left gives 0 and
            // also loses.
            float amount = amountOfEntities / _maxBuildingAmount;

            if (amount < 0.3f)
                return true;

            // The player has also lost with no settlement and no villagers left.
            if (_selectedSetting.BuildExpansionSettings.GetSettlements().Count < 1 && _selectedSetting.UnitExpansionSettings.GetVillagers().Count < 1)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Each call grants timed cheat resources, then either runs every manager or, on each elapsed
    /// think interval, runs the single manager named by CurrentManager.
    /// </summary>
    public void AiManagerUpdate()
    {
        if (!_initialized)
            return;

        if (_selectedSetting.EconomySettings.CanCheat && _selectedSetting.EconomySettings.ResourceCheatEnabled)
        {
            // The grant fires once Time.time has passed the due time, and the next grant is
            // scheduled TimeBetweenCheats seconds later.
            if (ResourceCheatTimer < Time.time)
            {
                ResourceCheatTimer = Time.time + _selectedSetting.EconomySettings.TimeBetweenCheats;

                // Only positive amounts are granted; power is added by setting the handler to its
                // current amount plus the cheat.
                if (_selectedSetting.EconomySettings.FoodResourceCheat > 0)
                    _player.oPlayerResources.ChangeFoodAmount(_selectedSetting.EconomySettings.FoodResourceCheat);

                if (_selectedSetting.EconomySettings.CrystalResourceCheat > 0)
                    _player.oPlayerResources.ChangeCrystalAmount(_selectedSetting.EconomySettings.CrystalResourceCheat);

                if (_selectedSetting.EconomySettings.PowerResourceCheat > 0)
                    _player.PowerHandler.SetPowerAmount(_player.PowerHandler.PowerAmount + _selectedSetting.EconomySettings.PowerResourceCheat);
            }
        }

        // A zero think speed (the general one, or the stress one while stress thinking is on) runs
        // every manager on each call. ExecuteHighestRatedAction then uses whatever
        // ActionValuesList last held, because this branch does not refill it.
        if (_selectedSetting.ThinkSettings.GeneralThinkSpeed == 0 || (_selectedSetting.ThinkSettings.IsStressThinking && _selectedSetting.ThinkSettings.StressThinkSpeed == 0))
        {
            ExecuteHighestRatedAction();

            _selectedSetting.EconomySettings.GetEconomyManager(_player.GetFactionType()).Update();

            _selectedSetting.MilitarySettings.GetCombatManager(_player.GetFactionType()).Update();

            _selectedSetting.TalentManager.CheckForTalents();

            _selectedSetting.GetPowerManager(_player.GetFactionType()).Update();
        }
        else
        {
            ThinkTimer += Time.deltaTime;

            // With stress thinking on, a tick fires once either interval is exceeded, so the
            // shorter one sets the pace; for example, general 2 s and stress 0.5 s tick after 0.5
            // s.
            if (ThinkTimer > _selectedSetting.ThinkSettings.GeneralThinkSpeed || (_selectedSetting.ThinkSettings.IsStressThinking && ThinkTimer > _selectedSetting.ThinkSettings.StressThinkSpeed))
            {
                ThinkTimer = 0;

                // Each tick runs one manager and moves CurrentManager on, so a full cycle of all
                // five managers takes five ticks.
                switch (CurrentManager)
                {
                    case AIManagers.AM_ProductionManager:
                        {
                            CurrentManager = AIManagers.AM_EconomyManager;

                            // Once the reservation window has passed, the reserved choice is
                            // cleared so that a new one can be drawn.
                            if (_timeSinceChoicePick < Time.time)
                            {
                                _selectedSetting.EconomySettings.ReservedBuildingType = ActionTypeBuilding.AT_None;
                                _selectedSetting.EconomySettings.ReservedUnitType = ActionTypeUnit.AT_None;
                                _selectedSetting.EconomySettings.ReservedResearchType = ActionTypeResearch.AT_None;
                            }

                            // A reserved choice is retried on each production tick until it
                            // expires. Building comes first, then a unit only if the population
                            // has room for 5, then research.
                            if (_selectedSetting.EconomySettings.ReservedBuildingType != ActionTypeBuilding.AT_None)
                            {
                                _selectedSetting.EconomySettings.GetEconomyManager(_player.GetFactionType()).ActionCreateBuilding(_selectedSetting.EconomySettings.ReservedBuildingType);
                            }
                            else if (_selectedSetting.EconomySettings.ReservedUnitType != ActionTypeUnit.AT_None && _player.oPopManager.HasRoomInPopulation(5))
                            {
                                _selectedSetting.EconomySettings.ProductionManager.ActionCreateUnit(_selectedSetting.EconomySettings.ReservedUnitType);
                            }
                            else if (_selectedSetting.EconomySettings.ReservedResearchType != ActionTypeResearch.AT_None)
                            {
                                _selectedSetting.EconomySettings.ExpansionManager.ActionUpgrade(_selectedSetting.EconomySettings.ReservedResearchType);
                            }
                            else
                            {
                                // With nothing reserved, the candidates are rebuilt from the
                                // building, unit and expansion-manager utility lists and a new
                                // action is drawn, which sets a fresh reservation.
                                ActionValuesList.Clear();
                                ActionValuesList.AddRange(_selectedSetting.BuildExpansionSettings.GetHighestUtilityValue());
                                ActionValuesList.AddRange(_selectedSetting.UnitExpansionSettings.GetHighestUtilityValue());
                                ActionValuesList.AddRange(_selectedSetting.EconomySettings.ExpansionManager.GetHighestUtilityValue());

                                ExecuteHighestRatedAction();
                            }
                        }
                        break;
                    case AIManagers.AM_EconomyManager:
                        _selectedSetting.EconomySettings.GetEconomyManager(_player.GetFactionType()).Update();
                        CurrentManager = AIManagers.AM_CombatManager;
                        break;
                    case AIManagers.AM_CombatManager:
                        _selectedSetting.MilitarySettings.GetCombatManager(_player.GetFactionType()).Update();
                        CurrentManager = AIManagers.AM_TalentManager;
                        break;
                    case AIManagers.AM_TalentManager:
                        _selectedSetting.TalentManager.CheckForTalents();
                        CurrentManager = AIManagers.AM_PowerManager;
                        break;
                    case AIManagers.AM_PowerManager:
                        _selectedSetting.GetPowerManager(_player.GetFactionType()).Update();
                        CurrentManager = AIManagers.AM_ProductionManager;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Follows the scripted build order while PositionInList is inside BuildOrderList. After that,
    /// it draws from ActionValuesList, dropping zero and weak entries and picking among the rest
    /// with probability proportional to value.
    /// </summary>
    public void ExecuteHighestRatedAction()
    {
        if (_selectedSetting.EconomySettings.PositionInList < _selectedSetting.EconomySettings.BuildOrderList.Length)
        {
            _selectedSetting.EconomySettings.ProductionManager.ActionCreateUnit(_selectedSetting.EconomySettings.BuildOrderList[_selectedSetting.EconomySettings.PositionInList].UnitType);

            // PositionInList is compared again before each call, so if an earlier call moves it
            // past the end, the later calls are skipped.
            if (_selectedSetting.EconomySettings.PositionInList < _selectedSetting.EconomySettings.BuildOrderList.Length)
                _selectedSetting.EconomySettings.GetEconomyManager(_player.GetFactionType()).ActionCreateBuilding(_selectedSetting.EconomySettings.BuildOrderList[_selectedSetting.EconomySettings.PositionInList].BuildingType);

            if(_selectedSetting.EconomySettings.PositionInList < _selectedSetting.EconomySettings.BuildOrderList.Length)
                _selectedSetting.EconomySettings.ExpansionManager.ActionUpgrade(_selectedSetting.EconomySettings.BuildOrderList[_selectedSetting.EconomySettings.PositionInList].ResearchType);
        }
        else
        {
            int amount = 0;

            // Starts at 0, so negative values never become the best.
            int highestValue = 0;

            foreach (ActionValues actionValue in ActionValuesList)
            {
                HighestValue(actionValue, ref highestValue);
            }

            // The loop runs backwards so removals keep indices valid, and survivors' values are
            // summed into amount. For example, with a best value of 40 and TopPercentageOfActions
            // 0.5, a 15 is removed and a 25 is kept.
            for (int i = ActionValuesList.Count - 1; i >= 0; i--)
            {
                if (ActionValuesList[i].value == 0 || ActionValuesList[i].value < highestValue * _selectedSetting.ThinkSettings.TopPercentageOfActions)
                {
                    ActionValuesList.RemoveAt(i);
                    continue;
                }

                amount += ActionValuesList[i].value;
            }

            // With int arguments, Random.Range excludes the upper bound, giving 0 to amount - 1.
            // With an empty list, amount is 0 and the loop below picks nothing.
            int randomNumber = Random.Range(0, amount);

            // Walks from the end, subtracting values until the remainder is at or below 0. With
            // kept values [10, 30] and amount 40, draws 0 to 30 pick the 30 and draws 31 to 39
            // pick the 10.
            for (int i = ActionValuesList.Count - 1; i >= 0; i--)
            {
                randomNumber -= ActionValuesList[i].value;

                if (randomNumber <= 0)
                {
                    RecentValues = ActionValuesList[i];

                    // Reserves the pick for _maxTimeUntilReset seconds so that later production
                    // ticks retry it instead of drawing again.
                    _timeSinceChoicePick = Time.time + _maxTimeUntilReset;

                    _selectedSetting.EconomySettings.ReservedBuildingType = ActionValuesList[i].Building;
                    _selectedSetting.EconomySettings.ReservedUnitType = ActionValuesList[i].Unit;
                    _selectedSetting.EconomySettings.ReservedResearchType = ActionValuesList[i].Research;

                    // All three parts are issued, including those left at AT_None.
                    _selectedSetting.EconomySettings.ProductionManager.ActionCreateUnit(ActionValuesList[i].Unit);
                    _selectedSetting.EconomySettings.GetEconomyManager(_player.GetFactionType()).ActionCreateBuilding(ActionValuesList[i].Building);
                    _selectedSetting.EconomySettings.ExpansionManager.ActionUpgrade(ActionValuesList[i].Research);
                    
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Raises highestValue to the given value when it is larger; used by ExecuteHighestRatedAction
    /// to find the best score.
    /// </summary>
    private void HighestValue(ActionValues actionValue, ref int highestValue)
    {
        if (actionValue.value > highestValue)
            highestValue = actionValue.value;
    }

    /// <summary>
    /// Before initialization the entity is queued. Afterwards it goes to the building settings, the
    /// unit settings, or both, depending on which components it has.
    /// </summary>
    public void AddEntityToAiList(BaseEntity entity)
    {
        if (!_initialized)
        {
            _unitsToAddOnInit.Add(entity);
            return;
        }

        if (entity.HasBuildingComponent)
        {
            _selectedSetting.BuildExpansionSettings.AddEntity(entity);
        }
        if (entity.HasAIBehaviour)
        {
            _selectedSetting.UnitExpansionSettings.AddEntity(entity);
        }
    }

    /// <summary>
    /// Mirrors AddEntityToAiList; before initialization it only removes the entity from the queue.
    /// </summary>
    public void RemoveEntityToAiList(BaseEntity entity)
    {
        if (!_initialized)
        {
            _unitsToAddOnInit.Remove(entity);
            return;
        }

        if (entity.HasBuildingComponent)
        {
            _selectedSetting.BuildExpansionSettings.RemoveEntity(entity);
        }
        if (entity.HasAIBehaviour)
        {
            _selectedSetting.UnitExpansionSettings.RemoveEntity(entity);
        }
    }

    /// <summary>
    /// Before initialization any entity is added unchecked and filtered later. After
    /// initialization, entities with no owner or on another team are added, except crystals and
    /// berry bushes.
    /// </summary>
    public void AddEnemyToAiList(BaseEntity entity)
    {
        if (!_initialized)
        {
            Enemies.Add(entity);
            return;
        }

        if (entity.GetOwner() == null || entity.GetOwner().iTeamID != _player.iTeamID)
        {
            if (entity.BuildingEntityType == BuildingEntityType.ET_Crystal || entity.BuildingEntityType == BuildingEntityType.ET_BerryBush)
                return;

            Enemies.Add(entity);
        }
    }

    /// <summary>
    /// Before initialization removal is unconditional; afterwards only entities with no owner or on
    /// another team are removed.
    /// </summary>
    public void RemoveEnemyToAiList(BaseEntity entity)
    {
        if (!_initialized)
        {
            Enemies.Remove(entity);
            return;
        }

        if (entity.GetOwner() == null || entity.GetOwner().iTeamID != _player.iTeamID)
            Enemies.Remove(entity);
    }
}
