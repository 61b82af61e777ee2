/*
 * Raises the armour penetration of the caster's own non-building units inside the power's radius
 * while the power is active, and shows an effect on each of them. The server changes the weapon
 * values and keeps the weapons so that DeactivateOnServer can take back exactly ArmorPenIncrease
 * from each. Clients only spawn the attached effect objects and later destroy them. Both sides
 * pick their targets with the same sphere sweep and filter.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

public class ShatterPower : Power
{
    [NotNull]
    public GameObject EffectToSpawn;
    [SerializeField]
    public int ArmorPenIncrease = 10;

    private List<EntityWeaponComponent> _weaponCompList = new List<EntityWeaponComponent>();
    private List<GameObject> _effectObjects = new List<GameObject>();

    protected override void ActivateOnServer(Vector3 position)
    {
        if(!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        // Sweeps a sphere of radius PowerRange straight down with no distance limit. Entities
        // below the point within that radius are hit, as well as those touching the sphere at its
        // start.
        RaycastHit[] hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);

        foreach (var hit in hits)
        {
            var weapon = hit.collider.GetComponent<EntityWeaponComponent>();

            if (weapon && !weapon.oEntity.HasBuildingComponent && weapon.oEntity.GetOwner() == _owner)
            {
                // With fArmorPen 5 and the default increase of 10, the weapon goes to 15, and
                // deactivation brings it back to 5.
                weapon.SetArmorPen(weapon.fArmorPen + ArmorPenIncrease);
                _weaponCompList.Add(weapon);
            }
        }
    }

    protected override void ActivateOnClients(Vector3 position)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }

        RaycastHit[] hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);

        foreach (var hit in hits)
        {
            var weapon = hit.collider.GetComponent<EntityWeaponComponent>();

            if (weapon && !weapon.oEntity.HasBuildingComponent && weapon.oEntity.GetOwner() == _owner)
            {               
                // Parenting the effect to the weapon's transform makes it follow the unit and
                // disappear along with it.
                var spawnedObj = Instantiate(EffectToSpawn, weapon.transform);
                _effectObjects.Add(spawnedObj);
            }
        }
    }

    protected override void DeactivateOnServer()
    {
        if(!isServer)
        {
            Debug.LogWarning("Attempted to call DeactivateOnServer on a non-master client");
            return;
        }

        base.DeactivateOnServer();

        foreach (var wep in _weaponCompList)
        {
            // Weapons destroyed while the power was active are skipped, so only surviving ones are
            // reduced.
            if(wep == null)
                continue;

            wep.SetArmorPen(wep.fArmorPen - ArmorPenIncrease);
        }

        _weaponCompList.Clear();
    }

    protected override void DeactivateOnClient()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call DeactivateOnClient on a non-client");
            return;
        }

        base.DeactivateOnClient();

        foreach (var i in _effectObjects)
        {
            if (i != null)
                Destroy(i);
        }

        _effectObjects.Clear();
    }
}
