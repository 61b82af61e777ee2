/*
 * A storage for food-carrying entities that can also pay out or scatter the food nodes listed in
 * oResourceGatherNodeToSpawnOnDeath. GiveFoodToPlayer credits a player directly with each listed
 * node's iBaseMaxResource. DropFood instead creates those node entities in a ring around this
 * entity. When bSendResourcesToGlobalPool is set and there is an owner, resource reads report the
 * owner's food pool.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 8)]
public class EntityFoodStorageComponent : EntityStorageComponent
{
    [Header("Drop settings")]
    public List<EntityGatherComponent> oResourceGatherNodeToSpawnOnDeath;

    public override int GetCurrentResource()
    {
        if (bSendResourcesToGlobalPool && GetOwner() != null)
            return GetOwner().oPlayerResources.iCurrentFood;
        else
            return m_iCurrentResource;
    }

    public override int GetMaxResource()
    {
        if (bSendResourcesToGlobalPool && GetOwner() != null)
            return GetOwner().oPlayerResources.iMaxFood;
        else
            return MaxResources;
    }

    /// <summary>
    /// Null entries are skipped; two nodes with iBaseMaxResource 5 each give the player 10 food.
    /// </summary>
    public void GiveFoodToPlayer(WarpartyPlayer p)
    {
        if (p == null || p.oPlayerResources == null || oResourceGatherNodeToSpawnOnDeath == null)
        {
            return;
        }
        foreach (var node in oResourceGatherNodeToSpawnOnDeath)
        {
	        if (node)
	        {
		        p.oPlayerResources.ChangeFoodAmount(node.iBaseMaxResource);
	        }
        }
    }
    public void DropFood()
    {
	    if (oResourceGatherNodeToSpawnOnDeath == null || oResourceGatherNodeToSpawnOnDeath.Count < 1)
	    {
		    return;	
	    }
        float angleSpread;
        // Uses integer division: 4 nodes give 90, so the spacing is drawn from 30 up to 89
        // degrees. With 12 or more nodes the quotient is 30 or less, and the draw starts at 0.
        // Random.Range with ints excludes the upper bound.
        if (360 / oResourceGatherNodeToSpawnOnDeath.Count > 30)
        {
            angleSpread = Random.Range(30, 360 / oResourceGatherNodeToSpawnOnDeath.Count);
        } else
        {
            angleSpread = Random.Range(0, 360 / oResourceGatherNodeToSpawnOnDeath.Count);
        }
        for (var i = 0; i < oResourceGatherNodeToSpawnOnDeath.Count; i++)
        {
	        if (oResourceGatherNodeToSpawnOnDeath[i] == null)
		        continue;
		         
	        Vector3 positionToSpawn = transform.position;
	        const int offset = 2;
	        // Node i sits 2 units from the centre at angle angleSpread * i, measured from +z
	        // toward +x. For example, angle 0 places it at z + 2.
	        positionToSpawn.x += offset * Mathf.Sin(angleSpread * i * Mathf.Deg2Rad);
	        positionToSpawn.z += offset * Mathf.Cos(angleSpread * i * Mathf.Deg2Rad);

	        Vector3 validSpawnPosition;
	        // The position written to validSpawnPosition is used as the spawn point, with the
	        // listed node's rotation.
	        Utility.IsPointOnNavmesh(positionToSpawn, out validSpawnPosition);
	        Utility.CreateEntity<BaseEntity>(validSpawnPosition, oResourceGatherNodeToSpawnOnDeath[i].transform.rotation, oResourceGatherNodeToSpawnOnDeath[i].oEntity);
        }
    }
}
