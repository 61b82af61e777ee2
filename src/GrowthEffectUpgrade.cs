/*
 * On the server, once the upgrade has an owner, gives each of that owner's units the growth
 * effect: chieftains with an AbilityBeastMasterSage get its cost reduction set, and every unit
 * that is not a warrior gains extra health regeneration. ApplyUpgradeToEntity applies the same
 * change to a single entity.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AI;

public class GrowthEffectUpgrade : BaseUpgrade
{
    public float CostReduction = 0.9f;
    public int RegenIncrease = 2;
    public float RefreshRate = 2.0f;

    /// <summary>
    /// Only the server starts the coroutine, so clients never change regeneration or ability costs
    /// here.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (isServer)
        {
            StartCoroutine(UpdateAllUnits());
        }
    }

    IEnumerator UpdateAllUnits()
    {
        // _owner may not be set yet when Start runs, so this polls every RefreshRate seconds until
        // it is. After that it makes one pass over the units and ends.
        while (!_owner)
        {
            yield return new WaitForSeconds(RefreshRate);
        }
        Debug.Log(_owner.FullNetworkedName);
        foreach (var unit in LevelCollectionManager.Instance.GetPlayerUnits(_owner))
        {
            if (!unit)
            {
                continue;
            }
            if (unit.UnitEntityType == UnitEntityType.ET_Chieftain)
            {
                var chiefCount = unit.GetComponent<AbilityBeastMasterSage>();
                if (chiefCount)
                {
                    chiefCount.AbilityCostReduction = CostReduction;
                }
            }
            if (unit.UnitEntityType != UnitEntityType.ET_Warrior)
            {
                // The sum is cast to byte, so regeneration above 255 wraps. For example, 254 + 2
                // gives 0.
                unit.HealthComponent.SetHealthRegen((byte) (unit.HealthComponent.HealthRegen + RegenIncrease));
            }
        }
    }

    public override void ApplyUpgradeToEntity(BaseEntity entity)
    {
        // The entity is changed only if it belongs to this upgrade's owner. Entities owned by
        // other players, and null entities, are ignored.
        if (entity && entity.GetOwner() == _owner)
        {
            if (entity.UnitEntityType == UnitEntityType.ET_Chieftain)
            {
                var chiefCount = entity.GetComponent<AbilityBeastMasterSage>();
                if (chiefCount)
                {
                    chiefCount.AbilityCostReduction = CostReduction;
                }
            }
            if (entity.UnitEntityType != UnitEntityType.ET_Warrior)
            {
                entity.HealthComponent.SetHealthRegen((byte)(entity.HealthComponent.HealthRegen + RegenIncrease));
            }
        }
    }
}
