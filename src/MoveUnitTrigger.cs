/*
 * Orders units to walk to MoveToLocation: entities held by SpawnUnitsTrigger or MapEntitySpawner
 * entries, plus plain GameObjects carrying an EntityAiBehaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveUnitTrigger : CampaignActionTrigger
{
    public Transform MoveToLocation;

    //Lists of the possible things we might want to move
    public List<SpawnUnitsTrigger> TriggerUnitsToMove = new List<SpawnUnitsTrigger>();
    public List<MapEntitySpawner> MapSpawnersToMove = new List<MapEntitySpawner>();
    public List<GameObject> ObjectsToMove = new List<GameObject>();

    public MoveUnitTrigger() { }

    public override void ExecuteAction()
    {
        Vector3 newPosition = MoveToLocation.position;
        // The out value, the point snapped onto the navmesh, is used whatever the call returns.
        Utility.IsPointOnNavmesh(newPosition, out newPosition);

        //Update the position of our spawned units
        for (int i = TriggerUnitsToMove.Count - 1; i >= 0; i--)
        {
            // Only the entity each spawner currently exposes as oSpawnedEntity is moved, and only
            // if it still exists and has AI behaviour.
            if (TriggerUnitsToMove[i].oSpawnedEntity && TriggerUnitsToMove[i].oSpawnedEntity.HasAIBehaviour)
            {
                TriggerUnitsToMove[i].oSpawnedEntity.AIBehaviour.HandleMoveCommand(newPosition, true);
            }
        }

        //Map spawner units
        for (int i = MapSpawnersToMove.Count - 1; i >= 0; i--)
        {
            if (MapSpawnersToMove[i].oSpawnedEntity && MapSpawnersToMove[i].oSpawnedEntity.HasAIBehaviour)
            {
                MapSpawnersToMove[i].oSpawnedEntity.AIBehaviour.HandleMoveCommand(newPosition, true);
            }
        }

        //Any game object, probably going to want to phase this out
        for (int i = ObjectsToMove.Count - 1; i >= 0; i--)
        {
            // GameObjects without EntityAiBehaviour are skipped rather than moved directly.
            if (ObjectsToMove[i].GetComponent<EntityAiBehaviour>())
            {
                ObjectsToMove[i].GetComponent<EntityAiBehaviour>().HandleMoveCommand(newPosition, true);
            }
        }
    }
}
