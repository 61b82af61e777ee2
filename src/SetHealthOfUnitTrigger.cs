using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets each listed unit's health to a fraction of its max health, e.g. 0.25 of 400 gives 100.
/// </summary>
public class SetHealthOfUnitTrigger : CampaignActionTrigger
{
    [Range(0f, 1f)] 
    public float HealthPercentageToSetTo;

    //Lists of the possible things we might want to set the health of
    public List<SpawnUnitsTrigger> TriggerSpawnedToTeleport = new List<SpawnUnitsTrigger>();
    public List<MapEntitySpawner> MapSpawnedToTeleport = new List<MapEntitySpawner>();
    public List<GameObject> ObjectsToTeleport = new List<GameObject>();

    public SetHealthOfUnitTrigger() { }

    public override void ExecuteAction()
    {
        //Update the health of our spawned units
        for (int i = TriggerSpawnedToTeleport.Count - 1; i >= 0; i--)
        {
            // Spawners whose unit is gone are skipped.
            if (TriggerSpawnedToTeleport[i].oSpawnedEntity)
            {
                var health = TriggerSpawnedToTeleport[i].oSpawnedEntity.HealthComponent;

                health.SetHealth(health.MaxHealth * HealthPercentageToSetTo);
            }
        }

        //Map spawner units
        for (int i = MapSpawnedToTeleport.Count - 1; i >= 0; i--)
        {
            if (MapSpawnedToTeleport[i].oSpawnedEntity)
            {
                var health = MapSpawnedToTeleport[i].oSpawnedEntity.HealthComponent;

                health.SetHealth(health.MaxHealth * HealthPercentageToSetTo);
            }
        }

        //Any game object, probably going to want to phase this out
        for (int i = ObjectsToTeleport.Count - 1; i >= 0; i--)
        {
            // Assumes every listed object has an EntityHealthComponent.
            if (ObjectsToTeleport[i])
            {
                var health = ObjectsToTeleport[i].GetComponent<EntityHealthComponent>();

                health.SetHealth(health.MaxHealth * HealthPercentageToSetTo);
            }
        }
    }
}
