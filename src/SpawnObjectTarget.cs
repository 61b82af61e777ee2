/*
 * Spawns a prefab at this marker, snapped to terrain and navmesh where possible. Prefabs with a
 * BaseEntity go through Utility.CreateEntity and are stored, so other actions can reach the
 * result. Other prefabs are instantiated over the network when they carry a PhotonView, and
 * locally otherwise. Both the spawned unit and this component can be exposed to follow-up actions
 * as triggers.
 */
using UnityEngine;

[System.Serializable]
public class SpawnObjectTarget : LevelAction, IUnitTrigger, IComponentTrigger
{
    [System.Serializable]
    public enum EOwnerAssignType
    {
        OAT_NoOwner,
        OAT_SourceIsOwner,
        OAT_ServerPlayerIsOwner
    }

    [Header("Base Settings")]
    public GameObject oObjecttoSpawn;
    [Header("Spawn settings")]
    public EOwnerAssignType eOwnerAssignMethod;
    public bool bSourceIsSpawnerSource;
    public bool bSpawnEntityAsNonAttackable;
    [Header("Debug Settings")]
    public bool bEnableDebugLogs;

    public Entity_Unit oSpawnedUnit
    {
        get
        {
            return m_oSpawnedUnit;
        }
        protected set
        {
            m_oSpawnedUnit = value;
        }
    }
    protected Entity_Unit m_oSpawnedUnit;

    public BaseEntity oSpawnedEntity
    {
        get
        {
            return m_oSpawnedEntity;
        }
        protected set
        {
            m_oSpawnedEntity = value;
        }
    }
    protected BaseEntity m_oSpawnedEntity;
    /// <summary>
    /// Updated only when a downward ray hits terrain within 3 units and the hit lies on the
    /// navmesh; otherwise the previously stored point is used.
    /// </summary>
    protected Vector3 vActualSpawnpoint;
    public float fLeashRangeOverride = -1;

    public Entity_Unit TriggeringUnit { get; protected set; }
    public Component TriggeringComponent 
    {
        get {return this;}
    }

    public virtual void DoSpawn(ITrigger trigger)
    {
        Ray _ray = new Ray(transform.position, Vector3.down);
        if (Physics.Raycast(_ray, out RaycastHit hit, 3f, Utility.RayCastOnlyTerrain) && Utility.IsPointOnNavmesh(hit.point, out var learpoint))
        {
            vActualSpawnpoint = learpoint;
        }

        if(oObjecttoSpawn != null && oObjecttoSpawn.GetComponent<BaseEntity>() != null)
        {
            // Only OAT_ServerPlayerIsOwner gives the entity an owner here; the other settings pass
            // null.
            WarpartyPlayer owner = eOwnerAssignMethod == EOwnerAssignType.OAT_ServerPlayerIsOwner ? WarpartyPlayer.Local : null;
            oSpawnedEntity = Utility.CreateEntity<BaseEntity>(vActualSpawnpoint, transform.rotation, oObjecttoSpawn.GetComponent<BaseEntity>() , owner, null, false, false);
            // Both properties become null when the spawned entity is not an Entity_Unit.
            oSpawnedUnit = TriggeringUnit = oSpawnedEntity as Entity_Unit;
        }
        else if(oObjecttoSpawn.GetComponent<Photon.Pun.PhotonView>())
        {
            WarpartyPUNUtility.PUNInstantiate(oObjecttoSpawn, vActualSpawnpoint, new Quaternion(0, UnityEngine.Random.Range(0.0f, 1.0f), 0, 0));
        }
        else
        {
            Instantiate(oObjecttoSpawn, vActualSpawnpoint, new Quaternion(0, UnityEngine.Random.Range(0.0f, 1.0f), 0, 0));
        }
    }
}
