using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The base of every unit and building. It holds the entity's identity and type tags, its owner and
/// team, shortcuts to its components, its geometry and stats, the entity effects that are active on
/// it and its lifecycle: the ownership init that starts every BaseEntityComponent, the per-frame
/// update pump, death and cleanup.
/// The server (Photon master client) is authoritative; clients are told through RPCs.
/// </summary>
public class BaseEntity : WarpartyNetworkBehaviour, ITrigger
{
    #region Nested types

    /// <summary>
    /// The side an entity is on, on top of its owner's team. Player entities fight for their owner,
    /// neutral ones belong to nobody, allied neutrals are friendly to everyone and aggressive ones
    /// attack everyone.
    /// </summary>
    public enum EentityTeams : byte
    {
        TEAM_Player = 0,
        TEAM_Neutral,
        TEAM_AlliedNeutral,
        TEAM_Agressive
    }

    #endregion

    #region Variables

    [Header("Entity type")]
    public UnitEntityType UnitEntityType;
    public BuildingEntityType BuildingEntityType;
    public FactionType FactionType;
    public DinoType DinoType;
    public EntityUIType EntityUIType;

    [Header("Team")]
    public EentityTeams eTeamSetting = EentityTeams.TEAM_Player;
    /// <summary>
    /// The team this entity fights for: its team setting offset by its owner's team.
    /// </summary>
    [HideInInspector]
    public byte iTeamID = 0;

    [Header("Stats")]
    /// <summary>
    /// Higher values are picked first by units that choose their targets by priority.
    /// </summary>
    public int AttackPriorityValue = 0;
    public float MovementSpeed = 5f;
    public float ActualVisionRange = 15f;
    /// <summary>
    /// The movement speed this entity had when it was created, before upgrades and effects.
    /// </summary>
    [HideInInspector]
    public float MovementSpeedOnSpawn;
    [HideInInspector]
    public int UnitsKilled = 0;
    public bool HasSpecialSelectSound = false;

    [Header("Geometry")]
    /// <summary>
    /// A radius above 0 replaces the one calculated from the colliders.
    /// </summary>
    [SerializeField]
    protected float fRadiusOverride = 0f;

    [Header("Death")]
    public float fTimeTillDespawnAfterDestroy = 5f;
    public float fTimeTillStartSinkingAfterDestroy = 0f;

    [Header("Fog of war")]
    /// <summary>
    /// Optional ghost that stays behind in the fog of war once this entity has been seen.
    /// </summary>
    [SerializeField]
    protected DummyUIComponent oDummyPrefab;
    [SerializeField]
    protected float fLosRaycastThickness = 0.5f;
    /// <summary>
    /// Seconds between two visibility checks on a client.
    /// </summary>
    [SerializeField]
    protected float fVisibilityCheckInterval = 0.25f;
    [SerializeField]
    protected Color cNeutralTeamColor = Color.gray;

    [Header("Construction")]
    /// <summary>
    /// The finished-building model of a construction yard.
    /// </summary>
    public GameObject RegularVersionObject;
    [HideInInspector]
    public int iOriginalSpawnFoodCost;
    [HideInInspector]
    public int iOriginalSpawnCrystalCost;
    [HideInInspector]
    public int iOriginalSpawnPowerCost;

    [Header("Debug")]
    public bool bVerboseStatLogging = false;

    /// <summary>
    /// While false, a unit that is not owned by the local player does not run its AI.
    /// </summary>
    [HideInInspector]
    public bool bIsActive = true;
    [HideInInspector]
    public bool bIsVisible = true;
    [HideInInspector]
    public bool bMarkedForCleanup = false;
    [HideInInspector]
    public bool bHasFullyInitializedServer = false;
    [HideInInspector]
    public bool bHasFullyInitializedClient = false;

    /// <summary>
    /// Settings read from the entity settings file for this entity, when it has any.
    /// </summary>
    [HideInInspector]
    public GameSettingsContainer.EntityBaseSettings entitySettingsOverride;

    [HideInInspector]
    public WarpartyPlayer oOwner;
    /// <summary>
    /// The entity that spawned this one (a spawner camp, a skill, a trigger...).
    /// </summary>
    [HideInInspector]
    public BaseEntity oOriginalSpawningSource;
    /// <summary>
    /// The prefab this entity was created from.
    /// </summary>
    [HideInInspector]
    public BaseEntity oPrefabSource;
    /// <summary>
    /// The last entity that damaged this one; it is credited with the kill.
    /// </summary>
    [HideInInspector]
    public BaseEntity oKillSource;

    /// <summary>
    /// The position the entity was put in the grid with; the grid cell is this position divided by
    /// GridSystem.GridSize.
    /// </summary>
    [HideInInspector]
    public Vector3 PreviousLocation;
    /// <summary>
    /// Set once the entity has left the grid, so it is not removed twice.
    /// </summary>
    [HideInInspector]
    public bool WasDestroyed = false;

    // Events
    [HideInInspector] public EventDeathContainer EventOnDeath = new EventDeathContainer();
    [HideInInspector] public UnityEvent EventOnDespawn = new UnityEvent();
    [HideInInspector] public EventReviveContainer EventOnRevive = new EventReviveContainer();
    [HideInInspector] public EventApplyEffectContainer EventOnApplyEffect = new EventApplyEffectContainer();
    [HideInInspector] public EventRemoveEffectContainer EventOnRemoveEffect = new EventRemoveEffectContainer();
    [HideInInspector] public EventApplyCrowdControlContainer EventOnApplyCrowdControl = new EventApplyCrowdControlContainer();
    [HideInInspector] public EventClearCrowdControlContainer EventOnClearCrowdControl = new EventClearCrowdControlContainer();

    /// <summary>
    /// Effects that are active on this entity, in order of application.
    /// </summary>
    protected List<EntityEffect> aActiveEffects = new List<EntityEffect>();

    private bool m_bOwnershipInitDone = false;
    private bool m_bServerInitPending = false;
    private bool m_bClientInitPending = false;
    private bool m_bRegistered = false;
    private bool m_bIsKilled = false;
    private bool m_bIsStealthed = false;
    private bool m_bRevealedInFogOfWar = false;
    private float m_fRadius = -1f;
    private float m_fNextVisibilityCheck = 0f;
    private Vector3 m_vLastFramePosition;
    private float m_fCurrentMovementSpeed = 0f;
    private List<Renderer> m_aCachedRenderers;
    private List<Light> m_aCachedLights;
    private LoSBlockedAperturePlane m_oVisionPlane;
    private DummyUIComponent m_oDummyComp;

    #endregion

    #region Component shortcuts

    // Every shortcut is a cached GetComponent. A missing component is looked up again on the next
    // read, so shortcuts work in Awake, on prefabs and after components are added later.
    private EntityHealthComponent m_oHealthComponent;
    private EntityWeaponComponent m_oWeaponComponent;
    private EntityAnimatorEventHandler m_oAnimatorHandler;
    private EntityAiBehaviour m_oAIBehaviour;
    private EntityAiBehaviourWarparty m_oWarpartyBehaviour;
    private EntityAIBehaviourVillager m_oVillagerAiBehavior;
    private EntityConstructionAbilityCollectionComponent m_oAbilityCollection;
    private EntityRebuildableComponent m_oRebuildableComponent;
    private EntityBuildingComponent m_oBuildingComponent;
    private EntityUIComponent m_oUIComponent;
    private EntityGatherComponent m_oGatherComponent;
    private EntityTurretComponent m_oTurretComponent;
    private AttackRangeCircle m_oAttackRangeCircle;
    private UnitActiveAbility m_oActiveAbility;
    private MapManager m_oMapManager;

    protected T GetCachedComponent<T>(ref T cache) where T : Component
    {
        if (cache == null)
        {
            cache = GetComponent<T>();
        }
        return cache;
    }

    public EntityHealthComponent HealthComponent { get { return GetCachedComponent(ref m_oHealthComponent); } }
    public bool HasHealthComponent { get { return HealthComponent != null; } }

    public EntityWeaponComponent WeaponComponent { get { return GetCachedComponent(ref m_oWeaponComponent); } }
    public bool HasWeaponComponent { get { return WeaponComponent != null; } }

    public EntityAnimatorEventHandler AnimatorHandler { get { return GetCachedComponent(ref m_oAnimatorHandler); } }
    public bool HasAnimatorHandler { get { return AnimatorHandler != null; } }

    public EntityAiBehaviour AIBehaviour { get { return GetCachedComponent(ref m_oAIBehaviour); } }
    public bool HasAIBehaviour { get { return AIBehaviour != null; } }

    public EntityAiBehaviourWarparty WarpartyBehaviour { get { return GetCachedComponent(ref m_oWarpartyBehaviour); } }
    public bool HasWarpartyBehaviour { get { return WarpartyBehaviour != null; } }

    public EntityAIBehaviourVillager VillagerAiBehavior { get { return GetCachedComponent(ref m_oVillagerAiBehavior); } }

    public EntityConstructionAbilityCollectionComponent AbilityCollection { get { return GetCachedComponent(ref m_oAbilityCollection); } }
    public bool HasAbilityCollection { get { return AbilityCollection != null; } }

    public EntityRebuildableComponent RebuildableComponent { get { return GetCachedComponent(ref m_oRebuildableComponent); } }
    public bool HasRebuildableComponent { get { return RebuildableComponent != null; } }

    public EntityBuildingComponent BuildingComponent { get { return GetCachedComponent(ref m_oBuildingComponent); } }
    public bool HasBuildingComponent { get { return BuildingComponent != null; } }

    public EntityUIComponent UIComponent { get { return GetCachedComponent(ref m_oUIComponent); } }
    public bool HasUiComponent { get { return UIComponent != null; } }

    public EntityGatherComponent GatherComponent { get { return GetCachedComponent(ref m_oGatherComponent); } }
    public bool HasGatherComponent { get { return GatherComponent != null; } }

    public EntityTurretComponent turretComponent { get { return GetCachedComponent(ref m_oTurretComponent); } }

    public AttackRangeCircle AttackRangeCircle { get { return GetCachedComponent(ref m_oAttackRangeCircle); } }
    public bool HasAttackRangeCircle { get { return AttackRangeCircle != null; } }

    public UnitActiveAbility ActiveAbility { get { return GetCachedComponent(ref m_oActiveAbility); } }
    public bool HasActiveAbility { get { return ActiveAbility != null; } }
    /// <summary>
    /// The unit ability shown in the action panel; the same component as ActiveAbility.
    /// </summary>
    public UnitActiveAbility ActiveAbilityUnit { get { return ActiveAbility; } }

    /// <summary>
    /// The fog-of-war ghost of this entity, when it has one.
    /// </summary>
    public DummyUIComponent DummyComp { get { return m_oDummyComp; } }

    public MapManager MapManager
    {
        get
        {
            if (m_oMapManager == null && LevelGameState.Instance != null)
            {
                m_oMapManager = LevelGameState.Instance.MapManager;
            }
            return m_oMapManager;
        }
    }
    public bool HasInitMapManager { get { return MapManager != null; } }

    public Entity_Unit GetUnitEntity()
    {
        return this as Entity_Unit;
    }

    #endregion

    #region Ownership

    public WarpartyPlayer GetOwner()
    {
        return oOwner;
    }

    public bool HasOwner
    {
        get { return oOwner != null; }
    }

    public int GetOwnerID()
    {
        return GetViewId(oOwner);
    }

    public bool OwnerIsLocalPlayer()
    {
        return HasOwner && oOwner.isLocalPlayer;
    }

    /// <summary>
    /// Server only: gives this entity to a new owner and tells every client. An entity that is
    /// already registered with the level is registered again under its new owner.
    /// </summary>
    public virtual void SetOwner(WarpartyPlayer newOwner)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetOwner on a non-master client");
            return;
        }

        ChangeOwner(newOwner);

        // Clients learn of the new owner; before the ownership init they learn it from that RPC.
        if (m_bOwnershipInitDone && photonView != null)
        {
            RpcOthers("PUNRpcSetOwner", GetViewId(newOwner));
        }
    }

    /// <summary>
    /// Hands this entity to a teammate (for example when its owner left the match). Runs locally on
    /// every peer, because every peer removes the leaving player's entities itself.
    /// </summary>
    public void SetOwnerAsTeamMate(WarpartyPlayer teamMate)
    {
        ChangeOwner(teamMate);
        RefreshVisuals();
    }

    [PunRPC]
    protected void PUNRpcSetOwner(int iOwnerNetId)
    {
        if (isServer)
            return;

        ChangeOwner(FindPlayer(iOwnerNetId));
        RefreshVisuals();
    }

    /// <summary>
    /// Sets the original spawner of this entity, e.g. the camp that spawned it.
    /// </summary>
    public void SetOriginalSpawner(BaseEntity spawner)
    {
        oOriginalSpawningSource = spawner;
    }

    protected void ChangeOwner(WarpartyPlayer newOwner)
    {
        if (m_bRegistered && newOwner != oOwner && LevelGameState.Instance != null)
        {
            // The level's lists and the AI lists are sorted by owner, so leave them with the old
            // owner and join them again with the new one.
            UnregisterFromLevel();
            SetOwnerValues(newOwner);
            RegisterWithLevel();
        }
        else
        {
            SetOwnerValues(newOwner);
        }
    }

    private void SetOwnerValues(WarpartyPlayer newOwner)
    {
        oOwner = newOwner;
        iTeamID = (byte)((byte)eTeamSetting + (newOwner != null ? newOwner.iTeamID : 0));
    }

    /// <summary>
    /// True for entities on the same side: the same owner or team, or two ownerless entities of the
    /// same team setting. Allied neutrals are friendly to everyone.
    /// </summary>
    public bool IsAllied(BaseEntity ent)
    {
        if (ent == null)
            return false;
        if (ent == this)
            return true;
        if (eTeamSetting == EentityTeams.TEAM_AlliedNeutral || ent.eTeamSetting == EentityTeams.TEAM_AlliedNeutral)
            return true;
        if (HasOwner != ent.HasOwner)
            return false;
        if (!HasOwner)
            return eTeamSetting == ent.eTeamSetting && eTeamSetting != EentityTeams.TEAM_Agressive;
        return GetOwner() == ent.GetOwner() || iTeamID == ent.iTeamID;
    }

    /// <summary>
    /// True when this entity is on the given player's side. A null player stands for "nobody", so
    /// it is allied with ownerless entities only.
    /// </summary>
    public bool IsAllied(WarpartyPlayer player)
    {
        if (player == null)
            return !HasOwner;
        if (!HasOwner)
            return eTeamSetting == EentityTeams.TEAM_AlliedNeutral;
        return GetOwner() == player || iTeamID == (byte)((byte)eTeamSetting + player.iTeamID);
    }

    public Color GetTeamColor()
    {
        if (HasOwner)
            return GetOwner().cPlayerColor;
        return cNeutralTeamColor;
    }

    /// <summary>
    /// The network id of an object, or -1 for none (no object, or one without a network view).
    /// </summary>
    protected static int GetViewId(WarpartyNetworkBehaviour oObject)
    {
        if (oObject == null || oObject.photonView == null)
            return -1;
        return oObject.photonView.ViewID > 0 ? oObject.photonView.ViewID : -1;
    }

    protected static WarpartyPlayer FindPlayer(int iNetId)
    {
        if (iNetId <= 0)
            return null;
        PhotonView view = PhotonView.Find(iNetId);
        return view != null ? view.GetComponent<WarpartyPlayer>() : null;
    }

    protected static BaseEntity FindEntity(int iNetId)
    {
        if (iNetId <= 0)
            return null;
        PhotonView view = PhotonView.Find(iNetId);
        return view != null ? view.GetComponent<BaseEntity>() : null;
    }

    #endregion

    #region Geometry

    /// <summary>
    /// The entity's radius on the ground, calculated once from its collider.
    /// </summary>
    public float Radius
    {
        get
        {
            if (m_fRadius < 0f)
            {
                m_fRadius = CalculateRadius();
            }
            return m_fRadius;
        }
    }

    /// <summary>
    /// Calculates the radius from the override or the collider. Works on prefabs too, since it only
    /// reads serialized values.
    /// </summary>
    public float CalculateRadius()
    {
        if (fRadiusOverride > 0f)
            return fRadiusOverride;

        Vector3 scale = transform.lossyScale;
        float fHorizontalScale = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));

        Collider oCollider = GetComponent<Collider>();
        if (oCollider == null)
            oCollider = GetComponentInChildren<Collider>();

        if (oCollider is CapsuleCollider)
            return (oCollider as CapsuleCollider).radius * fHorizontalScale;
        if (oCollider is SphereCollider)
            return (oCollider as SphereCollider).radius * fHorizontalScale;
        if (oCollider is BoxCollider)
        {
            Vector3 size = (oCollider as BoxCollider).size;
            return Mathf.Max(size.x * Mathf.Abs(scale.x), size.z * Mathf.Abs(scale.z)) * 0.5f;
        }

        UnityEngine.AI.NavMeshObstacle oObstacle = GetComponent<UnityEngine.AI.NavMeshObstacle>();
        if (oObstacle != null)
            return oObstacle.radius * fHorizontalScale;

        return 0.5f * fHorizontalScale;
    }

    /// <summary>
    /// The entity's height, from its collider.
    /// </summary>
    public float GetHeight()
    {
        float fScaleY = Mathf.Abs(transform.lossyScale.y);
        Collider oCollider = GetComponent<Collider>();
        if (oCollider is CapsuleCollider)
            return (oCollider as CapsuleCollider).height * fScaleY;
        if (oCollider is SphereCollider)
            return (oCollider as SphereCollider).radius * 2f * fScaleY;
        if (oCollider is BoxCollider)
            return (oCollider as BoxCollider).size.y * fScaleY;
        return Radius * 2f;
    }

    /// <summary>
    /// Offset from the entity's position to the centre of its body.
    /// </summary>
    public Vector3 GetCenterOffset()
    {
        Collider oCollider = GetComponent<Collider>();
        Vector3 vLocalCenter;
        if (oCollider is CapsuleCollider)
            vLocalCenter = (oCollider as CapsuleCollider).center;
        else if (oCollider is SphereCollider)
            vLocalCenter = (oCollider as SphereCollider).center;
        else if (oCollider is BoxCollider)
            vLocalCenter = (oCollider as BoxCollider).center;
        else
            return Vector3.up * (GetHeight() * 0.5f);

        return transform.rotation * Vector3.Scale(vLocalCenter, transform.lossyScale);
    }

    public Vector3 GetCenterPosition()
    {
        return transform.position + GetCenterOffset();
    }

    public Vector3 GetTopPosition()
    {
        return transform.position + Vector3.up * GetHeight();
    }

    public virtual Vector3 GetGroundPosition()
    {
        return transform.position;
    }

    /// <summary>
    /// The position with the height dropped.
    /// </summary>
    public Vector3 FlatPosition
    {
        get
        {
            Vector3 pos = transform.position;
            return new Vector3(pos.x, 0f, pos.z);
        }
    }

    /// <summary>
    /// Searches the entity's hierarchy for a bone with this name; null when there is none.
    /// </summary>
    public Transform FindBoneTransform(string sBoneName)
    {
        if (string.IsNullOrEmpty(sBoneName))
            return null;
        return FindChildRecursive(transform, sBoneName);
    }

    private static Transform FindChildRecursive(Transform parent, string sName)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == sName)
                return child;
            Transform found = FindChildRecursive(child, sName);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// Distance between the edges of two entities on the ground: centre distance minus both radii,
    /// never below 0. A missing target is infinitely far away.
    /// </summary>
    public float DistanceToEntity(BaseEntity target)
    {
        if (target == null)
            return float.MaxValue;
        Vector3 delta = target.transform.position - transform.position;
        delta.y = 0f;
        return Mathf.Max(0f, delta.magnitude - Radius - target.Radius);
    }

    public float DistanceToEntity(BaseEntityComponent target)
    {
        if (target == null)
            return float.MaxValue;
        return DistanceToEntity(target.oEntity);
    }

    /// <summary>
    /// Distance on the ground from this entity's position to the point.
    /// </summary>
    public float DistanceToPoint(Vector3 target)
    {
        Vector3 delta = target - transform.position;
        delta.y = 0f;
        return delta.magnitude;
    }

    public bool IsWithinDistanceOfEntity(BaseEntity target, float distance)
    {
        return target != null && DistanceToEntity(target) <= distance;
    }

    public bool IsWithinDistanceOfEntity(BaseEntityComponent target, float distance)
    {
        return target != null && DistanceToEntity(target.oEntity) <= distance;
    }

    public bool IsWithinDistanceOfPoint(Vector3 target, float distance)
    {
        return DistanceToPoint(target) <= distance;
    }

    /// <summary>
    /// The speed this entity actually moved at during the last frame.
    /// </summary>
    public float GetCurrentMovementSpeed()
    {
        return m_fCurrentMovementSpeed;
    }

    #endregion

    #region Unity methods

    protected override void Awake()
    {
        base.Awake();
        MovementSpeedOnSpawn = MovementSpeed;
        m_vLastFramePosition = transform.position;
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Finishes the ownership init one step after it ran, so overrides of ServerPostOwnershipInit
    /// can still see the flags unset after their base call; then pumps the entity's own updates.
    /// </summary>
    void Update()
    {
        if (m_bServerInitPending && !bHasFullyInitializedServer)
        {
            bHasFullyInitializedServer = true;
        }
        m_bServerInitPending = false;
        if (m_bClientInitPending && !bHasFullyInitializedClient)
        {
            bHasFullyInitializedClient = true;
        }
        m_bClientInitPending = false;

        if (Time.deltaTime > 0f)
        {
            Vector3 delta = transform.position - m_vLastFramePosition;
            delta.y = 0f;
            m_fCurrentMovementSpeed = delta.magnitude / Time.deltaTime;
        }
        m_vLastFramePosition = transform.position;

        if (bMarkedForCleanup || !WarpartyNetworkBehaviour.s_levelHasLoaded)
            return;

        if (isServer && bHasFullyInitializedServer)
            ServerSideUpdate();

        if (isClient && bHasFullyInitializedClient)
            ClientSideUpdate();

        if (bHasFullyInitializedServer || bHasFullyInitializedClient)
            SharedUpdate();
    }

    /// <summary>
    /// Server-side update of the entity itself; subclasses tick their AI here.
    /// </summary>
    protected virtual void ServerSideUpdate()
    {
    }

    /// <summary>
    /// Client-side update: keeps fog-of-war visibility and stealth up to date.
    /// </summary>
    protected virtual void ClientSideUpdate()
    {
        if (Time.time >= m_fNextVisibilityCheck)
        {
            m_fNextVisibilityCheck = Time.time + fVisibilityCheckInterval;
            if (MapManager != null)
                MapManager.RequestVisibilityUpdate(this);
            else
                SetVisible(CalculateVisibility());
        }

        bool bStealthed = ShouldBeStealthed();
        if (bStealthed != m_bIsStealthed)
        {
            m_bIsStealthed = bStealthed;
            if (UIComponent != null)
                UIComponent.SetStealthMaterials(bStealthed);
        }
    }

    /// <summary>
    /// Update on every peer: keeps the entity in the right grid cell while it moves.
    /// </summary>
    protected virtual void SharedUpdate()
    {
        if (!m_bRegistered || WasDestroyed)
            return;

        int iOldX = (int)PreviousLocation.x / GridSystem.GridSize;
        int iOldZ = (int)PreviousLocation.z / GridSystem.GridSize;
        int iNewX = (int)transform.position.x / GridSystem.GridSize;
        int iNewZ = (int)transform.position.z / GridSystem.GridSize;
        if (iOldX != iNewX || iOldZ != iNewZ)
        {
            GridSystem.RemoveFromGrid(iOldX, iOldZ, this);
            GridSystem.AddToGrid(iNewX, iNewZ, this);
        }
        PreviousLocation = transform.position;
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Called on the server once the entity has its owner. Runs the shared and server init of every
    /// component, registers the entity with the level, the grid and the AI players, applies its
    /// owner's upgrades and runs the client init here (the host is a client too) and on every other
    /// peer (pushed by RPC, or asked for by the peer itself when bInitServerOnly).
    /// bHasFullyInitializedServer/Client are set once this call has returned, at the latest on the
    /// entity's next update.
    /// </summary>
    public virtual void ServerPostOwnershipInit(bool bInitServerOnly = false)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerPostOwnershipInit on a non-master client");
            return;
        }

        // A repeated call only re-runs the subclasses' part.
        if (m_bOwnershipInitDone)
            return;
        m_bOwnershipInitDone = true;

        SetOwnerValues(oOwner);
        MovementSpeedOnSpawn = MovementSpeed;
        m_fRadius = -1f;

        BaseEntityComponent[] aComponents = GetComponents<BaseEntityComponent>();
        // Base values from the owner's entity settings file, when it has some for this entity.
        if (oOwner != null && oOwner.GetAlternateEntitySetting(oPrefabSource != null ? oPrefabSource.name : name, out entitySettingsOverride))
        {
            foreach (BaseEntityComponent oComponent in aComponents)
            {
                RunComponentInit(oComponent, oComponent.DeserializeStats);
                RunComponentInit(oComponent, oComponent.DeserializeSettings);
            }
        }
        foreach (BaseEntityComponent oComponent in aComponents)
        {
            RunComponentInit(oComponent, oComponent.SharedPostOwnershipInit);
        }
        foreach (BaseEntityComponent oComponent in aComponents)
        {
            RunComponentInit(oComponent, oComponent.ServerPostOwnershipInit);
        }

        RegisterWithLevel();
        ApplyOwnerUpgrades();

        if (HasOwner)
        {
            GetOwner().RegisterUnitForDeath(this);
            if (this is Entity_Unit)
            {
                if (UnitEntityType == UnitEntityType.ET_Villager)
                    GetOwner().VillagerCount++;
                else if (UnitEntityType == UnitEntityType.ET_Caravan)
                    GetOwner().TraderCount++;
                else if (UnitEntityType.CompareSourceToBitmask(UnitEntityType.ET_AllWarpartyUnits))
                    GetOwner().MilitaryUnitCount++;
            }
            // A unit that a building's queue made counts as trained in the end-game stats.
            if (this is Entity_Unit && oOriginalSpawningSource != null && oOriginalSpawningSource.HasAbilityCollection)
            {
                if (UnitEntityType == UnitEntityType.ET_Villager)
                    GetOwner().EndGameStatsManager.AddVillagerTrained();
                else if (UnitEntityType.CompareSourceToBitmask(UnitEntityType.ET_AllSpawnableMilitaryUnits))
                    GetOwner().EndGameStatsManager.AddArmyUnitTrained();
            }
        }

        m_bServerInitPending = true;

        // The host is a client as well, so it runs the client init right away.
        RunClientPostOwnershipInit();

        // The other peers get the client init by RPC, with the owner this entity has on the
        // server. With bInitServerOnly they are not pushed: each peer asks for it once the entity
        // has started there (OnStartClient).
        if (!bInitServerOnly)
        {
            RpcOthers("PUNRpcClientPostOwnershipInit", GetViewId(GetOwner()), (byte)eTeamSetting,
                GetViewId(oOriginalSpawningSource));
        }
    }

    /// <summary>
    /// A peer that is not the server asks for the client init of an entity it did not get it for.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        if (!isServer && !bHasFullyInitializedClient && !m_bClientInitPending && GetViewId(this) > 0)
        {
            Command("PUNCmdRequestClientInit", PhotonNetwork.LocalPlayer);
        }
    }

    [PunRPC]
    protected void PUNCmdRequestClientInit(Photon.Realtime.Player requester)
    {
        if (!isServer || !m_bOwnershipInitDone || requester == null)
            return;
        TargetRPC("PUNRpcClientPostOwnershipInit", requester, GetViewId(GetOwner()), (byte)eTeamSetting,
            GetViewId(oOriginalSpawningSource));
    }

    [PunRPC]
    protected void PUNRpcClientPostOwnershipInit(int iOwnerNetId, byte teamSetting, int iSpawnerNetId)
    {
        // The host already ran it; a peer runs it once (it may be both pushed and asked for).
        if (isServer || bHasFullyInitializedClient || m_bClientInitPending)
            return;

        eTeamSetting = (EentityTeams)teamSetting;
        SetOwnerValues(FindPlayer(iOwnerNetId));
        oOriginalSpawningSource = FindEntity(iSpawnerNetId);
        MovementSpeedOnSpawn = MovementSpeed;
        m_fRadius = -1f;

        foreach (BaseEntityComponent oComponent in GetComponents<BaseEntityComponent>())
        {
            RunComponentInit(oComponent, oComponent.SharedPostOwnershipInit);
        }
        RegisterWithLevel();
        RunClientPostOwnershipInit();
    }

    /// <summary>
    /// Client part of the ownership init: every component's client init, the fog-of-war ghost, the
    /// vision cut-out and the first visibility check.
    /// </summary>
    protected void RunClientPostOwnershipInit()
    {
        if (bHasFullyInitializedClient || m_bClientInitPending)
            return;

        foreach (BaseEntityComponent oComponent in GetComponents<BaseEntityComponent>())
        {
            RunComponentInit(oComponent, oComponent.ClientPostOwnershipInit);
        }

        RefreshCachedRenderers();
        CreateDummy();
        RefreshAperturePlanes();
        SetVisible(CalculateVisibility());

        // A trained unit or a finished building (not its yard) enters its owner's build order.
        if (isClient && HasOwner && !HasRebuildableComponent)
            GetOwner().RegisterBuildOrderEntry(UnitEntityType, BuildingEntityType, FactionType, this is Entity_Unit unit ? unit.iUnitcost : (HasBuildingComponent ? BuildingComponent.PopulationCost : 0), ActionTypeResearch.AT_None, ActionTypeResearchGroup.ATG_NONE);

        m_bClientInitPending = true;
    }

    /// <summary>
    /// Runs one component's init step. A component that fails is logged and the others still
    /// initialise, so the entity is registered and updated whatever one component does.
    /// </summary>
    private void RunComponentInit(BaseEntityComponent oComponent, System.Action initStep)
    {
        try
        {
            initStep();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Init of " + oComponent.GetType().Name + " on " + name + " failed: " + e);
        }
    }

    /// <summary>
    /// Sends the state a client that joins late needs, then lets every component do the same.
    /// Called on the server.
    /// </summary>
    public void RefreshClient(WarpartyPlayer targetConnection)
    {
        if (!isServer || targetConnection == null)
            return;

        if (m_bOwnershipInitDone && photonView != null)
        {
            TargetRPC("PUNRpcClientPostOwnershipInit", targetConnection, GetViewId(GetOwner()), (byte)eTeamSetting,
                GetViewId(oOriginalSpawningSource));
        }
        foreach (BaseEntityComponent oComponent in GetComponents<BaseEntityComponent>())
        {
            oComponent.RefreshClient(targetConnection);
        }
    }

    /// <summary>
    /// Upgrades the owner researched before this entity existed are applied to it now.
    /// </summary>
    protected void ApplyOwnerUpgrades()
    {
        if (!HasOwner || GetOwner().oUpgradeManagerComponent == null || GetOwner().oUpgradeManagerComponent.oPlayerUpgrades == null)
            return;

        foreach (GameObject oUpgradeObject in GetOwner().oUpgradeManagerComponent.oPlayerUpgrades)
        {
            if (oUpgradeObject == null)
                continue;
            foreach (BaseUpgrade oUpgrade in oUpgradeObject.GetComponents<BaseUpgrade>())
            {
                oUpgrade.ApplyUpgradeToEntity(this);
            }
        }
    }

    /// <summary>
    /// Adds this entity to the level's collections, the grid and the AI players' lists.
    /// </summary>
    protected void RegisterWithLevel()
    {
        if (m_bRegistered)
            return;
        m_bRegistered = true;

        if (LevelGameState.Instance != null)
        {
            LevelGameState.Instance.AddEntity(this);
        }

        PreviousLocation = transform.position;
        WasDestroyed = false;
        GridSystem.AddToGrid((int)PreviousLocation.x / GridSystem.GridSize, (int)PreviousLocation.z / GridSystem.GridSize, this);

        if (isServer)
        {
            foreach (AIPlayer oAi in WarpartyPlayer.AllAi)
            {
                if (oAi == null || oAi.PlayerManager == null)
                    continue;
                if (oAi == GetOwner())
                    oAi.PlayerManager.AddEntityToAiList(this);
                else
                    oAi.PlayerManager.AddEnemyToAiList(this);
            }
        }
    }

    /// <summary>
    /// Removes this entity from everything RegisterWithLevel added it to.
    /// </summary>
    protected void UnregisterFromLevel()
    {
        if (!m_bRegistered)
            return;
        m_bRegistered = false;

        if (LevelGameState.Instance != null)
        {
            // Also takes the entity out of the grid.
            LevelGameState.Instance.RemoveEntity(this);
        }
        else if (!WasDestroyed)
        {
            GridSystem.RemoveFromGrid((int)PreviousLocation.x / GridSystem.GridSize, (int)PreviousLocation.z / GridSystem.GridSize, this);
            WasDestroyed = true;
        }

        if (isServer)
        {
            foreach (AIPlayer oAi in WarpartyPlayer.AllAi)
            {
                if (oAi == null || oAi.PlayerManager == null)
                    continue;
                if (oAi == GetOwner())
                    oAi.PlayerManager.RemoveEntityToAiList(this);
                else
                    oAi.PlayerManager.RemoveEnemyToAiList(this);
            }
        }
    }

    #endregion

    #region Crowd control and stealth

    /// <summary>
    /// True while a crowd control of this type holds the entity: from an active effect's crowd
    /// control component or a timed one set on its AI.
    /// </summary>
    public bool IsCrowdControlActive(ECrowdControl eCrowdControl)
    {
        if (HasAIBehaviour && AIBehaviour.IsCrowdControlled(eCrowdControl))
            return true;

        for (int i = aActiveEffects.Count - 1; i >= 0; i--)
        {
            EntityEffect oEffect = aActiveEffects[i];
            if (oEffect == null)
            {
                aActiveEffects.RemoveAt(i);
                continue;
            }
            foreach (EntityEffectCrowdControlComponent oCC in oEffect.GetEntityEffectComponents<EntityEffectCrowdControlComponent>())
            {
                if (oCC.eCrowdControlType.Equals(eCrowdControl))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stealthed while one of the active effects has a stealth component that is not broken.
    /// </summary>
    protected virtual bool ShouldBeStealthed()
    {
        for (int i = aActiveEffects.Count - 1; i >= 0; i--)
        {
            EntityEffect oEffect = aActiveEffects[i];
            if (oEffect == null)
                continue;
            foreach (EntityEffectStealthComponent oStealth in oEffect.GetEntityEffectComponents<EntityEffectStealthComponent>())
            {
                if (oStealth.ShouldBeStealthed())
                    return true;
            }
        }
        return false;
    }

    #endregion

    #region Entity effects

    /// <summary>
    /// Applies an effect prefab to this entity (server only) and returns the live effect.
    /// An effect of the same name that is already active is not applied twice: a stacking effect
    /// gets iStacksAddedWhenApplied more stacks (which may refresh or end it), any other one is
    /// refreshed. Clients are told, so the effect components run their client init there.
    /// </summary>
    public EntityEffect ApplyEntityEffect(EntityEffect effectPrefab, BaseEntity source = null)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ApplyEntityEffect on a non-master client");
            return null;
        }
        if (effectPrefab == null || bMarkedForCleanup)
            return null;

        EntityEffect oExisting = GetEffectByName(effectPrefab.sName);
        if (oExisting != null)
        {
            if (oExisting.bEffectStacks)
            {
                oExisting.AddStacks(oExisting.iStacksAddedWhenApplied);
            }
            else
            {
                foreach (EntityEffectComponent oComponent in oExisting.aEffectComponents)
                {
                    oComponent.ResetEffect();
                }
            }
            // AddStacks may have ended the effect.
            return GetEffectByName(effectPrefab.sName);
        }

        EntityEffect oEffect = InstantiateEffect(effectPrefab);
        if (oEffect == null)
            return null;

        oEffect.transform.SetParent(transform, true);
        aActiveEffects.Add(oEffect);
        oEffect.Init(source, this);

        EventOnApplyEffect.Invoke(this, oEffect);
        foreach (EntityEffectCrowdControlComponent oCC in oEffect.GetEntityEffectComponents<EntityEffectCrowdControlComponent>())
        {
            EventOnApplyCrowdControl.Invoke(oCC.eCrowdControlType, source);
        }

        // Host: client init right away; other peers: by RPC.
        RunEffectClientInit(oEffect);
        if (GetViewId(oEffect) > 0)
        {
            RpcOthers("PUNRpcEffectApplied", GetViewId(oEffect));
        }
        return oEffect;
    }

    /// <summary>
    /// Effects are network objects in a room (their prefab must be registered with the prefab
    /// reference manager); without a room, or for an unregistered prefab, a local copy is made.
    /// </summary>
    protected EntityEffect InstantiateEffect(EntityEffect effectPrefab)
    {
        if (PhotonNetwork.InRoom && WarpartyPUNManager.Instance != null && WarpartyPUNManager.PrefabReferenceManager != null
            && !string.IsNullOrEmpty(WarpartyPUNManager.PrefabReferenceManager.GetPathForObject(effectPrefab.gameObject)))
        {
            return WarpartyPUNUtility.PUNInstantiate(effectPrefab, transform.position, transform.rotation, 0,
                new object[] { GetViewId(this) });
        }
        return Instantiate(effectPrefab, transform.position, transform.rotation);
    }

    [PunRPC]
    protected void PUNRpcEffectApplied(int iEffectViewId)
    {
        if (isServer)
            return;
        PhotonView view = PhotonView.Find(iEffectViewId);
        EntityEffect oEffect = view != null ? view.GetComponent<EntityEffect>() : null;
        if (oEffect == null)
            return;

        oEffect.transform.SetParent(transform, true);
        if (!aActiveEffects.Contains(oEffect))
            aActiveEffects.Add(oEffect);
        RunEffectClientInit(oEffect);
        EventOnApplyEffect.Invoke(this, oEffect);
    }

    protected void RunEffectClientInit(EntityEffect oEffect)
    {
        foreach (EntityEffectComponent oComponent in oEffect.aEffectComponents)
        {
            oComponent.ClientSideInit();
        }
    }

    /// <summary>
    /// The active effect with this name, or null.
    /// </summary>
    public EntityEffect GetEffectByName(string sName)
    {
        for (int i = aActiveEffects.Count - 1; i >= 0; i--)
        {
            EntityEffect oEffect = aActiveEffects[i];
            if (oEffect == null)
            {
                aActiveEffects.RemoveAt(i);
                continue;
            }
            if (oEffect.sName == sName)
                return oEffect;
        }
        return null;
    }

    /// <summary>
    /// The effects that are active on this entity.
    /// </summary>
    public List<EntityEffect> GetActiveEffects()
    {
        return aActiveEffects;
    }

    /// <summary>
    /// Takes the effect off this entity. EntityEffect.KillEffect calls this before it cleans the
    /// effect up; called from anywhere else, the effect is killed properly (which calls back here).
    /// A null effect is ignored.
    /// </summary>
    public void RemoveEffect(EntityEffect effect, [CallerMemberName] string sCaller = "")
    {
        if (effect == null)
            return;

        if (sCaller != nameof(EntityEffect.KillEffect) && isServer && aActiveEffects.Contains(effect))
        {
            effect.KillEffect();
            return;
        }

        if (aActiveEffects.Remove(effect))
        {
            EventOnRemoveEffect.Invoke(this, effect);
            foreach (EntityEffectCrowdControlComponent oCC in effect.GetEntityEffectComponents<EntityEffectCrowdControlComponent>())
            {
                EventOnClearCrowdControl.Invoke(oCC.eCrowdControlType);
            }
            if (GetViewId(effect) > 0)
            {
                RpcOthers("PUNRpcEffectRemoved", GetViewId(effect));
            }
            else if (isServer)
            {
                // A local effect has no network view for KillEffect's network destroy to remove.
                Destroy(effect.gameObject);
            }
        }
    }

    [PunRPC]
    protected void PUNRpcEffectRemoved(int iEffectViewId)
    {
        if (isServer)
            return;
        PhotonView view = PhotonView.Find(iEffectViewId);
        EntityEffect oEffect = view != null ? view.GetComponent<EntityEffect>() : null;
        if (oEffect != null && aActiveEffects.Remove(oEffect))
        {
            EventOnRemoveEffect.Invoke(this, oEffect);
        }
    }

    #endregion

    #region Death and cleanup

    /// <summary>
    /// Kills this entity. Only the first call counts: it plays the death animation and raises
    /// EventOnDeath(this, oKillSource) on the server and, by RPC, on every client. The server then
    /// despawns the entity after fTimeTillDespawnAfterDestroy, unless a unit without fade-out
    /// does that itself.
    /// </summary>
    public virtual void OnKillEntity(bool playSound = true)
    {
        if (m_bIsKilled)
            return;

        if (isServer && photonView != null)
        {
            RpcOthers("PUNRpcOnKillEntity", GetViewId(oKillSource));
        }
        // An army unit that dies counts as lost for its owner in the end-game stats.
        if (isServer && HasOwner && this is Entity_Unit && UnitEntityType.CompareSourceToBitmask(UnitEntityType.ET_AllWarpartyUnits))
            GetOwner().EndGameStatsManager.AddArmyUnitLost();
        HandleEntityKilled(oKillSource);

        // Hunted creatures leave their food: dropped as nodes, or straight to the killer's owner
        // when an ability killed them.
        EntityFoodStorageComponent oFoodStorage = GetComponent<EntityFoodStorageComponent>();
        if (isServer && oFoodStorage != null)
        {
            if (oFoodStorage.KilledByAbility)
                oFoodStorage.GiveFoodToPlayer(oKillSource != null ? oKillSource.GetOwner() : null);
            else
                oFoodStorage.DropFood();
        }

        Entity_Unit oUnit = this as Entity_Unit;
        if (isServer && (oUnit == null || oUnit.HasFadeOut))
        {
            StartCoroutine(CleanupAfterDelay(fTimeTillDespawnAfterDestroy));
        }
    }

    [PunRPC]
    protected void PUNRpcOnKillEntity(int iKillerNetId)
    {
        if (isServer)
            return;
        oKillSource = FindEntity(iKillerNetId);
        HandleEntityKilled(oKillSource);
    }

    protected void HandleEntityKilled(BaseEntity killer)
    {
        if (m_bIsKilled)
            return;
        m_bIsKilled = true;

        if (HasAnimatorHandler)
        {
            if (AnimatorHandler.oAnimator != null)
                AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Dead, 0, true);
            else
                AnimatorHandler.IsDead = true;
        }

        EventOnDeath.Invoke(this, killer);
    }

    private IEnumerator CleanupAfterDelay(float fDelay)
    {
        if (fDelay > 0f)
            yield return new WaitForSeconds(fDelay);
        CleanupEntity();
    }

    /// <summary>
    /// Brings a killed entity back to life (e.g. a chieftain that respawns).
    /// </summary>
    public void ReviveEntity()
    {
        m_bIsKilled = false;
        if (HasAnimatorHandler)
            AnimatorHandler.IsDead = false;
        EventOnRevive.Invoke();
        if (isServer && photonView != null)
            RpcOthers("PUNRpcReviveEntity");
    }

    [PunRPC]
    protected void PUNRpcReviveEntity()
    {
        if (isServer)
            return;
        m_bIsKilled = false;
        if (HasAnimatorHandler)
            AnimatorHandler.IsDead = false;
        EventOnRevive.Invoke();
    }

    /// <summary>
    /// Despawns this entity: raises EventOnDespawn on every peer, hands the owner's selection over to
    /// the replacement entity (if any), leaves the level's lists and destroys the network object.
    /// bFromComponent tells that the cleanup was asked for by one of the entity's components (or
    /// the player), not by the entity's own lifecycle.
    /// </summary>
    public void CleanupEntity(BaseEntity replacement = null, bool bFromComponent = false)
    {
        if (bMarkedForCleanup)
            return;

        if (!isServer)
        {
            Debug.LogWarning("Attempted to call CleanupEntity on a non-master client");
            return;
        }

        if (photonView != null)
        {
            RpcOthers("PUNRpcCleanupEntity", GetViewId(replacement));
        }
        HandleCleanup(replacement);

        if (bVerboseStatLogging)
        {
            Debug.Log("Cleaning up " + FullNetworkedName + (bFromComponent ? " (requested by a component)" : string.Empty));
        }

        // The object leaves one frame later, so this frame's listeners still find it.
        if (photonView != null)
            DelayedDestroy();
        else
            StartCoroutine(DestroyLocalNextFrame());
    }

    private IEnumerator DestroyLocalNextFrame()
    {
        yield return null;
        Destroy(gameObject);
    }

    [PunRPC]
    protected void PUNRpcCleanupEntity(int iReplacementNetId)
    {
        if (isServer)
            return;
        HandleCleanup(FindEntity(iReplacementNetId));
    }

    protected void HandleCleanup(BaseEntity replacement)
    {
        if (bMarkedForCleanup)
            return;
        bMarkedForCleanup = true;

        EventOnDespawn.Invoke();

        // The replacement takes over this entity's place in its owner's selection.
        if (HasOwner && GetOwner().oSelected != null && GetOwner().oSelected.Contains(this))
        {
            GetOwner().oSelected.Remove(this);
            if (replacement != null && !GetOwner().oSelected.Contains(replacement))
            {
                GetOwner().oSelected.Add(replacement);
                if (replacement.UIComponent != null)
                    replacement.UIComponent.Select();
            }
            SelectionInfoUI.ShouldRefreshSelection = true;
            ActionButtonPanelUI.ShouldRefreshSelection = true;
        }

        UnregisterFromLevel();

        if (m_oVisionPlane != null)
        {
            Destroy(m_oVisionPlane.gameObject);
            m_oVisionPlane = null;
        }
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
        // An entity destroyed without a cleanup (e.g. the level unloading) still leaves the lists.
        if (m_bRegistered)
        {
            bMarkedForCleanup = true;
            UnregisterFromLevel();
        }
    }

    #endregion

    #region Visibility

    /// <summary>
    /// Whether the local player can see this entity through the fog of war.
    /// </summary>
    public bool CalculateVisibility()
    {
        if (m_bRevealedInFogOfWar)
            return true;

        WarpartyPlayer oLocal = WarpartyPlayer.Local;
        if (oLocal == null)
            return true;

        if (SpectatorDetails.CurrentVisionHolder != null)
            oLocal = SpectatorDetails.CurrentVisionHolder;
        else if (oLocal.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Spectating)
            return true;

        if (HasOwner && (GetOwner() == oLocal || GetOwner().iTeamID == oLocal.iTeamID))
            return true;

        return Utility.IsPointVisibleForPlayer(transform.position, Radius, oLocal);
    }

    public void SetVisible(bool bVisible)
    {
        if (bIsVisible == bVisible)
            return;
        bIsVisible = bVisible;
        // The UI component follows bIsVisible for the minimap icon and bars itself.
        SetRenderers(bVisible);
    }

    /// <summary>
    /// Shows or hides every renderer and light of this entity.
    /// </summary>
    public void SetRenderers(bool bVisible)
    {
        // Renderers may have been added since the last call (e.g. by EntityUIComponent.RefreshMaterials).
        RefreshCachedRenderers();

        foreach (Renderer oRenderer in m_aCachedRenderers)
        {
            if (oRenderer != null)
                oRenderer.enabled = bVisible;
        }
        foreach (Light oLight in m_aCachedLights)
        {
            if (oLight != null)
                oLight.enabled = bVisible;
        }
    }

    public void RefreshCachedRenderers()
    {
        m_aCachedRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
        m_aCachedLights = new List<Light>(GetComponentsInChildren<Light>(true));
    }

    /// <summary>
    /// Reveals the entity through the fog of war for everyone (e.g. the last buildings of a player
    /// about to lose), or stops doing so.
    /// </summary>
    public void ToggleRevealInFogOfWar(bool bReveal)
    {
        m_bRevealedInFogOfWar = bReveal;
        SetVisible(CalculateVisibility());
    }

    /// <summary>
    /// Recalculates visibility and materials, e.g. after the spectated player changed.
    /// </summary>
    public void RefreshVisuals()
    {
        SetVisible(CalculateVisibility());
        if (UIComponent != null)
            UIComponent.RefreshMaterials();
        RefreshAperturePlanes();
    }

    /// <summary>
    /// Creates or updates the line-of-sight cut-out in the fog of war for entities on the local
    /// player's side; its range follows ActualVisionRange and the sandstorm, if there is one.
    /// </summary>
    public void RefreshAperturePlanes()
    {
        WarpartyPlayer oLocal = WarpartyPlayer.Local;
        if (oLocal == null || oLocal.oRenderingManager == null || bMarkedForCleanup)
            return;

        bool bGivesVision = HasOwner && (GetOwner() == oLocal || GetOwner().iTeamID == oLocal.iTeamID);
        if (!bGivesVision || ActualVisionRange <= 0f)
        {
            if (m_oVisionPlane != null)
            {
                Destroy(m_oVisionPlane.gameObject);
                m_oVisionPlane = null;
            }
            return;
        }

        float fRange = ActualVisionRange;
        if (SandStorm.Instance != null)
            fRange *= SandStorm.Instance.GetCurrentVisionRange();

        if (m_oVisionPlane == null)
        {
            GameObject oPlaneObject = new GameObject("VisionCutout_" + name);
            m_oVisionPlane = oPlaneObject.AddComponent<LoSBlockedAperturePlane>();
            m_oVisionPlane.SetFollowTarget(transform, fLosRaycastThickness);
        }
        m_oVisionPlane.SetRange(fRange);
    }

    /// <summary>
    /// Creates the fog-of-war ghost on this client, if the entity has a ghost prefab.
    /// </summary>
    protected void CreateDummy()
    {
        if (oDummyPrefab == null || m_oDummyComp != null || UIComponent == null)
            return;

        m_oDummyComp = Instantiate(oDummyPrefab, transform.position, transform.rotation);
        m_oDummyComp.Initialize(this);
    }

    /// <summary>
    /// Tells every peer that the local player has seen this entity, so its ghost remembers it for
    /// spectators.
    /// </summary>
    public void SetPlayerAsHasSeenOnAllClients()
    {
        if (WarpartyPlayer.Local == null)
            return;
        if (photonView != null)
            RPC("PUNRpcSetPlayerHasSeen", GetViewId(WarpartyPlayer.Local));
        else if (DummyComp != null)
            DummyComp.RegisterPlayerAsHasSeenEntity(WarpartyPlayer.Local);
    }

    [PunRPC]
    protected void PUNRpcSetPlayerHasSeen(int iPlayerNetId)
    {
        if (DummyComp != null)
            DummyComp.RegisterPlayerAsHasSeenEntity(FindPlayer(iPlayerNetId));
    }

    /// <summary>
    /// Flashes the entity's team colour a few times, e.g. when it is picked as a target.
    /// </summary>
    public IEnumerator HighlightFlash()
    {
        if (m_aCachedRenderers == null)
            RefreshCachedRenderers();

        for (int iFlash = 0; iFlash < 3; iFlash++)
        {
            SetHighlight(Color.white);
            yield return new WaitForSeconds(0.1f);
            SetHighlight(GetTeamColor());
            yield return new WaitForSeconds(0.1f);
        }
    }

    private void SetHighlight(Color color)
    {
        foreach (Renderer oRenderer in m_aCachedRenderers)
        {
            if (oRenderer == null)
                continue;
            foreach (Material oMaterial in oRenderer.materials)
            {
                if (oMaterial != null && oMaterial.HasProperty("_TeamColor"))
                    oMaterial.SetColor("_TeamColor", color);
            }
        }
    }

    #endregion

    #region Networking helpers

    /// <summary>
    /// Runs an RPC on every other peer; the caller does the local part itself.
    /// </summary>
    protected void RpcOthers(string methodName, params object[] parameters)
    {
        if (photonView == null || photonView.ViewID <= 0)
            return;
        if (PhotonNetwork.OfflineMode || PhotonNetwork.CurrentRoom == null)
            return;
        photonView.RPC(methodName, RpcTarget.Others, parameters);
    }

    #endregion
}
