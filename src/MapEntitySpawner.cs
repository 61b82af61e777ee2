/*
 * Places one configured prefab on the ground below this marker and records what was spawned. The
 * spawn point comes from a short downward terrain raycast snapped to the navmesh. The prefab is
 * then created as a networked entity with an optional player owner, as a Photon object, or as a
 * plain local instance. Inspector fields choose the owner and level actions, and IsResource lets
 * MapEntityCollector split resource spawning from the rest.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

[System.Serializable]
public class MapEntitySpawner : MonoBehaviour
{

    [Header("Base Settings")]
    public GameObject oObjecttoSpawn;

    [Serializable]
    public enum EOwnerAssignType
    {
        OAT_NoOwner = 0,
        OAT_PlayerOwner = 1
    }

    
    protected Entity_Unit m_oSpawnedUnit = null;
    public Entity_Unit oSpawnedUnit
    {
        get => m_oSpawnedUnit;
        protected set => m_oSpawnedUnit = value;
    }

    [Header ("Spawn settings")]
    public EOwnerAssignType eOwnerAssignMethod = 0;
    public bool bSourceIsSpawnerSource = false;
    public bool bSpawnEntityAsNonAttackable = false;

    /// <summary>
    /// Matched against playerControllerId in GetOwner; only read when eOwnerAssignMethod is
    /// OAT_PlayerOwner.
    /// </summary>
    public int OwnerControllerId = -1;

    /// <summary>
    /// Cache for IsResource; null means not yet computed.
    /// </summary>
    private bool? _isResource = null;

    [Header ("Tripwire settings")]
    public LevelAction levelActionOnEntityDeath;
    public LevelAction levelActionOnEntityDespawn;
    public LevelAction levelActionEachEntitySpawn;
    public LevelAction levelActionEntityTakeDamage;

    public Action<BaseEntity> onSpawn;
    protected BaseEntity m_oSpawnedEntity = null;
    public BaseEntity oSpawnedEntity
    {
        get => m_oSpawnedEntity;
        protected set => m_oSpawnedEntity = value;
    }

    public Entity_Unit TriggeringUnit { get; protected set; }
    public Component TriggeringComponent => this;

    /// <summary>
    /// Kept between calls: if the raycast or navmesh test fails, the last found point is reused,
    /// which is the zero vector before any success.
    /// </summary>
    protected Vector3 vActualSpawnpoint;

    public float fLeashRangeOverride = -1.0f;

    public List<ThreshHoldAction> aHealthThreshholdActions = new List<ThreshHoldAction>();

    [Header ("Debug Settings")]
    public bool bEnableDebugLogs = false;
    public void DoSpawn()
    {
        Ray ray = new Ray(transform.position, Vector3.down);
        RaycastHit hit;
        // Casts at most 3 units down against the terrain mask only, so a marker higher than that
        // above the ground finds no point.
        if (Physics.Raycast(ray, out hit, 3, Utility.RayCastOnlyTerrain))
        {
            Vector3 outpos;
            if (Utility.IsPointOnNavmesh(hit.point, 0f, out outpos))
            {
                vActualSpawnpoint = outpos;
            }
        }
        if (oObjecttoSpawn == null)
            return;
        // Entity prefabs go through Utility.CreateEntity with the owner. The death listener is
        // attached only in this branch, so spawns from the other branches never fire
        // levelActionOnEntityDeath.
        if (oObjecttoSpawn != null && oObjecttoSpawn.GetComponent<BaseEntity>() != null)
        {
            var owner = GetOwner();
            oSpawnedEntity = Utility.CreateEntity(vActualSpawnpoint, transform.rotation, oObjecttoSpawn.GetComponent<BaseEntity>(), owner, null, true, true);
            onSpawn?.Invoke(oSpawnedEntity);
            if (levelActionOnEntityDeath != null)
                oSpawnedEntity.EventOnDeath.AddListener((entity, killer) => levelActionOnEntityDeath.DoAction(entity));
        }
        else if (oObjecttoSpawn.GetComponent<PhotonView>())
        {
            GameObject spawnedObject = WarpartyPUNUtility.PUNInstantiate(oObjecttoSpawn, vActualSpawnpoint, new Quaternion(0, UnityEngine.Random.Range(0f, 1f), 0, 0), 0);
            BaseEntity beObject = spawnedObject.GetComponent<BaseEntity>();
            //Bot handicap test
            if(GameState.campaignMode && beObject && GetOwner().GetComponent<AIPlayer>())
            {
                // Reached only in campaign mode, for a spawned BaseEntity whose owner has an
                // AIPlayer. Stats scale by 1.15 on HARD_AI and 1.2 on VERY_HARD_AI: on very hard,
                // 100 max health becomes 120 and health is refilled to it. The casts to ushort
                // drop any fraction.
                if(LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI || LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.VERY_HARD_AI)
                {
                    float increaseValue = LobbySettingsHook.CampaignDifficulty == AI_PlayerManager.DifficultyLevel.HARD_AI ? 1.15f : 1.2f;
                    if (beObject.HasHealthComponent)
                    {
                        beObject.HealthComponent.SetMaxHealth((ushort)(beObject.HealthComponent.MaxHealth * increaseValue));
                        beObject.HealthComponent.SetHealth(beObject.HealthComponent.MaxHealth);
                    }
                    if (beObject.WeaponComponent)
                    {
                        beObject.WeaponComponent.fDamage = (ushort)(beObject.WeaponComponent.fDamage * increaseValue);
                    }
                }
            }
        }
        else
        {
            // Objects with neither BaseEntity nor PhotonView are instantiated locally only, and
            // nothing is stored in oSpawnedEntity.
            Instantiate(oObjecttoSpawn, vActualSpawnpoint, new Quaternion(0, UnityEngine.Random.Range(0f, 1f), 0, 0));
        }
    }

    /// <summary>
    /// Returns the first player whose playerControllerId matches OwnerControllerId. Returns null
    /// when no player matches or when the assign type is OAT_NoOwner.
    /// </summary>
    private WarpartyPlayer GetOwner()
    {
        if (eOwnerAssignMethod == EOwnerAssignType.OAT_PlayerOwner)
        {
            foreach (var p in WarpartyPlayer.AllGamePlayers)
            {
                if (p.playerControllerId == OwnerControllerId)
                {
                    return p;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True only for prefabs whose BaseEntity is a berry bush or a crystal. The result is cached
    /// after the first lookup. A prefab without a BaseEntity returns false uncached, so the lookup
    /// repeats on every call.
    /// </summary>
    public bool IsResource()
    {
        if(_isResource == null)
        {
            BaseEntity entityToSpawn = oObjecttoSpawn.GetComponent<BaseEntity>();
            if (!entityToSpawn)
                return false;
            _isResource = entityToSpawn.BuildingEntityType == BuildingEntityType.ET_BerryBush || entityToSpawn.BuildingEntityType == BuildingEntityType.ET_Crystal;
        }
        return _isResource.Value;
    }
}
