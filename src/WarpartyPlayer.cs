/*
 * Holds one player's match state as a networked Photon component, covering team, faction, victory
 * state, efficiency and cost modifiers, unit counters, a build-order log and pending-building
 * ghosts. A fixed set of fields is mirrored every serialization tick through
 * OnPhotonSerializeView. Changes to the modifier lists travel as named RPCs that land in the
 * matching [PunRPC] handlers. Awake takes its identity from the Photon instantiation data, hands
 * it to HookPlayerSettings and then registers with WarpartyPUNRoomManager. On the server, Update
 * watches the chieftain in Regicide mode and drives the end-game building reveal. Sibling
 * components are fetched lazily with GetComponent and cached, and the static properties only pass
 * through the room manager's player lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;


/// <summary>
/// Sets channel 0 for UnityEngine.Networking. The fields that actually change at runtime are
/// replicated through the Photon stream and RPC calls further down.
/// </summary>
[NetworkSettings(channel = 0)]
public class WarpartyPlayer : WarpartyNetworkBehaviour {
    
    #region Enums

    /// <summary>
    /// Enumerates the modes the player's command input can be in. The value is held in
    /// eCurrentInputState, which nothing in this class assigns.
    /// </summary>
    public enum EInputState {
        inputState_None,
        inputState_Attack,
        inputState_AttackMove,
        inputState_PatrolMove,
        inputState_Constructing,
        inputState_Skill,
        inputState_NotValidSkill,
        inputState_Repair,
        inputState_Rebuild,
        inputState_Gather,
        inputState_HoverOwnedUnit,
        inputState_DropOffResources,
        inputState_ActiveAbilityEnemy,
        inputState_ActiveAbilityFriendly
    }

    /// <summary>
    /// Byte-backed so the value is small on the wire. It is written and cast back in
    /// OnPhotonSerializeView. VS_Playing is the only state that MarkThisPlayerDefeated, Update and
    /// RegisterBuildOrderEntry treat as still taking part.
    /// </summary>
    public enum VictoryState : byte {
        VS_Playing,
        VS_Spectating,
        VS_Won,
        VS_Lost,
        VS_Disconnected
    }

    #endregion

    #region structs

    /// <summary>
    /// Groups three inspector-assigned prefabs per faction. It is instanced once each as CharBase,
    /// MikaBase and SuznBase.
    /// </summary>
    [System.Serializable]
    public class FactionBaseSpawningObjects {
        [SerializeField] public GameObject Settlement;
        [SerializeField] public GameObject Villager;
        [SerializeField] public GameObject Farm;
    }

    /// <summary>
    /// One row of the build-order log that RegisterBuildOrderEntry appends. It records game
    /// seconds, population before the item's cost, population cap, and whichever unit, building or
    /// research type was queued.
    /// </summary>
    [System.Serializable]
    public class BuildOrderEntry {
        public int seconds;
        public int population;
        public int populationCap;
        public UnitEntityType unitType;
        public BuildingEntityType buildingType;
        public FactionType faction;
        public ActionTypeResearch researchType;
        public ActionTypeResearchGroup researchTypeGroup;

        /// <summary>
        /// The parameterless form is the one used by the object initializer in
        /// RegisterBuildOrderEntry.
        /// </summary>
        public BuildOrderEntry() {
        }

        /// <summary>
        /// Casts each raw int straight to its enum with no range check. An int that matches no
        /// defined member is stored as that bare value rather than rejected.
        /// </summary>
        public BuildOrderEntry(int sec, int pop, int popCap, int unit, int building, int faction,
            int researchType, int researchTypeGroup) {
            this.seconds = sec;
            this.population = pop;
            this.populationCap = popCap;
            unitType = (UnitEntityType)unit;
            buildingType = (BuildingEntityType)building;
            this.faction = (FactionType)faction;
            this.researchType = (ActionTypeResearch)researchType;
            this.researchTypeGroup = (ActionTypeResearchGroup)researchTypeGroup;
        }
    }

    /// <summary>
    /// Pairs a research name with a reduction fraction. Instances live in
    /// ResearchIncreaseModifiers, which PreStartClient and RestartPlayer empty.
    /// </summary>
    [System.Serializable]
    public class ResearchModifier {
        public string ResearchName;
        public float CostReductionValue;

        public ResearchModifier(string researchName, float value) {
            this.ResearchName = researchName;
            this.CostReductionValue = value;
        }
    }
    /// <summary>
    /// Both factors default to 1f. Entries are only created by PUNRpcAddCostReductionToList and are
    /// dropped all at once by RestartPlayer.
    /// </summary>
    public class CostReduction {
        public UnitEntityType UnitType;
        public BuildingEntityType BuildingType;
        public float FoodCostReduction = 1f;
        public float CrystalCostReduction = 1f;
    }
    /// <summary>
    /// Efficiency defaults to 1f. Entries are only created by PUNRpcAddProductionEfficiencyList and
    /// cleared in RestartPlayer.
    /// </summary>
    public class ProductionEfficiencyBoost {
        public UnitEntityType UnitType;
        public BuildingEntityType BuildingType;
        public float Efficiency = 1f;
    }

    #endregion

    #region Static

    /// <summary>
    /// Adds a Research modifier to this player
    /// </summary>
    /// <param name="researchName">The name of the research that activates this modifier</param>
    /// <param name="value">The percentage value to reduce the cost of the research by (10% = 0.1)</param>

    public void AddResearchModifier(string researchName, float value) {
        // Appends to the local list before forwarding the same name and value through
        // RpcAddResearchModifier. The caller therefore sees the modifier at once, whatever the
        // network does.
        ResearchIncreaseModifiers.Add(new ResearchModifier(researchName, value));
        RpcAddResearchModifier(researchName, value);
    }
    
    /// <summary>
    /// The string must match the [PunRPC] method name exactly. Renaming PUNRpcAddResearchModifier
    /// without changing this literal only fails at runtime, when the call cannot be resolved.
    /// </summary>
    public void RpcAddResearchModifier(string researchName, float value) {
        RPC("PUNRpcAddResearchModifier", researchName, value);
    }

    /// <summary>
    /// The receiving side appends without checking for an existing entry with the same name.
    /// Repeated calls leave several modifiers for one research.
    /// </summary>
    [PunRPC]
    protected void PUNRpcAddResearchModifier(string researchName, float value) {
        ResearchIncreaseModifiers.Add(new ResearchModifier(researchName, value));
    }

    public System.Collections.Generic.List<ResearchModifier> ResearchIncreaseModifiers = new System.Collections.Generic.List<ResearchModifier>();

    #endregion

    /// <summary>
    /// The writer and reader must keep the same nine values, in the same order, with the same
    /// types. Each ReceiveNext result is cast directly, so adding, removing or reordering a field
    /// in only one branch shifts every later value and makes a cast throw. The base class
    /// serializes its own data first, so that part always precedes these nine.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        base.OnPhotonSerializeView(stream, info);
        if (stream.IsWriting) {
            stream.SendNext(bGodmode);
            stream.SendNext(BuildingEfficiency);
            stream.SendNext(ProductionEfficiency);
            stream.SendNext(iTeamID);
            stream.SendNext(eCurrentVictoryState);
            stream.SendNext(playerName);
            stream.SendNext(eloScore);
            stream.SendNext(_factiontype);
            stream.SendNext(KingOfTheHillPointValue);
        }

        if (stream.IsReading) {
            bGodmode = (bool)stream.ReceiveNext();
            BuildingEfficiency = (float)stream.ReceiveNext();
            ProductionEfficiency = (float)stream.ReceiveNext();
            // The field is a byte and is sent as a byte. Unboxing with (byte) needs exactly that
            // boxed type, so sending a wider integer here would throw.
            iTeamID = (byte)stream.ReceiveNext();
            eCurrentVictoryState = (VictoryState)stream.ReceiveNext();
            playerName = (string)stream.ReceiveNext();
            eloScore = (int)stream.ReceiveNext();
            _factiontype = (ChooseFactionType)stream.ReceiveNext();
            KingOfTheHillPointValue = (int)stream.ReceiveNext();
        }
    }
    
    #region Variables

    #region Referenced

    /// <summary>
    /// Stays null until something assigns it. While it is null, GetAlternateEntitySetting returns
    /// false with default-constructed settings.
    /// </summary>
    [HideInInspector]
    public GameSettingsContainer oExternalEntitySettings = null;
    /// <summary>
    /// MarkThisPlayerDefeated compares these IDs among the players still playing to decide whether
    /// one team is left.
    /// </summary>
    [HideInInspector]
    public byte iTeamID =  0;
    
    #region TargetObject Selecting

    /// <summary>
    /// HandleSkillCastInput walks this list and tries the skill on every selected entity that has a
    /// skill collection.
    /// </summary>
    [HideInInspector]
    public List<BaseEntity> oSelected = new List<BaseEntity>();

    [HideInInspector]
    public List<BaseEntity> oMouseOverTargets = new List<BaseEntity>();

    /// <summary>
    /// Holds ten slots, and Awake fills every one with an empty list, so indices 0 to 9 are usable
    /// and never null after Awake. Any other index throws.
    /// </summary>
    protected List<BaseEntity>[] oTargettedSelectionArr = new List<BaseEntity>[10];
    #endregion

    #endregion

    /// <summary>
    /// Appended only by RegisterBuildOrderEntry and bounded by the two caps below.
    /// </summary>
    public List<BuildOrderEntry> BuildOrder = new List<BuildOrderEntry>();
    public bool AllowBuildOrderRegistering = true;

    /// <summary>
    /// Counts every kind of entry. Once the log holds 300 rows, nothing more is appended.
    /// </summary>
    private const int BUILDORDER_MAX_GENERAL = 300;
    /// <summary>
    /// Applies only to entries with a non-zero unitType. At 200 rows, further units are dropped
    /// while buildings and research can still fill the log up to 300.
    /// </summary>
    private const int BUILDORDER_MAX_UNITS = 200;

    /// <summary>
    /// Sets the flag locally first. The server then pushes the value through the RPC handler, while
    /// a client sends it through Command to the PUNCmd handler. Both handlers only assign the same
    /// flag.
    /// </summary>
    public void ChangeAllowBuildOrderRegistering(bool value) {
        AllowBuildOrderRegistering = value;

        if (isServer) {
            RPC("PUNRpcChangeAllowBuildOrderRegistering", value);
        } else if (isClient) {
            Command("PUNCmdChangeAllowBuildOrderRegistering", value);
        }
    }

    [PunRPC]
    public void PUNRpcChangeAllowBuildOrderRegistering(bool value) {
        AllowBuildOrderRegistering = value;
    }

    [PunRPC]
    public void PUNCmdChangeAllowBuildOrderRegistering(bool value) {
        this.AllowBuildOrderRegistering = value;
    }

    /// <summary>
    /// Filled from instantiation data in HookPlayerSettings and mirrored in OnPhotonSerializeView.
    /// </summary>
    [HideInInspector]
    public int eloScore;
    /// <summary>
    /// Starts at 1000 and is mirrored to other peers each serialization tick.
    /// </summary>
    public int KingOfTheHillPointValue = 1000;
    public int HealerHealingIncrease;
    [HideInInspector]
    public int spawnLocationIndex;
    public Color cPlayerColor;
    public bool InputEnabled = true;
    public bool CanUnlockAchievements = true;

    public List<CostReduction> CostReductionList = new List<CostReduction>();
    public List<ProductionEfficiencyBoost> ProductionEfficiencyBoostList = new List<ProductionEfficiencyBoost>();

    /// <summary>
    /// Both efficiencies are synced over the Photon stream and put back to 1f by RestartPlayer.
    /// </summary>
    public float BuildingEfficiency = 1f;
    public float ProductionEfficiency = 1f;

    /// <summary>
    /// Only the server may add a reduction; other peers log a warning and change nothing. Unlike
    /// AddResearchModifier, nothing is added locally here, so the entry appears only when
    /// PUNRpcAddCostReductionToList runs.
    /// </summary>
    public void AddCostReductionToList(UnitEntityType unitType, BuildingEntityType buildingType, float foodCostReduction, float crystalCostReduction) {
        if (!isServer) {
            Debug.LogWarning("Attempted to call AddCostReductionToList on a non-master client");
            return;
        }

        RpcAddCostReductionToList(unitType, buildingType, foodCostReduction, crystalCostReduction);
    }

    private void RpcAddCostReductionToList(UnitEntityType unitType, BuildingEntityType buildingType, float foodCostReduction, float crystalCostReduction) {
        RPC("PUNRpcAddCostReductionToList", unitType, buildingType, foodCostReduction, crystalCostReduction);
    }

    [PunRPC]
    protected void PUNRpcAddCostReductionToList(UnitEntityType unitType, BuildingEntityType buildingType, float foodCostReduction, float crystalCostReduction) {
        // Appends on every call, even for a unit or building type that already has an entry.
        // Several reductions for one type can therefore sit side by side.
        CostReductionList.Add(new CostReduction {
            CrystalCostReduction = crystalCostReduction,
            FoodCostReduction = foodCostReduction,
            UnitType = unitType,
            BuildingType = buildingType
        });
    }

    /// <summary>
    /// Has the same server-only guard as AddCostReductionToList. The list itself only changes
    /// inside PUNRpcAddProductionEfficiencyList.
    /// </summary>
    public void AddProductionEfficiencyToList(UnitEntityType unitType, BuildingEntityType buildingType, float efficiency) {
        if (!isServer) {
            Debug.LogWarning("Attempted to call AddProductionEfficiencyToList on a non-master client");
            return;
        }

        RpcAddProductionEfficiencyList(unitType, buildingType, efficiency);
    }

    private void RpcAddProductionEfficiencyList(UnitEntityType unitType, BuildingEntityType buildingType, float efficiency) {
        RPC("PUNRpcAddProductionEfficiencyList", unitType, buildingType, efficiency);
    }

    [PunRPC]
    protected void PUNRpcAddProductionEfficiencyList(UnitEntityType unitType, BuildingEntityType buildingType, float efficiency) {
        // Like the cost list, each call appends a new boost without merging it with an earlier one
        // for the same type.
        ProductionEfficiencyBoostList.Add(new ProductionEfficiencyBoost {
            UnitType = unitType,
            BuildingType = buildingType,
            Efficiency = efficiency
        });
    }

    #region Posessed unit
    [HideInInspector]
    public float fTimeUntilRespawn = 0.3f;
    public EWarpartyBehaviourState eWarpartyBehaviourState = EWarpartyBehaviourState.State_Aggressive;
    #endregion

    #region player settingsp
    #region basespawning
    [Header("BaseSpawning settings")]
    public FactionBaseSpawningObjects CharBase;
    public FactionBaseSpawningObjects MikaBase;
    public FactionBaseSpawningObjects SuznBase;

    [HideInInspector]
    public bool TouristMode = false;
    [HideInInspector]
    public bool IsConstructing = false;
    [HideInInspector]
    public bool UsePowersAnywhere = false;
    [HideInInspector]
    public bool HideMapUntilSeen;
    #endregion
    #region Chieftain settings
    [Header("Player settings")]
    public const float MAX_TIME_WITHOUT_SETTLEMENT_UNTIL_VISION = 5f;
    /// <summary>
    /// Assigned in HookPlayerSettings from the first entry of WarpartySettings.oChieftainSettings.
    /// ElementAt(0) throws if that collection is empty.
    /// </summary>
    [NotNull]
    public ChieftainSettings oChieftainSettings;
    #endregion
    #region harvester stuff

    /// <summary>
    /// Both trade counters are zeroed in RestartPlayer.
    /// </summary>
    [HideInInspector]
    public int FoodResourceTradeUseCounter;
    [HideInInspector]
    public int CrystalResourceTradeUseCounter;
    #endregion

    /// <summary>
    /// HookPlayerSettings overwrites this default with the name from the instantiation data. Awake
    /// only asks SteamConnect for a name if the field is empty afterwards.
    /// </summary>
    public string playerName = "Suzn";
    /// <summary>
    /// Stays -1 until Awake sets it to the count of All, taken before this player calls
    /// RegisterGamePlayer.
    /// </summary>
    public int playerControllerId = -1;

    
    #endregion
        #region gui

    protected float fTimeLeftMouseIsDown;

    public Vector3 vDragSelectStartPoint = Vector3.zero;

    protected float fDoubleRightClickTimestamp = 0;
    protected float fDoubleLeftClickTimestamp = 0;
    protected float fDoubleLeftClickFramestamp = 0;

    /// <summary>
    /// Holds the ghost GameObjects drawn for queued buildings. It is kept index-aligned in spirit
    /// with _currentQueuePositions, and both are emptied together in ClearBuildQueueRenderers.
    /// </summary>
    private List<GameObject> aBuildQueueRenderers = new List<GameObject>();
    /// <summary>
    /// Holds the target positions already drawn in the current refresh. The refresh methods skip
    /// any queue item whose position is already present, so one site queued by two workers gets a
    /// single ghost.
    /// </summary>
    private List<Vector3> _currentQueuePositions = new List<Vector3>();

    /// <summary>
    /// Configured in Awake with a size-12 font, red text and upper-right alignment.
    /// </summary>
    protected GUIStyle latencyGuiStyleHeader = new GUIStyle();

    #endregion

    #region Network stuff
    /// <summary>
    /// Backing field for bGodmode. It is written only through that property, so the change
    /// notification fires.
    /// </summary>
    private bool m_bGodmode = false;
    public bool IsAllowedToProduceChieftain = true;

    public bool PlayingRanked;

    public bool OwnsKotHShrine;

    [HideInInspector]
    public Necromancy Necromancy;

    public bool verboseLogging;
    #region Networking vars
    /// <summary>
    /// Holds an index into WarpartySettings.aPlayercolors. HookPlayerSettings resets it to 0 when
    /// the incoming index is past the end of the list.
    /// </summary>
    protected int playerColor;

    public byte SlotId {
        get { return this.slotId; }
    }

    protected byte slotId;

    /// <summary>
    /// Fetched once in Awake with GetComponent, and exposed read-only below.
    /// </summary>
    protected NetworkIdentity networkIdentity;

    public NetworkIdentity NetworkIdentity
    {
        get { return networkIdentity; }
    }

    public SettlementSpawnMarker oSpawnpoint;

    [HideInInspector]
    public PlayerUI playerUI;

    public bool Registered;

    public bool IsVisibleForLocalPlayer;
    #endregion

    #region Race stuff 

    /// <summary>
    /// Defaults to Mika. HookPlayerSettings overwrites it, and the serialized stream keeps it in
    /// step on other peers.
    /// </summary>
    private ChooseFactionType _factiontype = ChooseFactionType.FactionType_FactionMika;

    #region Statistical vars

    /// <summary>
    /// The six getters from here to EndGameStatsManager share one Initialize call. Touching any of
    /// them fills all six fields at once, and _initialized then blocks any refetch. A component
    /// that was missing at that moment stays null even if it is added later.
    /// </summary>
    private AchievementTracker _achievementTracker;
    public AchievementTracker AchievementTracker {
        get {
            if (!_initialized) Initialize();
            return _achievementTracker;
        }
    }

    protected PlayerPowersHandler _powerHandler;

    public PlayerPowersHandler PowerHandler {
        get {
            if (!_initialized) Initialize();
            return _powerHandler;
        }
    }

    protected TalentManager _talentManager;

    public TalentManager PlayerTalentManager {
        get {
            if (!_initialized) Initialize();
            return _talentManager;
        }
    }

    protected ChatManager _chatManager;

    public ChatManager PlayerChatManager {
        get {
            if (!_initialized) Initialize();
            return _chatManager;
        }
    }

    protected ScoreManager _scoreManager;

    public ScoreManager ScoreManager {
        get {
            if (!_initialized) Initialize();
            return _scoreManager;
        }
    }

    protected EndGameStatsManager _endGameStatsManager;

    public EndGameStatsManager EndGameStatsManager {
        get {
            if (!_initialized) Initialize();
            return _endGameStatsManager;
        }
    }

    /// <summary>
    /// Set only by Initialize. Code that reads the backing fields directly, such as SetDefeated
    /// with _scoreManager, sees null until one of the lazy getters has run.
    /// </summary>
    protected bool _initialized;

    /// <summary>
    /// Looks up every cached sibling in one pass and then marks the cache filled. After that, no
    /// getter in this group calls GetComponent again.
    /// </summary>
    private void Initialize() {
        _achievementTracker = GetComponent<AchievementTracker>();
        _talentManager = GetComponent<TalentManager>();
        _powerHandler = GetComponent<PlayerPowersHandler>();
        _chatManager = GetComponent<ChatManager>();
        _scoreManager = GetComponent<ScoreManager>();
        _endGameStatsManager = GetComponent<EndGameStatsManager>();
        _initialized = true;
    }

    protected PlayerResourceContainerComponent m_oPlayerResources;

    public PlayerResourceContainerComponent oPlayerResources {
        // Uses ??, which tests for a true null reference and not Unity's destroyed-object null.
        // This differs from the == null getters below, so a destroyed resource component is not
        // looked up again.
        get { return m_oPlayerResources ?? (m_oPlayerResources = GetComponent<PlayerResourceContainerComponent>()); }
    }

    protected PlayerRenderingManagerComponent m_oRenderingManager;

    /// <summary>
    /// Retries GetComponent on each access while the component is missing, and caches it from the
    /// first successful lookup.
    /// </summary>
    public PlayerRenderingManagerComponent oRenderingManager {
        get {
            if (m_oRenderingManager == null) {
                m_oRenderingManager = GetComponent<PlayerRenderingManagerComponent>();
            }

            return m_oRenderingManager;
        }
    }

    protected PlayerConstructionAbilityManagerComponent m_oConstructionManager;

    public PlayerConstructionAbilityManagerComponent oConstructionManager {
        get {
            if (m_oConstructionManager == null) {
                m_oConstructionManager = GetComponent<PlayerConstructionAbilityManagerComponent>();
            }

            return m_oConstructionManager;
        }
    }

    /// <summary>
    /// The unit counters here are decremented in DeductUnit and zeroed in RestartPlayer.
    /// </summary>
    public int MilitaryUnitCount = 0;
    public int VillagerCount = 0;
    public int TraderCount = 0;

    public int VillagersGatheringFood = 0;
    public int VillagersGatheringCrystal = 0;

    public int TradersGatheringCrystal = 0;

    protected PlayerPopulationManagerComponent m_oPopManager;

    public PlayerPopulationManagerComponent oPopManager {
        get {
            if (m_oPopManager == null) {
                m_oPopManager = GetComponent<PlayerPopulationManagerComponent>();
            }

            return m_oPopManager;
        }
    }

    protected PlayerResearchComponent m_oResearchComponent;

    public PlayerResearchComponent oResearchComponent {
        get {
            if (m_oResearchComponent == null) {
                m_oResearchComponent = GetComponent<PlayerResearchComponent>();
            }

            return m_oResearchComponent;
        }
    }

    protected PlayerUpgradeManagerComponent m_oUpgradeManagerComponent;

    public PlayerUpgradeManagerComponent oUpgradeManagerComponent {
        get {
            if (m_oUpgradeManagerComponent == null) {
                m_oUpgradeManagerComponent = GetComponent<PlayerUpgradeManagerComponent>();
            }

            return m_oUpgradeManagerComponent;
        }
    }

    protected bool _aimingSpell;

    public bool AimingSpell {
        get { return _aimingSpell; }
        set {
            _aimingSpell = value;
        }
    }

    [HideInInspector]
    public EInputState eCurrentInputState { get; set; }

    [HideInInspector]
    public VictoryState eCurrentVictoryState = VictoryState.VS_Playing;

    #endregion
    
    /// <summary>
    /// Hooks DeductUnit to the entity's death event. Each call adds another listener, so
    /// registering one entity twice makes DeductUnit run twice when it dies.
    /// </summary>
    public void RegisterUnitForDeath(BaseEntity entity) {
        entity.EventOnDeath.AddListener(DeductUnit);
    }

    /// <summary>
    /// Adjusts counters by unit type. A villager lowers VillagerCount and one gather counter, with
    /// berries counting as food: a villager dying while in GTS_Berry drops VillagerCount and
    /// VillagersGatheringFood by one each. A caravan lowers TraderCount, and also
    /// TradersGatheringCrystal if it was trading. Villager and caravan are checked before the
    /// ET_AllWarpartyUnits bitmask, so they never reduce MilitaryUnitCount.
    /// </summary>
    void DeductUnit(BaseEntity entity, BaseEntity killer) {
        if (entity.UnitEntityType == UnitEntityType.ET_Villager) {
            VillagerCount--;
            var gatherState = entity.GetComponent<EntityAIBehaviourVillager>().GetCurrentGatherTypeState();

            if (gatherState == EntityAIBehaviourVillager.GatherTypeState.GTS_Crystal) {
                VillagersGatheringCrystal--;
            }

            if (gatherState == EntityAIBehaviourVillager.GatherTypeState.GTS_Food ||
                gatherState == EntityAIBehaviourVillager.GatherTypeState.GTS_Berry) {
                VillagersGatheringFood--;
            }
        } else if (entity.UnitEntityType == UnitEntityType.ET_Caravan) {
            TraderCount--;

            if (entity.GetComponent<EntityAIBehaviourTrader>().GetTraderState() ==
                EntityAIBehaviourTrader.ETraderState.state_Trading) {
                TradersGatheringCrystal--;
            }
        } else if (entity.UnitEntityType.CompareSourceToBitmask(UnitEntityType.ET_AllWarpartyUnits)) {
             MilitaryUnitCount--;
        }
    }

    /// <summary>
    /// Translates the lobby choice into the gameplay faction. Suzn maps to FT_Sage, and any value
    /// not listed yields FT_None.
    /// </summary>
    public FactionType GetFactionType() {
        switch (_factiontype) {
            case ChooseFactionType.FactionType_FactionMika:
                return FactionType.FT_Mika;
            case ChooseFactionType.FactionType_FactionChar:
                return FactionType.FT_Char;
            case ChooseFactionType.FactionType_FactionSuzn:
                return FactionType.FT_Sage;
            default:
                return FactionType.FT_None;
        }
    }

    public ChooseFactionType GetPlayerFactionType() {
        return this._factiontype;
    }

    public void SetPlayerFactionType(ChooseFactionType factionType) {
        _factiontype = factionType;
    }

    #endregion

    /// <summary>
    /// Set only in HookPlayerSettings, from the instantiation data.
    /// </summary>
    public ulong steamProfileID { get; private set; }

    #region Non settings
    protected float fRunCommandTimestamp;

    GameObject m_oRallyPoint;
    /// <summary>
    /// Builds the flag on first use. It instantiates the prefab and walks every renderer, including
    /// inactive ones. For materials on one of the six listed shaders, it sets _MainColor and, where
    /// present, sets _TeamColor to cPlayerColor. It then hides the flag. Reading renderer.materials
    /// gives per-renderer copies, so the prefab's shared materials are untouched. The colour is
    /// captured only when the flag is created.
    /// </summary>
    protected GameObject oRallyPoint {
        get {
            if (!m_oRallyPoint) {
                m_oRallyPoint = MonoBehaviour.Instantiate(Resources.Load("Prefabs/Misc/RallyPoint") as GameObject);
                var renders = m_oRallyPoint.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer renderer in renders) {
                    foreach (var oMaterial in renderer.materials) {
                        if (oMaterial.shader == WarpartySettings.oModelShader ||
                            oMaterial.shader == WarpartySettings.oModelFillShader ||
                            oMaterial.shader == WarpartySettings.oModelCutoutShader ||
                            oMaterial.shader == WarpartySettings.TopFacingMasterMaterial ||
                            oMaterial.shader == WarpartySettings.EntityModelTransparent ||
                            oMaterial.shader == WarpartySettings.TopFacingMasterMaterialOpaque) {
                            if (oMaterial.HasProperty("_TeamColor")) {
                                Color col = this.cPlayerColor;
                                // With cheats on and silhouettes off, the team colour's alpha is
                                // zeroed before it is applied.
                                if (Cheats.HasCheatsEnabled && !Cheats.SilhouettesEnabled) {
                                    col.a = 0;
                                }
                                oMaterial.SetColor("_TeamColor", col);
                            }
                            oMaterial.SetColor("_MainColor", WarpartySettings.cMainColor);
                        }
                    }
                }
                
                // Starts inactive; showing the flag is left to whoever uses it. The !m_oRallyPoint
                // test above uses Unity's object check, so a destroyed flag is rebuilt on the next
                // access.
                m_oRallyPoint.SetActive(false);
            }
            return m_oRallyPoint;
        }
    }

    /// <summary>
    /// When was the internet health of this player last tested?
    /// </summary>
    public float fLastTestedMS { get; protected set; }

    /// <summary>
    /// Whether the local player is hovering the UI or not
    /// </summary>
    public bool IsHoveringUI {
        // Returns false when the input module is absent, so callers need no separate null check.
        get {
            return GameState.master.RewiredStandaloneinputModule != null &&
                   GameState.master.RewiredStandaloneinputModule.HoveringUI();
        }
    }

    /// <summary>
    /// Returns all players in the game, including spectators. Does not include AIs.
    /// </summary>
    public static List<WarpartyPlayer> AllGamePlayers {
        // The static player lists below only pass through the room manager's collections. They
        // return its list objects rather than building new ones.
        get { return WarpartyPUNRoomManager.GamePlayers; }
    }

    /// <summary>
    /// Returns all humans in the game, including spectators. Does not include AIs.
    /// </summary>
    public static List<HumanPlayer> AllHuman {
        get { return WarpartyPUNRoomManager.GameHumans; }
    }

    /// <summary>
    /// Returns all participating humans, does not include spectators. Does not include AIs.
    /// </summary>
    public static List<HumanPlayer> AllHumanPlayers {
        get { return WarpartyPUNRoomManager.GameHumanPlayers; }
    }

    /// <summary>
    /// Returns all spectating humans in the game,
    /// Does not include AIs.
    /// </summary>
    /// <returns>All game spectators</returns>
    public static List<HumanPlayer> AllHumanSpectators {
        get { return WarpartyPUNRoomManager.GameHumanSpectators; }
    }

    public static List<AIPlayer> AllAi {
        get { return WarpartyPUNRoomManager.GameAIPlayers; }
    }

    public static List<WarpartyPlayer> All {
        get { return WarpartyPUNRoomManager.AllPlayers; }
    }


    public static List<WarpartyPlayer> AllLocal {
        get { return WarpartyPUNRoomManager.LocalGamePlayers; }
    }

    public static HumanPlayer Local {
        get { return WarpartyPUNRoomManager.LocalPlayer; }
    }

    public static int NumGamePlayers {
        // Counts AllGamePlayers, so the number includes spectators but excludes AIs.
        get { return AllGamePlayers.Count; }
    }

    public static int NumLocalGamePlayers {
        get { return AllLocal.Count; }
    }

    /// <summary>
    /// The base class answers true, so every subclass that is not an AI has to override this.
    /// </summary>
    public virtual bool IsAiPlayer() {
        return true;
    }

    public bool isLocalPlayer {
        // Compares by reference with the room manager's single LocalPlayer. At most one player
        // object answers true.
        get => Local == this;
    }
    /// <summary>
    /// True when the Photon player taken from instantiation data index 0 is this machine's Photon
    /// player. If Awake found no instantiation data, AssignedConnection stays unset.
    /// </summary>
    public bool hasAuthority => AssignedConnection == PhotonNetwork.LocalPlayer;
    public Player AssignedConnection { get; private set; }

    /// <summary>
    /// Runs the local-player hook only on the instance that isLocalPlayer identifies, after the
    /// base client start.
    /// </summary>
    public override void OnStartClient() {
        base.OnStartClient();
        if (isLocalPlayer) {
            OnStartLocalPlayer();
        }
    }
    public override void OnStartServer() {
        base.OnStartServer();
    }

    public virtual void OnStartLocalPlayer() {
    }

    /// <summary>
    /// Returns this player object itself, so callers expecting a connection get the player.
    /// </summary>
    public WarpartyPlayer connectionToClient => this;

    #region overrides

    /// <summary>
    /// Empties the research modifiers before the base client start, so entries from an earlier
    /// session do not carry over.
    /// </summary>
    public override void PreStartClient() {
        ResearchIncreaseModifiers.Clear();
        base.PreStartClient();
    }

    #endregion

    /// <summary>
    /// Writes both the live amounts and the iStart values. RestartPlayer later resets resources
    /// from those iStart values. Suzn also receives a power amount; the other factions do not. For
    /// example, a non-Suzn player on RIT_High gets 500 food and 100 crystal, and both are stored as
    /// start values. A type not listed in the switch leaves everything unchanged.
    /// </summary>
    public virtual void SetStartingResources(LobbySettingsHook.ResourceIncreaseType type) {
        if (this.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn) {
            switch (type) {
                case LobbySettingsHook.ResourceIncreaseType.RIT_Low:
                    this.PowerHandler.SetPowerAmount(0);
                    oPlayerResources.SetFoodAmount(125);
                    oPlayerResources.SetCrystalAmount(0);
                    oPlayerResources.iStartFood = 125;
                    oPlayerResources.iStartCrystal = 0;
                    break;
                case LobbySettingsHook.ResourceIncreaseType.RIT_Medium:
                    this.PowerHandler.SetPowerAmount(25);
                    oPlayerResources.SetFoodAmount(300);
                    oPlayerResources.SetCrystalAmount(30);
                    oPlayerResources.iStartFood = 300;
                    oPlayerResources.iStartCrystal = 25;
                    break;
                case LobbySettingsHook.ResourceIncreaseType.RIT_High:
                    this.PowerHandler.SetPowerAmount(50);
                    oPlayerResources.SetFoodAmount(500);
                    oPlayerResources.SetCrystalAmount(75);
                    oPlayerResources.iStartFood = 500;
                    oPlayerResources.iStartCrystal = 75;
                    break;
                case LobbySettingsHook.ResourceIncreaseType.RIT_DeathMatch:
                    this.PowerHandler.SetPowerAmount(750);
                    oPlayerResources.SetFoodAmount(9250);
                    oPlayerResources.SetCrystalAmount(5000);
                    oPlayerResources.iStartFood = 9250;
                    oPlayerResources.iStartCrystal = 5000;
                    break;
            }
        } else {
            switch (type) {
                case LobbySettingsHook.ResourceIncreaseType.RIT_Low:
                    oPlayerResources.SetFoodAmount(100);
                    oPlayerResources.SetCrystalAmount(0);
                    oPlayerResources.iStartFood = 100;
                    oPlayerResources.iStartCrystal = 0;
                    break;
                case LobbySettingsHook.ResourceIncreaseType.RIT_Medium:
                    oPlayerResources.SetFoodAmount(250);
                    oPlayerResources.SetCrystalAmount(50);
                    oPlayerResources.iStartFood = 250;
                    oPlayerResources.iStartCrystal = 50;
                    break;
                case LobbySettingsHook.ResourceIncreaseType.RIT_High:
                    oPlayerResources.SetFoodAmount(500);
                    oPlayerResources.SetCrystalAmount(100);
                    oPlayerResources.iStartFood = 500;
                    oPlayerResources.iStartCrystal = 100;
                    break;
                case LobbySettingsHook.ResourceIncreaseType.RIT_DeathMatch:
                    oPlayerResources.SetFoodAmount(10000);
                    oPlayerResources.SetCrystalAmount(5000);
                    oPlayerResources.iStartFood = 10000;
                    oPlayerResources.iStartCrystal = 5000;
                    break;
            }
        }
    }

    /// <summary>
    /// Reads instantiation data slots 0 to 8 and slot 10 in a fixed order that must match what the
    /// spawner passed. Each unboxing cast needs the exact boxed type, so a slot sent as int but
    /// read as byte throws. HookPlayerSettings runs before base.Awake, so team, faction and colour
    /// are already set when the base class initializes.
    /// </summary>
    protected override void Awake() {
        if (photonView.InstantiationData != null) {
            this.AssignedConnection = (Player)photonView.InstantiationData[0];
            this.HookPlayerSettings(
                (string)photonView.InstantiationData[1], 
                (byte)photonView.InstantiationData[2], 
                (ulong)photonView.InstantiationData[3], 
                (byte)photonView.InstantiationData[4], 
                (byte)photonView.InstantiationData[5],
                (int)photonView.InstantiationData[6],
                (ChooseFactionType)photonView.InstantiationData[7],
                (int)photonView.InstantiationData[8],
                (bool)photonView.InstantiationData[10]);
            
        } else {
            Debug.LogError("We spawned a GAME player but did not add instantiation data?");
        }
        base.Awake();

        if (this.verboseLogging) {
            Debug.Log("Player Awake()");
        }

        // Cached here so the NetworkIdentity property never calls GetComponent itself.
        networkIdentity = GetComponent<NetworkIdentity>();

        this.latencyGuiStyleHeader.fontSize = 12;
        this.latencyGuiStyleHeader.normal.textColor = new Color(1.0f, 0.0f, 0.0f);
        this.latencyGuiStyleHeader.alignment = TextAnchor.UpperRight;

        // Creates all ten selection-group lists up front, so later code can index them without a
        // null check.
        for (int i = 0; i < oTargettedSelectionArr.Length; i++) {
            oTargettedSelectionArr[i] = new List<BaseEntity>();
        }

        if (playerName == string.Empty) {
            playerName = SteamConnect.Instance.GetPersonalName();
        }

        // Only two fog-of-war modes touch the flags. Any other mode keeps their current values,
        // which default to false.
        switch (LobbySettingsHook.FogOfWar) {
            case LobbySettingsHook.FogOfWarType.FOWT_Revealed:
                this.UsePowersAnywhere = false;
                this.HideMapUntilSeen = false;
                break;
            case LobbySettingsHook.FogOfWarType.FOWT_Full_Vision:
                this.UsePowersAnywhere = true;
                this.HideMapUntilSeen = false;
                break;
        }

        // Read before RegisterGamePlayer, so the ID reflects the players already present rather
        // than including this one.
        playerControllerId = All.Count();
        WarpartyPUNRoomManager.RegisterGamePlayer(this);
    }

    public void OnPlayerUnitDied() {

    }

    #region Initialization of player

    /// <summary>
    /// Stores identity and match settings. characterID is only logged. The colour index is clamped
    /// so that, with eight colours defined, an index of 8 or more becomes 0. The colour itself is
    /// then looked up from that clamped index.
    /// </summary>
    public void HookPlayerSettings(string playerName, int characterID, ulong profileID, int playerColor, byte teamNr, int eloscore, ChooseFactionType factionType, int spawnLocationIndex, bool isRanked) {
        if (verboseLogging) Debug.Log("Player HookPlayerSettings playerName:" + playerName + "\n - characterID:" + characterID+ "\n - profileID : "+profileID+"\n - playerColor : "+playerColor+"\n - teamNr : "+teamNr + "\n - factionType : "+factionType);
        Debug.Log(factionType);
        this.playerName = playerName;
        this.oChieftainSettings = WarpartySettings.oChieftainSettings.ElementAt(0);
        this._factiontype = factionType;
        this.steamProfileID = profileID;

        if (playerColor >= WarpartySettings.aPlayercolors.Count) {
            this.playerColor = 0;
        } else {
            this.playerColor = playerColor;
        }

        this.iTeamID = teamNr;
        this.eloScore = eloscore;
        this.spawnLocationIndex = spawnLocationIndex;
        this.PlayingRanked = isRanked;
        cPlayerColor = WarpartySettings.aPlayercolors.ElementAt(this.playerColor);
    }

    #region Client server part

    /// <summary>
    /// Waits frame by frame while the level is not yet marked loaded and any of these hold: this
    /// instance is not the local, authoritative player, the scene is still loading, or the map
    /// manager is missing. It then yields one more frame. Setup runs only if the level is still
    /// unmarked. If the flag was set meanwhile, the coroutine ends without calling
    /// SetClientServerValues or OnLevelLoaded.
    /// </summary>
    protected virtual IEnumerator PostLevelLoadedInit() {
        while (
            !s_levelHasLoaded && (
            !hasAuthority || !isLocalPlayer ||
            LevelGameState.Instance != null && !LevelGameState.Instance.SceneIsLoaded ||
            LevelGameState.Instance != null && LevelGameState.Instance.MapManager == null)) {
            yield return null;
        }

        yield return null;

        if (!s_levelHasLoaded) {
            SetClientServerValues();
            OnLevelLoaded();
        }
    }

    protected override void OnLevelLoaded() {
        base.OnLevelLoaded();
    }
    #endregion

    protected override void Start() {
        base.Start();
        if (verboseLogging) {
            Debug.Log("Player Start()");
        }

        // Keeps the player object alive across scene loads, so its state outlives the level that
        // spawned it.
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// The Regicide check runs on the server only while this player is still playing. Until the
    /// chieftain is found, it searches every frame. Once found, a destroyed or dead chieftain calls
    /// MarkThisPlayerDefeated, which sets VS_Lost and so stops this branch. The reveal branch fires
    /// every frame from five seconds after StartEndGameRevealTimer until ResetEndGameRevealTimer
    /// zeroes the timestamp.
    /// </summary>
    protected virtual void Update() {
        if (isServer && LobbySettingsHook.GameModeId == LobbySettingsHook.GameMode.GM_Regicide &&
            eCurrentVictoryState == VictoryState.VS_Playing) {
            if (!_chieftainWasCreated) {
                FindChieftain();
            } else if (_chieftain == null || _chieftain.AnimatorHandler.IsDead) {
                MarkThisPlayerDefeated();
            }
        }

        if (EndGameRevealTime > 0 && Time.time - EndGameRevealTime > 5f) {
            RevealAllPlayerBuildings();
        }
    }

    /// <summary>
    /// Latches true once a chieftain is seen. From then on, its absence means defeat rather than
    /// "not spawned yet".
    /// </summary>
    private bool _chieftainWasCreated;
    protected BaseEntity _chieftain;

    /// <summary>
    /// Scans every entity this player owns. If several chieftains exist, the last one found is
    /// kept.
    /// </summary>
    void FindChieftain() {
        List<BaseEntity> playerEntities = LevelCollectionManager.Instance.GetPlayerEntities(this);

        foreach (var entity in playerEntities) {
            if (entity.UnitEntityType == UnitEntityType.ET_Chieftain) {
                _chieftain = entity;
                _chieftainWasCreated = true;
            }
        }
    }


    /// <summary>
    /// Reveals every owned building except settlements. HideAllPlayerBuildings below hides all
    /// buildings, settlements included.
    /// </summary>
    public void RevealAllPlayerBuildings() {
        var entities = LevelCollectionManager.Instance.GetPlayerEntities(this);
        foreach (var entity in entities) {
            if (entity.HasBuildingComponent && entity.BuildingEntityType != BuildingEntityType.ET_Settlement)
                entity.ToggleRevealInFogOfWar(true);
        }
    }

    public void HideAllPlayerBuildings() {
        var entities = LevelCollectionManager.Instance.GetPlayerEntities(this);
        foreach (var entity in entities) {
            if (entity.HasBuildingComponent)
                entity.ToggleRevealInFogOfWar(false);
        }
    }

    #endregion

    protected virtual void OnDestroy() {
    }

    #region Victory state handing

    /// <summary>
    /// Runs only on the server. It marks this player lost, then collects the non-null players still
    /// playing. If two or more remain on different teams, it returns early without declaring a
    /// winner or notifying spectators. Otherwise every remaining player wins, except in campaign
    /// mode. For example, with teams 1,1,2, defeating the team-2 player leaves two team-1 players,
    /// and both become VS_Won.
    /// </summary>
    public void MarkThisPlayerDefeated() {
        if (!isServer) {
            Debug.LogWarning("Attempted to call MarkThisPlayerDefeated on a non-master client");
            return;
        }

        SetDefeated(false);

        List<WarpartyPlayer> players = new List<WarpartyPlayer>();
        //Check for game ending state
        foreach (var warpartyPlayer in AllGamePlayers) {
            if (warpartyPlayer == null) continue;
            if (warpartyPlayer.eCurrentVictoryState == VictoryState.VS_Playing) {
                players.Add(warpartyPlayer);
            }
        }

        // With zero or one player left, the team loop is skipped and the game is treated as over.
        if (players.Count > 1) {
            int currentTeam = -1;
            foreach (var warpartyPlayer in players) {
                if (currentTeam == -1) {
                    currentTeam = warpartyPlayer.iTeamID;
                } else if (currentTeam != warpartyPlayer.iTeamID) {
                    return;
                }
            }
        }

        if (!GameState.campaignMode) {
            foreach (var warpartyPlayer in players) {
                warpartyPlayer.SetVictorious();
            }
        }

        // The headless server posts the ranked result (both players' Elo) through the Steam web API.
        if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless && players.Count > 0)
            WarpartyPunHeadless.SendMatchResultToLeaderboard(players[0], this);

        // Reached only when the match is decided, so spectators are told once per ending.
        foreach (HumanPlayer humanSpectator in AllHumanSpectators) {
            humanSpectator.RpcShowSpectatorMessage();
        }
    }

    /// <summary>
    /// Only sets the lost state. Unlike MarkThisPlayerDefeated, it does not check whether anyone
    /// has won.
    /// </summary>
    public virtual void HasBeenDefeated(bool loading = false) {
        SetDefeated(loading);
    }

    protected virtual void SetDefeated(bool loading = false) {
        Debug.Log("Mark " + this.name + " as Defeated");
        // Reads the backing field, so the final graph snapshot is skipped if no lazy getter has
        // run Initialize yet.
        if (_scoreManager != null) _scoreManager.MakeGraphSnapShot(true);
        eCurrentVictoryState = VictoryState.VS_Lost;
    }

    public virtual void SetVictorious() {
        Debug.Log("Mark " + this.name + " as Victorious");
        if (_scoreManager != null) _scoreManager.MakeGraphSnapShot(true);
        eCurrentVictoryState = VictoryState.VS_Won;
    }

    #endregion

    /// <summary>
    /// Runs only on clients. It drops entries when registering is disabled, for survival AIs, and
    /// in the cases below. Achievement counters update only for the local player. The stored
    /// population is the current population cost minus this item's cost: with 25 used and a 5-cost
    /// unit, the row records 20. A building with no faction falls back to the player's own faction,
    /// but only Mika and Char are mapped.
    /// </summary>
    public void RegisterBuildOrderEntry(UnitEntityType unitType, BuildingEntityType buildingType, FactionType faction, int populationCost, ActionTypeResearch researchType, ActionTypeResearchGroup researchTypeGroup) {
        if (!isClient) {
            Debug.LogWarning("Attempted to register build order entry on a non-client server");
            return;
        }

        if (!AllowBuildOrderRegistering)
            return;

        var survivalAi = GetComponent<SurvivalAIPlayer>();
        if (survivalAi) return;

        // Rejects entries at game time 0, after the player leaves VS_Playing, when unit, building
        // and research are all empty, for Char special units, and while the loading window is
        // shown.
        if (WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime() == 0 || eCurrentVictoryState != VictoryState.VS_Playing ||
            ((int) unitType == 0 && (int) buildingType == 0 && (int)researchType == 0) ||
            (unitType == UnitEntityType.ET_SpecialUnit && faction == FactionType.FT_Char) ||
            (WindowManager.Instance != null && WindowManager.Instance.IsLoadingWindowVisible))
            return;

        if (this.AchievementTracker && this == Local) {
            if (unitType == UnitEntityType.ET_Golem) {
                if (faction == FactionType.FT_Char) {
                    AchievementTracker.AddGolemTrained();
                } else if (faction == FactionType.FT_Mika) {
                    AchievementTracker.AddTrexTrained();
                } else if (faction == FactionType.FT_Sage) {
                    AchievementTracker.AddMammothTrained();
                }
            }

            if (buildingType == BuildingEntityType.ET_WatchTower) {
                AchievementTracker.AddTowerBuilt();
            }

            if (buildingType == BuildingEntityType.ET_Settlement) {
                AchievementTracker.AddSettlementBuilt();
            }

            if ((int) buildingType != 0) {
                if ((int) faction != 0) {
                    AchievementTracker.BuiltBuilding(faction, buildingType);
                } else {
                    switch (_factiontype) {
                        case ChooseFactionType.FactionType_FactionMika:
                            AchievementTracker.BuiltBuilding(FactionType.FT_Mika, buildingType);
                            break;
                        case ChooseFactionType.FactionType_FactionChar:
                            AchievementTracker.BuiltBuilding(FactionType.FT_Char, buildingType);
                            break;
                    }
                }
            }

            if (researchType == ActionTypeResearch.AT_TownDefenseBoost) {
                AchievementTracker.SetFortificationResearched();
            }
        }

        // At 200 rows a unit is refused, but a building or research entry still passes to the
        // general cap on the next line.
        if (this.BuildOrder.Count >= BUILDORDER_MAX_UNITS && (int) unitType != 0) return;
        if (this.BuildOrder.Count >= BUILDORDER_MAX_GENERAL) return;

        BuildOrder.Add(new BuildOrderEntry {
            seconds = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime(),
            population = oPopManager.CurrentPopulationCost - populationCost,
            populationCap = oPopManager.currentPopulationCap,
            unitType = unitType,
            buildingType = buildingType,
            faction = faction,
            researchType = researchType,
            researchTypeGroup = researchTypeGroup
        });
    }

    #region PlayInput
    /// <summary>
    /// Each selected entity with a skill collection looks up the skill at skillindex, where
    /// ElementAt throws if the index is past the end. It casts only if the skill is ready and a
    /// mouse ray hits something within fRayCastDistance on the fog-ignoring layers. CastSkill is
    /// empty in this class, so nothing happens unless a subclass overrides it.
    /// </summary>
    public void HandleSkillCastInput(int skillindex) {
        EntitySkillCollectionComponent skillcollections = null;
        foreach (var entity in oSelected) {
            skillcollections = entity.GetComponent<EntitySkillCollectionComponent>();
            if (skillcollections != null) {
                var skill = skillcollections.aSkills.ElementAt(skillindex);

                RaycastHit hit;
                Ray ray = GameCamera.MainCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

                if (skill.Value.CanCast() && Physics.Raycast(ray, out hit, WarpartySettings.fRayCastDistance, Utility.RayCastIgnoreFogOfWar)) {
                    CastSkill(skillcollections, skill.Key, hit.point);
                }
            }
        }
    }

    #endregion

    #region Looking for entities
    /// <summary>
    /// Gets entities that currently state as being 'Idle" - making no action.
    /// </summary>
    public List<BaseEntity> GetIdlingVillagers() {
        // Suzn players use wisps and everyone else uses villagers. Either way an entry must be
        // active, in VS_Idle, alive and not moving. Traders are then added with no state check,
        // only active, alive and stationary, so a paused trader counts as idle.
        var villagers = new List<BaseEntity>();

        if (GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn) {
            var wispVillagers = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAiBehaviourWisp>(this);
            if (wispVillagers.Count > 0) {
                for (int index = wispVillagers.Count - 1; index >= 0; index--) {
                    EntityAiBehaviourWisp entityAi = wispVillagers[index];

                    if (!entityAi) continue;

                    if (entityAi.gameObject.activeSelf &&
                        entityAi.GetCurrentVillagerState() == EntityAIBehaviourVillager.VillagerState.VS_Idle &&
                        entityAi.oEntity.HealthComponent.GetHealth() > 0 && entityAi.IsMoving == false) {
                        villagers.Add(entityAi.oEntity);
                    }
                }
            }
        } else {
            var normalVillagers = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(this);
            if (normalVillagers.Count > 0) {
                for (int index = normalVillagers.Count - 1; index >= 0; index--) {
                    EntityAIBehaviourVillager entityAi = normalVillagers[index];

                    if (!entityAi) continue;
                    if (entityAi.gameObject.activeSelf &&
                        entityAi.GetCurrentVillagerState() == EntityAIBehaviourVillager.VillagerState.VS_Idle &&
                        entityAi.oEntity.HealthComponent.GetHealth() > 0 && entityAi.IsMoving == false) {
                        villagers.Add(entityAi.oEntity);
                    }
                }
            }
        }


        var traders = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourTrader>(this);

        foreach (var trader in traders) {
            if (trader == null) continue;
            if (trader.gameObject.activeSelf &&
                trader.oEntity.HealthComponent.GetHealth() > 0 && trader.IsMoving == false) {
                villagers.Add(trader.oEntity);
            }
        }

        return villagers;
    }

    #endregion

    /// <summary>
    /// Does nothing for a null building. A reset makes the construction component recalculate its
    /// default flag spot. Otherwise the flag moves to pos, and isShift is passed along.
    /// </summary>
    protected void SetRallyPoint(GameObject building, bool isReset, Vector3 pos, bool isShift) {
        if (building == null) {
            return;
        }
        if (isReset) {
            building.GetComponent<EntityConstructionAbilityCollectionComponent>().CalculateFlagLocation();
        } else {
            building.GetComponent<EntityConstructionAbilityCollectionComponent>().SetFlagLocation(pos, isShift);
        }
    }

    /// <summary>
    /// Works like SetRallyPoint, but it points the flag at an entity instead of a position.
    /// </summary>
    protected void SetRallyTarget(GameObject building, bool isReset, BaseEntity target, bool isShift) {
        if (isReset) {
            building.GetComponent<EntityConstructionAbilityCollectionComponent>().CalculateFlagLocation();
        } else {
            building.GetComponent<EntityConstructionAbilityCollectionComponent>().SetFlagTarget(target, isShift);
        }
    }

    #region Reveal all buildings when one player won

    /// <summary>
    /// Zero means no reveal is pending. Update compares it against Time.time.
    /// </summary>
    public float EndGameRevealTime;

    public void StartEndGameRevealTimer() {
        EndGameRevealTime = Time.time;
    }

    /// <summary>
    /// Hides buildings only when a timer was actually running, so calling this repeatedly costs
    /// nothing.
    /// </summary>
    public void ResetEndGameRevealTimer() {
        if (EndGameRevealTime != 0) {
            EndGameRevealTime = 0;
            HideAllPlayerBuildings();
        }
    }

    #endregion

    public float GetTimeAsMinutes() {
        float gameTime = WarpartyPUNGameSettingsManager.Instance.GetCurrentGameTime();
        // Storing the value in a float first makes the division fractional, so 150 seconds gives
        // 2.5 minutes rather than 2.
        gameTime = gameTime / 60;

        return gameTime;
    }

    #region Milestones / achievements

    /// <summary>
    /// A client applies the milestone update directly. Any other peer sends it to the RPC handler,
    /// which makes the same call.
    /// </summary>
    public void UpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID id, int value) {
        if (isClient) {
            Stats.UpdateMilestoneTracker(id, value, this);
        } else {
            RPC("PUNRpcUpdatePlayerMilestoneTracker", id, value);
        }
    }

    [PunRPC]
    public void PUNRpcUpdatePlayerMilestoneTracker(Stats.MilestoneTrackerID id, int value) {
        Stats.UpdateMilestoneTracker(id, value, this);
    }

    /// <summary>
    /// A client unlocks the achievement at once. Any other peer forwards it through the RPC
    /// handler, which makes the same call.
    /// </summary>
    public void UnlockPlayerAchievement(AchievementManager.AchievementId id) {
        if (isClient) {
            AchievementManager.Instance.UnlockAchievement(id);
        } else {
            RPC("PUNRpcUnlockPlayerAchievement", id);
        }
    }

    [PunRPC]
    public void PUNRpcUnlockPlayerAchievement(AchievementManager.AchievementId id) {
        AchievementManager.Instance.UnlockAchievement(id);
    }

    #endregion

    #region skills
    /// <summary>
    /// The base version ignores the cast. Skill behaviour comes from subclasses.
    /// </summary>
    public virtual void CastSkill(EntitySkillCollectionComponent skillcollections, string skillName, Vector3 WorldSpaceMousePosition) { }
    #endregion

    #endregion


    #region Loading tools
    public EntitySkillCollectionComponent oCurrentSkillCollectionToHandle = null;
    #endregion

    /// <summary>
    /// Attempts to load external settings
    /// </summary>
    /// <param name="path">The filepath of the external settings file</param>
    public GameSettingsContainer LoadExternalEntitySettings(string path) {
        //Attempt to read a new file in every case;
        try {
            // Splits each non-blank line on every comma, with no quote handling. A line whose
            // first cell is filled starts a new entity block, and lines with an empty first cell
            // join the current block. For example, "Archer,hp,10", ",dmg,3", "Wolf,hp,20" produce
            // an Archer block of two rows and a Wolf block of one. Each block goes to
            // ReadEntityFromCSV when the next block starts, and the last one after the loop. Only
            // a missing file is caught: it logs a warning and returns null, and other exceptions
            // reach the caller.
            GameSettingsContainer container = new GameSettingsContainer();
            using (StreamReader sr = new StreamReader(File.OpenRead(path))) {
                List<string[]> aEntityDataRaw = new List<string[]>();

                while (!sr.EndOfStream) {
                    var line = sr.ReadLine();
                    // Blank lines (an edited file's last line, say) carry no cells to read.
                    if (line.Trim().Length == 0) continue;
                    var currentLine = line.Split(new[] {','});
                    aEntityDataRaw.Add(currentLine);
                }

                List<string[]> entityData = null;

                foreach (var entitySettingsLine in aEntityDataRaw) {
                    if (entitySettingsLine[0] != string.Empty) {
                        if (entityData != null) {
                            container.ReadEntityFromCSV(entityData, 1);
                        }

                        entityData = new List<string[]>();
                    }

                    entityData.Add(entitySettingsLine);
                }

                // An empty file holds no entity.
                if (entityData != null) container.ReadEntityFromCSV(entityData, 1);
            }

            return container;
        } catch (FileNotFoundException ex) {
            Debug.LogWarning("Tried to read a file that did not exist at " + path + ". Error message: " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Falls back to a default-constructed settings object and false when no external settings are
    /// loaded. Otherwise it defers to the container.
    /// </summary>
    public bool GetAlternateEntitySetting(string name, out GameSettingsContainer.EntityBaseSettings baseSettings) {
        if (oExternalEntitySettings == null) {
            baseSettings = new GameSettingsContainer.EntityBaseSettings();
            return false;
        }

        return oExternalEntitySettings.GetAlternateEntitySetting(name, out baseSettings);
    }

    /// <summary>
    /// Clears every ghost first, so de-duplication by position only applies within one refresh. An
    /// observer spectator sees the queue of the player whose vision they hold. If there is no such
    /// player, the clear still happens and nothing is redrawn.
    /// </summary>
    public void RefreshBuildQueueRender() {
        ClearBuildQueueRenderers();
        WarpartyPlayer source = this;

        if (Local.viewType == HumanPlayer.ViewType.OBSERVER_SPECTATOR) {
            source = SpectatorDetails.CurrentVisionHolder;
        }

        if (source == null) return;

        if (source.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn) {
            RefreshBuildQueueRenderForWisp(source);
        } else {
            RefreshBuildQueueRenderForVillager(source);
        }
    }

    /// <summary>
    /// Draws one ghost per queued building for each wisp, skipping positions already drawn.
    /// Rebuildable buildings use their regular-version prefab. Each mesh becomes a child given the
    /// marker material, and submeshes whose source material has _MainTex get a fresh copy carrying
    /// that texture. The parent is still at the origin with identity rotation when pieces attach,
    /// so each piece's world pose becomes its local pose. Moving the parent afterwards carries the
    /// whole assembly to vTargetLocation.
    /// </summary>
    public void RefreshBuildQueueRenderForWisp(WarpartyPlayer source) {
        var wisps = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAiBehaviourWisp>(source);

        foreach (var entity in wisps) {
            var queue = entity.oEntity.AbilityCollection.aConstructionqueue
                .Where(e => e.oConstrucionAbilityTarget as ConstructionAbility_Building != null).ToList();

            foreach (var queueItem in queue) {
                var alreadyExistsInList = _currentQueuePositions.Contains(queueItem.vTargetLocation);

                if (alreadyExistsInList) continue;

                ConstructionAbility_Building constructItem = queueItem.oConstrucionAbilityTarget as ConstructionAbility_Building;

                GameObject buildQueueImage = new GameObject("Build Queue Image");
                var renderers = new List<Renderer>();

                GameObject buildingPrefab = null;

                if (constructItem.BuildingToConstruct.oEntity.RebuildableComponent != null) {
                    buildingPrefab = constructItem.BuildingToConstruct.oEntity.RegularVersionObject;
                } else {
                    buildingPrefab = constructItem.BuildingToConstruct.gameObject;
                }

                //check for all meshes within children of the building
                var buildingPrefabMesh = GetMeshes(buildingPrefab);
                //Create submesh meshes for the pending construction marker
                foreach (var buildingMesh in buildingPrefabMesh) {
                    if (buildingMesh.oMesh != null) {
                        GameObject buildingPiece = new GameObject("constructionsubmesh");

                        buildingPiece.transform.position = buildingMesh.fLocalPosition;
                        buildingPiece.transform.rotation = buildingMesh.flocalRotation;
                        buildingPiece.transform.parent = buildQueueImage.transform;
                        buildingPiece.transform.localScale = buildingMesh.fScale;
                        buildingPiece.AddComponent<MeshFilter>().mesh = buildingMesh.oMesh;
                        var meshRend = buildingPiece.AddComponent<MeshRenderer>();
                        var newMaterial = new Material[buildingMesh.oMesh.subMeshCount];
                        for (int i = 0; i < buildingMesh.oMesh.subMeshCount; i++) {
                            if (buildingMesh.aMaterials[i].HasProperty("_MainTex")) {
                                newMaterial[i] = new Material(Data.LocalGameSettings.oConstructionMarkerValidMat);
                                newMaterial[i].SetTexture("_MainTex", buildingMesh.aMaterials[i].GetTexture("_MainTex"));
                            } else {
                                newMaterial[i] = Data.LocalGameSettings.oConstructionMarkerValidMat;
                            }
                        }

                        meshRend.materials = newMaterial;
                        renderers.Add(meshRend);
                    }
                }

                buildQueueImage.transform.position = queueItem.vTargetLocation;
                buildQueueImage.transform.rotation = queueItem.vTargetRotation;
                // The marker receives the building's radius plus the minimum building spacing,
                // along with the worker, the construction item and the queue item's id.
                buildQueueImage.AddComponent<BuildingLocationMarker>().Init(
                    Mathf.Max(constructItem.BuildingToConstruct.oEntity.CalculateRadius(),
                        constructItem.BuildingToConstruct.oEntity.CalculateRadius()) +
                    Data.LocalGameSettings.fMinimumDistanceBetweenBuildings, entity.oEntity, constructItem, queueItem.RandomAssignedId, entity);

                aBuildQueueRenderers.Add(buildQueueImage);
                _currentQueuePositions.Add(queueItem.vTargetLocation);
            }
        }
    }

    /// <summary>
    /// Repeats RefreshBuildQueueRenderForWisp step for step, but for villager owners. A change to
    /// how ghosts are built here needs the same change in the wisp version.
    /// </summary>
    public void RefreshBuildQueueRenderForVillager(WarpartyPlayer source) {
        var villagers = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(source);

        foreach (var entity in villagers) {
            var queue = entity.oEntity.AbilityCollection.aConstructionqueue
                .Where(e => e.oConstrucionAbilityTarget as ConstructionAbility_Building != null).ToList();

            foreach (var queueItem in queue) {
                var alreadyExistsInList = _currentQueuePositions.Contains(queueItem.vTargetLocation);

                if (alreadyExistsInList) continue;

                ConstructionAbility_Building constructItem =
                    queueItem.oConstrucionAbilityTarget as ConstructionAbility_Building;

                GameObject buildQueueImage = new GameObject("Build Queue Image");
                var renderers = new List<Renderer>();

                GameObject buildingPrefab = null;

                if (constructItem.BuildingToConstruct.oEntity.RebuildableComponent != null) {
                    buildingPrefab = constructItem.BuildingToConstruct.oEntity.RegularVersionObject;
                } else {
                    buildingPrefab = constructItem.BuildingToConstruct.gameObject;
                }

                //check for all meshes within children of the building
                var buildingPrefabMesh = GetMeshes(buildingPrefab);
                //Create submesh meshes for the pending construction marker
                foreach (var buildingMesh in buildingPrefabMesh) {
                    if (buildingMesh.oMesh != null) {
                        GameObject buildingPiece = new GameObject("constructionsubmesh");

                        buildingPiece.transform.position = buildingMesh.fLocalPosition;
                        buildingPiece.transform.rotation = buildingMesh.flocalRotation;
                        buildingPiece.transform.parent = buildQueueImage.transform;
                        buildingPiece.transform.localScale = buildingMesh.fScale;
                        buildingPiece.AddComponent<MeshFilter>().mesh = buildingMesh.oMesh;
                        var meshRend = buildingPiece.AddComponent<MeshRenderer>();
                        var newMaterial = new Material[buildingMesh.oMesh.subMeshCount];
                        for (int i = 0; i < buildingMesh.oMesh.subMeshCount; i++) {
                            if (buildingMesh.aMaterials[i].HasProperty("_MainTex")) {
                                newMaterial[i] = new Material(Data.LocalGameSettings.oConstructionMarkerValidMat);
                                newMaterial[i]
                                    .SetTexture("_MainTex", buildingMesh.aMaterials[i].GetTexture("_MainTex"));
                            } else {
                                newMaterial[i] = Data.LocalGameSettings.oConstructionMarkerValidMat;
                            }
                        }

                        meshRend.materials = newMaterial;
                        renderers.Add(meshRend);
                    }
                }

                buildQueueImage.transform.position = queueItem.vTargetLocation;
                buildQueueImage.transform.rotation = queueItem.vTargetRotation;
                buildQueueImage.AddComponent<BuildingLocationMarker>().Init(
                    Mathf.Max(constructItem.BuildingToConstruct.oEntity.CalculateRadius(),
                        constructItem.BuildingToConstruct.oEntity.CalculateRadius()) +
                    Data.LocalGameSettings.fMinimumDistanceBetweenBuildings, entity.oEntity, constructItem, queueItem.RandomAssignedId, entity);

                aBuildQueueRenderers.Add(buildQueueImage);
                _currentQueuePositions.Add(queueItem.vTargetLocation);
            }
        }
    }

    /// <summary>
    /// Collects both plain and skinned meshes from the children that GetComponentsInChildren
    /// returns. It records shared meshes and materials rather than copies, together with world
    /// position, world rotation and lossy scale. The refresh methods rely on these world values
    /// when placing pieces under an origin-positioned parent.
    /// </summary>
    public List<ConstructionMeshCollector> GetMeshes(GameObject entity) {
        List<ConstructionMeshCollector> entityMeshCollection = new List<ConstructionMeshCollector>();

        MeshFilter[] arrMeshFilter = entity.GetComponentsInChildren<MeshFilter>();
        for (int i = 0; i < arrMeshFilter.Length; i++) {
            ConstructionMeshCollector current = new ConstructionMeshCollector();

            current.oMesh = arrMeshFilter[i].sharedMesh;
            current.fScale = arrMeshFilter[i].transform.lossyScale;
            current.fLocalPosition = arrMeshFilter[i].transform.position;
            current.flocalRotation = arrMeshFilter[i].transform.rotation;
            current.aMaterials = arrMeshFilter[i].GetComponent<Renderer>().sharedMaterials;

            entityMeshCollection.Add(current);
        }

        SkinnedMeshRenderer[] arrSkinnedMeshes = entity.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int i = 0; i < arrSkinnedMeshes.Length; i++) {
            ConstructionMeshCollector current = new ConstructionMeshCollector();

            current.oMesh = arrSkinnedMeshes[i].sharedMesh;
            current.fScale = arrSkinnedMeshes[i].transform.lossyScale;
            current.fLocalPosition = arrSkinnedMeshes[i].transform.position;
            current.flocalRotation = arrSkinnedMeshes[i].transform.rotation;
            current.aMaterials = arrSkinnedMeshes[i].sharedMaterials;
            entityMeshCollection.Add(current);
        }

        return entityMeshCollection;
    }

    /// <summary>
    /// Unity's Destroy is deferred to the end of the frame, but the list entries are removed now,
    /// so a refresh in the same frame starts from empty lists.
    /// </summary>
    private void ClearBuildQueueRenderers() {
        _currentQueuePositions.Clear();

        while (aBuildQueueRenderers.Count > 0) {
            Destroy(aBuildQueueRenderers[0]);
            aBuildQueueRenderers.RemoveAt(0);
        }
    }

    /// <summary>
    /// Order matters here. The PowerHandler getter runs Initialize before _talentManager is used
    /// directly, and the ScoreManager getter runs before _scoreManager is cleared. Resources return
    /// to the iStart values recorded by SetStartingResources, the victory state goes back to
    /// VS_Playing, and every unit counter is zeroed.
    /// </summary>
    public virtual void RestartPlayer()
    {
        ResearchIncreaseModifiers.Clear();
        FoodResourceTradeUseCounter = 0;
        CrystalResourceTradeUseCounter = 0;
        EndGameStatsManager.ClearAllStats();
        EffectSoundManager.DestroyAllSounds();
        UnityAnalyticsDataManager.Instance.RestartCurrentSession();
        this.PowerHandler.ClearAllPowers();
        this._talentManager.ResetTalentsManager();
        this.oUpgradeManagerComponent.oPlayerUpgrades.Clear();
        this.oResearchComponent.ClearAllResearch();
        this.CostReductionList.Clear();
        this.ProductionEfficiencyBoostList.Clear();
        this.BuildingEfficiency = 1f;
        this.ProductionEfficiency = 1f;
        bGodmode = false;
        this.ScoreManager.Restart();
        _scoreManager.ClearAllScores();
        this.oPlayerResources.SetFoodAmount(oPlayerResources.iStartFood, true);
        this.oPlayerResources.SetCrystalAmount(oPlayerResources.iStartCrystal, true);
        this.eCurrentVictoryState = VictoryState.VS_Playing;
        MilitaryUnitCount = 0;
        VillagerCount = 0;
        TraderCount = 0;
        VillagersGatheringFood = 0;
        VillagersGatheringCrystal = 0;
        TradersGatheringCrystal = 0;
    }

    /// <summary>
    /// Values read from the Photon stream also go through this setter, so a remote change triggers
    /// the same refresh.
    /// </summary>
    public bool bGodmode {
        get {
            return m_bGodmode;
        }
        set {
            // The handler runs before the new value is stored. Inside OnGodmodeChanged, the
            // property still reads the old value, and the new one arrives as the argument.
            if (m_bGodmode != value) {
                //We just flipped, so totally refresh the UI
                OnGodmodeChanged(value);
            }

            m_bGodmode = value;
        }
    }

    /// <summary>
    /// Only the local player's selection and action panels are flagged for redraw; other player
    /// objects ignore the change.
    /// </summary>
    protected void OnGodmodeChanged(bool bNewGodmode) {
        if (isLocalPlayer == true) {
            SelectionInfoUI.ShouldRefreshSelection = true;
            ActionButtonPanelUI.ShouldRefreshSelection = true;
        }
    }
    #endregion

    #endregion
}
