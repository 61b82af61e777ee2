/*
 * Instantly moves units to one navmesh point: entities held by the listed SpawnUnitsTrigger and
 * MapEntitySpawner entries, and listed GameObjects. Each moved unit with AI behaviour is also
 * given a click command to that point.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeleportUnitTrigger : CampaignActionTrigger
{
    public Vector3 NewPosition;
    public Transform NewTransform;

    //Lists of the possible things we might want to teleport
    public List<SpawnUnitsTrigger> TriggerSpawnedToTeleport = new List<SpawnUnitsTrigger>();
    public List<MapEntitySpawner> MapSpawnedToTeleport = new List<MapEntitySpawner>();
    public List<GameObject> ObjectsToTeleport = new List<GameObject>();

    public TeleportUnitTrigger() { }

    public override void ExecuteAction()
    {
        Vector3 newPosition;
        // NewTransform takes precedence over NewPosition when assigned; the point is snapped onto
        // the navmesh and the out value is used whatever the call returns.
        Utility.IsPointOnNavmesh(NewTransform == null ? NewPosition : NewTransform.position, out newPosition);
        
        //Update the position of our spawned units
        for(int i = TriggerSpawnedToTeleport.Count- 1; i >= 0; i--)
        {
            if (TriggerSpawnedToTeleport[i].oSpawnedEntity)
            {
                TriggerSpawnedToTeleport[i].oSpawnedEntity.gameObject.transform.position = newPosition;

                if (TriggerSpawnedToTeleport[i].oSpawnedEntity.HasAIBehaviour)
                {
                    // Issuing the click at the new position leaves the AI with an order pointing
                    // at where it now stands.
                    TriggerSpawnedToTeleport[i].oSpawnedEntity.AIBehaviour.HandleClickCommand(newPosition, null);
                }
            }
        }

        //Map spawner units
        for (int i = MapSpawnedToTeleport.Count - 1; i >= 0; i--)
        {
            if (MapSpawnedToTeleport[i].oSpawnedEntity)
            { 
                MapSpawnedToTeleport[i].oSpawnedEntity.gameObject.transform.position = newPosition; 
                
                if(MapSpawnedToTeleport[i].oSpawnedEntity.HasAIBehaviour)
                {
                    MapSpawnedToTeleport[i].oSpawnedEntity.AIBehaviour.HandleClickCommand(newPosition, null);
                }
            }
        }

        //Any game object, probably going to want to phase this out
        for (int i = ObjectsToTeleport.Count - 1; i >= 0; i--)
        {
            // Destroyed objects test false here and are skipped; live ones are moved even without
            // AI behaviour, unlike in MoveUnitTrigger.
            if (ObjectsToTeleport[i])
            {
                ObjectsToTeleport[i].transform.position = newPosition;

                if (ObjectsToTeleport[i].GetComponent<EntityAiBehaviour>())
                {
                    ObjectsToTeleport[i].GetComponent<EntityAiBehaviour>().HandleClickCommand(newPosition, null);
                }
            }
        }
    }
}
