/*
 * A single spawn point that finds a navmesh position under itself, picks the owner's faction
 * prefab set, and creates a villager, settlement or farm there. Prefabs with a BaseEntity go
 * through Utility.CreateEntity. Prefabs with a PhotonView are created through the Photon
 * instantiate helper, and anything else through a plain Instantiate.
 */
using System;
using Photon.Pun;
using UnityEngine;

public class SettlementSubSpawnMarker : MonoBehaviour
{
    [Serializable]
    public enum EOwnerAssignType
    {
        OAT_NoOwner,
        OAT_SourceIsOwner,
        OAT_ServerPlayerIsOwner
    }

    [Header("Spawn settings")]
    public EOwnerAssignType eOwnerAssignMethod;
    public bool bSourceIsSpawnerSource = false;
    public bool bSpawnEntityAsNonAttackable = false;

    [Header("Debug Settings")]
    public bool bEnableDebugLogs;

    protected Entity_Unit m_oSpawnedUnit;
    protected BaseEntity m_oSpawnedEntity;

    protected Vector3 vActualSpawnpoint;

    public UnitEntityType UnitTypeToSpawn = UnitEntityType.ET_Villager;
    public BuildingEntityType BuildingTypeToSpawn = BuildingEntityType.ET_Settlement;
    public float fLeashRangeOverride = -1.0f;

	public Entity_Unit oSpawnedUnit
	{
		get
		{
            return this.m_oSpawnedUnit;
		}
        protected set
		{
            this.m_oSpawnedUnit = value;
		}
	}

    public BaseEntity oSpawnedEntity
	{
		get
		{
            return this.m_oSpawnedEntity;
		}
        protected set
		{
            this.m_oSpawnedEntity = value;
		}
	}

	public Entity_Unit TriggeringUnit
	{
		get;
		protected set;
	}

	public Component TriggeringComponent
	{
		get
		{
			return this;
		}
	}

    /// <summary>
    /// SettlementSpawnMarker uses this to cap the villager count. It checks only the unit type, not
    /// the building type.
    /// </summary>
    public bool IsVillager
    {
        get
        {
            return this.UnitTypeToSpawn == UnitEntityType.ET_Villager;
        }
    }

    public virtual void DoSpawn(WarpartyPlayer owner)
    {
        Ray ray = new Ray(this.transform.position, Vector3.down);
        RaycastHit hit;
        // The ray reaches only 3 units below the marker and uses the Utility.RayCastOnlyTerrain
        // mask. If it misses, or the hit point is not on the navmesh, vActualSpawnpoint keeps its
        // earlier value, which is Vector3.zero on first use.
        if (Physics.Raycast(ray, out hit, 3f, Utility.RayCastOnlyTerrain))
        {
            Vector3 position;
            if (Utility.IsPointOnNavmesh(hit.point, 0.0f, out position))
            {
                this.vActualSpawnpoint = position;
            }
        }

        GameObject spawnObject = null;

        WarpartyPlayer.FactionBaseSpawningObjects FactionSetup = null;

        // Random has no base set, so an owner whose faction is still Random leaves FactionSetup
        // null and nothing is spawned.
        switch (owner.GetPlayerFactionType())
        {
            case ChooseFactionType.FactionType_FactionMika:
                FactionSetup = owner.MikaBase;
                break;
            case ChooseFactionType.FactionType_FactionChar:
                FactionSetup = owner.CharBase;
				break;
            case ChooseFactionType.FactionType_FactionSuzn:
                FactionSetup = owner.SuznBase;
				break;
            case ChooseFactionType.FactionType_Random:
                break;
        }

        if (FactionSetup == null)
        {
            return;
        }

        // Figure out which game object to spawn.
        switch (this.UnitTypeToSpawn)
        {
            case UnitEntityType.ET_Villager:
                spawnObject = FactionSetup.Villager;
                break;
        }

        // This switch runs after the unit switch and overrides its choice. Because
        // BuildingTypeToSpawn defaults to ET_Settlement, a villager marker spawns a villager only
        // when its building type is set to something other than settlement or farm.
        switch (this.BuildingTypeToSpawn)
        {
            case BuildingEntityType.ET_Settlement:
                spawnObject = FactionSetup.Settlement;
                break;
            case BuildingEntityType.ET_Farm:
                spawnObject = FactionSetup.Farm;
                break;
        }

		if (spawnObject != null)
        {
            var entityObject = spawnObject.GetComponent<BaseEntity>();
            if (entityObject != null)
            {
                // The prefab's own rotation is combined with the marker's rotation. The created
                // entity is stored in oSpawnedEntity, which is not set on the other two paths.
                this.oSpawnedEntity = Utility.CreateEntity(this.vActualSpawnpoint, 
                    spawnObject.transform.rotation * this.transform.rotation, entityObject, owner);
            }
            else if ((bool)spawnObject.GetComponent<PhotonView>())
            {
                spawnObject = WarpartyPUNUtility.PUNInstantiate(spawnObject, this.vActualSpawnpoint,
                    new Quaternion(0, UnityEngine.Random.Range(0.0f, 1.0f), 0, 0));
            }
            else
            {
                spawnObject = (GameObject)Instantiate(spawnObject, this.vActualSpawnpoint,
                    new Quaternion(0, UnityEngine.Random.Range(0.0f, 1.0f), 0, 0));
            }
        }
    }
}
