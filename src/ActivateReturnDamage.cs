/*
 * Once an owner is known, sets CanReturnDamageOnHit on each health component that owner holds
 * whose unit type is in AffectedUnitTypes. Entities passed later to ApplyUpgradeToEntity get the
 * same flag, under the same type check and an owner check.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class ActivateReturnDamage : BaseUpgrade
{
    [BitMask(typeof(UnitEntityType))] public UnitEntityType AffectedUnitTypes;

    public float RefreshRate = 2.0f;

    protected override void Start()
    {
        base.Start();

        StartCoroutine(UpdateAllUnits());
    }

    private IEnumerator UpdateAllUnits()
    {
        while (!_owner)
            yield return new WaitForSeconds(RefreshRate);
        // This scan runs once, so it covers only the units that exist at that moment.
        foreach (EntityHealthComponent Component in
            LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(_owner))
        {
            if (Utility.CompareSourceToBitmask(Component.oEntity.UnitEntityType, AffectedUnitTypes))
            {
                Component.CanReturnDamageOnHit = true;
            }
        }
    }

    public override void ApplyUpgradeToEntity(BaseEntity entity)
    {
        if (!Utility.CompareSourceToBitmask(entity.UnitEntityType, AffectedUnitTypes))
            return;
        // Entities of other players are skipped even when their type matches.
        if (entity.GetOwner() != _owner)
            return;
        entity.GetComponent<EntityHealthComponent>().CanReturnDamageOnHit = true;
    }
}
