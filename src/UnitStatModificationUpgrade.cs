/*
 * Adds extra damage ratios to the auto-attacks of the owner's units and buildings whose type
 * matches either bitmask. Start launches a coroutine that waits for _owner and then updates every
 * matching weapon component once. ApplyUpgradeToEntity applies the same change to a single entity
 * of the same owner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitStatModificationUpgrade : BaseUpgrade
{
    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType AffectedUnitTypes;

    [BitMask(typeof(BuildingEntityType))]
    public BuildingEntityType AffectedBuildingTypes;

    public DamageDesc.DamageRatio[] DamageRatios;

    public float RefreshRate = 2.0f;

    protected override void Start()
    {
        base.Start();

        StartCoroutine(UpdateAllUnits());
    }

    private IEnumerator UpdateAllUnits()
    {
        // Polls every RefreshRate seconds until the owner is set; after that, the units are
        // processed once with no further refresh.
        while(!_owner)
        {
            yield return new WaitForSeconds(RefreshRate);
        }

        foreach (EntityWeaponComponent entity in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityWeaponComponent>(_owner))
        {
            // A match on either the unit type or the building type is enough.
            if (Utility.CompareSourceToBitmask(entity.oEntity.UnitEntityType, AffectedUnitTypes) || 
                Utility.CompareSourceToBitmask(entity.oEntity.BuildingEntityType, AffectedBuildingTypes))
            {
                UpdateStats(entity);
            }
        }
    }

    private void UpdateStats(EntityWeaponComponent entity)
    {
        if (DamageRatios.Length > 0)
        {
            // Appends to the existing ratios rather than replacing them: 2 existing and 1 upgrade
            // ratio give 3, and each call appends again.
            List<DamageDesc.DamageRatio> newRatios = new List<DamageDesc.DamageRatio>();
            newRatios.AddRange(entity.oAutoAttackDescription.aDamageRatios);
            newRatios.AddRange(DamageRatios);
            entity.oAutoAttackDescription.aDamageRatios = newRatios.ToArray();
            // Called after the array is replaced.
            entity.oAutoAttackDescription.ClearCurrentDamageRatios();
        }
    }

    public override void ApplyUpgradeToEntity(BaseEntity entity)
    {
        if (!Utility.CompareSourceToBitmask(entity.UnitEntityType, AffectedUnitTypes) &&
                !Utility.CompareSourceToBitmask(entity.BuildingEntityType, AffectedBuildingTypes))
            return;

        // Entities of other owners are skipped even when their type matches.
        if (entity.GetOwner() != _owner)
            return;

        if (entity.GetComponent<EntityWeaponComponent>())
        {
            UpdateStats(entity.GetComponent<EntityWeaponComponent>());
        }
    }
}
