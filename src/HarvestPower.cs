/*
 * A power that changes the gather rates of the caster's own villagers in an area for as long as it
 * is active. The server lowers each villager's FoodGatherSpeed and CrystalGatherSpeed by
 * HarvestPowerIncrease and keeps the villagers to add the value back on deactivation. Clients
 * attach an effect to each villager and destroy the effects on deactivation. Both sides run the
 * same sphere cast, capped at MaxAmountOfAffectedVillagers.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class HarvestPower : Power
{
    [NotNull]
    public GameObject EffectToSpawn;
    /// <summary>
    /// Counts only villagers that match, not every hit. With 10, the eleventh matching villager
    /// ends the loop.
    /// </summary>
    public int MaxAmountOfAffectedVillagers = 10;
    [SerializeField] public float HarvestPowerIncrease = 0.5f;
    /// <summary>
    /// The server-side record of every villager that was changed, needed to undo the exact change.
    /// </summary>
    private List<EntityAIBehaviourVillager> _villagersList = new List<EntityAIBehaviourVillager>();
    private List<GameObject> _effectObjects = new List<GameObject>();

    protected override void ActivateOnServer(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }
        // A sphere of radius PowerRange is swept straight down from the position with no distance
        // limit, on the entity layers only.
        RaycastHit[] hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);
        int amountOfVillagers = 0;
        foreach (RaycastHit hit in hits)
        {
            if (amountOfVillagers == MaxAmountOfAffectedVillagers)
            {
                break;
            }
            EntityAIBehaviourVillager villager = hit.collider.GetComponent<EntityAIBehaviourVillager>();
            // Villagers must belong to the caster. Other entities hit by the cast are ignored and
            // do not count toward the cap.
            if (villager && villager.oEntity.GetOwner() == _owner)
            {
                amountOfVillagers++;
                // The value is subtracted here and added back in DeactivateOnServer. Each
                // activation and deactivation pair returns the rate to where it started.
                villager.FoodGatherSpeed -= HarvestPowerIncrease;
                villager.CrystalGatherSpeed -= HarvestPowerIncrease;
                _villagersList.Add(villager);
            }
        }
    }

    protected override void ActivateOnClients(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }
        RaycastHit[] hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);
        int amountOfVillagers = 0;
        foreach (RaycastHit hit in hits)
        {
            if (amountOfVillagers == MaxAmountOfAffectedVillagers)
            {
                break;
            }
            EntityAIBehaviourVillager villager = hit.collider.GetComponent<EntityAIBehaviourVillager>();
            if (villager && villager.oEntity.GetOwner() == _owner)
            {
                amountOfVillagers++;
                // Parented to the villager so it moves with it.
                GameObject instance = Instantiate(EffectToSpawn, villager.transform);
                _effectObjects.Add(instance);
            }
        }
    }

    protected override void DeactivateOnServer()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call DeactivateOnServer on a non-master client");
            return;
        }
        base.DeactivateOnServer();
        foreach (EntityAIBehaviourVillager villager in _villagersList)
        {
            // Villagers destroyed during the power are skipped.
            if (villager == null)
            {
                continue;
            }
            villager.FoodGatherSpeed += HarvestPowerIncrease;
            villager.CrystalGatherSpeed += HarvestPowerIncrease;
        }
        _villagersList.Clear();
    }

    protected override void DeactivateOnClient()
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call DeactivateOnClient on a non-client");
            return;
        }
        base.DeactivateOnClient();

        foreach (GameObject gameObject in _effectObjects)
        {
            // Effects parented to villagers that were destroyed are already gone.
            if (gameObject != null)
            {
                Destroy(gameObject);
            }
        }
        _effectObjects.Clear();
    }
}
