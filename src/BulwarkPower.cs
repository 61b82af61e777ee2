/*
 * Raises armour and health regeneration of live, AI-driven allied units within range while the
 * power is active, and restores them on deactivation. The server sphere-casts from the activation
 * point, records each qualifying unit's prior values in ServerUnitsWithBuff and writes the boosted
 * ones. Clients run the same filter on their own only to attach effect objects, tracked in
 * ClientUnitsWithBuff. Each side's deactivation walks its own list, undoes what it did and clears
 * the list, so the next activation starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BulwarkPower : Power
{
    [NotNullAttribute]
    public GameObject EffectToSpawn;

    public float ArmourIncrease = 10;
    public float RegenerationIncrease = 1;

    /// <summary>
    /// Snapshot of one buffed unit: its health component and the values to write back when the buff
    /// ends.
    /// </summary>
    private struct EmpoweredUnit
    {
        public EntityHealthComponent Health;

        public float PreviousArmour;
        public float PreviousRegeneration;
    }

    List<EmpoweredUnit> ServerUnitsWithBuff = new List<EmpoweredUnit>();
    List<GameObject> ClientUnitsWithBuff = new List<GameObject>();

    protected override void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        // A sphere of radius PowerRange is swept straight down with no distance limit, so units
        // anywhere below the point within that radius are hit, limited to the entity layer mask.
        RaycastHit[] sphereHit = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);
        foreach (RaycastHit hit in sphereHit)
        {
            EntityHealthComponent tempHealth = hit.collider.GetComponent<EntityHealthComponent>();
            // Skips dead units, units without AI behaviour and units not allied with the owner;
            // clients repeat this test, so both sides pick the same units when they agree on
            // health and position.
            if (tempHealth == null || tempHealth.GetHealth() <= 0 || tempHealth.oEntity.AIBehaviour == null || !tempHealth.oEntity.IsAllied(_owner)) { continue; }
            EmpoweredUnit unit = new EmpoweredUnit();
            unit.Health = tempHealth;
            if (tempHealth)
            {
                unit.PreviousArmour = tempHealth.Armor;
                unit.PreviousRegeneration = tempHealth.HealthRegen;
                // The sums are cast to byte, so results above 255 wrap around: armour 250 plus the
                // default 10 gives 260, which becomes 4.
                unit.Health.SetArmor((byte)(unit.PreviousArmour + ArmourIncrease));
                unit.Health.SetHealthRegen((byte)(unit.PreviousRegeneration + RegenerationIncrease));
                unit.Health.AddStats();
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
            if (tempHealth == null || tempHealth.GetHealth() <= 0 || tempHealth.oEntity.AIBehaviour == null || !tempHealth.oEntity.IsAllied(_owner)) { continue; }
            // Parenting to the unit keeps the effect on it as it moves; the effect is then lifted
            // 0.2 units in world space.
            GameObject effect = Instantiate(EffectToSpawn, tempHealth.transform);
            effect.transform.position += new Vector3(0, 0.2f, 0);
            ClientUnitsWithBuff.Add(effect);
        }
    }

    #region Powerdown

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

    #endregion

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
            // A unit destroyed while buffed compares false here, so only surviving units get
            // values written back.
            if (unit.Health)
            {
                // The recorded values are written back rather than the increase subtracted, so
                // other changes made to the unit while buffed are overwritten.
                unit.Health.SetArmor((byte)unit.PreviousArmour);
                unit.Health.SetHealthRegen((byte)unit.PreviousRegeneration);
            }
        }
        ServerUnitsWithBuff.Clear();
    }
}
