/*
 * Adds lifesteal to the weapons of live, AI-driven allied units within range while the power is
 * active, and puts the old value back on deactivation. The server sphere-casts down from the
 * activation point, keeps units that have a weapon component, stores each weapon with its prior
 * lifesteal and writes the raised value. Clients repeat the filter only to attach effect objects.
 * Each side's deactivation walks its own list, restoring weapons or destroying effects, then
 * clears the list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CannibalizePower : Power
{
    [NotNullAttribute]
    public GameObject EffectToSpawn;

    [SerializeField]
    public float LifestealIncrease = 5;

    /// <summary>
    /// Pairs a buffed weapon with the lifesteal it had before, so deactivation can restore it.
    /// </summary>
    private struct EmpoweredUnit
    {
        public EntityWeaponComponent Weapon;

        public float PreviousLifesteal;
    }

    /// <summary>
    /// Server and client lists are filled separately, and each is cleared only by its own side's
    /// deactivation.
    /// </summary>
    List<EmpoweredUnit> ServerUnitsWithBuff = new List<EmpoweredUnit>();
    List<GameObject> ClientUnitsWithBuff = new List<GameObject>();

    protected override void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        RaycastHit[] sphereHit = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);
        foreach (RaycastHit hit in sphereHit)
        {
            EntityHealthComponent tempHealth = hit.collider.GetComponent<EntityHealthComponent>();
            // Besides the checks shared with the other area powers, units without a weapon
            // component are skipped, since the buff is applied to the weapon.
            if (tempHealth == null || tempHealth.GetHealth() <= 0 || tempHealth.oEntity.AIBehaviour == null || !tempHealth.oEntity.HasWeaponComponent || !tempHealth.oEntity.IsAllied(_owner)) { continue; }
            EntityWeaponComponent weapon = tempHealth.oEntity.WeaponComponent;
            EmpoweredUnit unit = new EmpoweredUnit();
            unit.Weapon = weapon;
            if (weapon)
            {
                unit.PreviousLifesteal = weapon.LifestealAmount;
                // Lifesteal is a float written directly, with no byte cast: with the default 5, a
                // weapon at 10 goes to 15.
                unit.Weapon.LifestealAmount = unit.PreviousLifesteal + LifestealIncrease;
                unit.Weapon.AddStats();
            }
            ServerUnitsWithBuff.Add(unit);
        }
    }
    protected override void ActivateOnClients(Vector3 position)
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }

        RaycastHit[] sphereHit = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);
        foreach (RaycastHit hit in sphereHit)
        {
            EntityHealthComponent tempHealth = hit.collider.GetComponent<EntityHealthComponent>();
            if (tempHealth == null || tempHealth.GetHealth() <= 0 || tempHealth.oEntity.AIBehaviour == null || !tempHealth.oEntity.HasWeaponComponent || !tempHealth.oEntity.IsAllied(_owner)) { continue; }
            EntityWeaponComponent weapon = tempHealth.oEntity.WeaponComponent;
            EmpoweredUnit unit = new EmpoweredUnit();
            unit.Weapon = weapon;

            // Parenting to the unit's transform keeps the effect on the unit as it moves; the 0.2
            // world-space lift places it just above the unit.
            GameObject effect = Instantiate(EffectToSpawn, tempHealth.transform);
            effect.transform.position += new Vector3(0, 0.2f, 0);

            ClientUnitsWithBuff.Add(effect);
        }
    }

    protected override void DeactivateOnClient()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call DeactivateOnClient on a non-client");
            return;
        }
        base.DeactivateOnClient();
        foreach (var unit in ClientUnitsWithBuff)
        {
            Destroy(unit);
        }
        ClientUnitsWithBuff.Clear();
    }

    protected override void DeactivateOnServer()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call DeactivateOnServer on a non-master client");
            return;
        }
        base.DeactivateOnServer();
        foreach (var unit in ServerUnitsWithBuff)
        {
            if (unit.Weapon)
            {
                // The recorded value is written back rather than the increase subtracted, and only
                // for weapons that still exist.
                unit.Weapon.LifestealAmount = unit.PreviousLifesteal;
            }
        }
        ServerUnitsWithBuff.Clear();
    }
}
