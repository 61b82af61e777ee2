/*
 * Buffs living, AI-driven allied units in the power's radius with extra weapon damage and a
 * movement-speed multiplier, and shows an effect on them. The server raises each weapon's damage
 * and attaches a shared speed modifier keyed to this power's GameObject. It records what it
 * changed, so DeactivateOnServer can subtract the same damage and remove the same modifier.
 * Clients apply the same target filter but only spawn effect objects and later destroy them.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
public class WarcryPower : Power
{
    [NotNull]
    public GameObject EffectToSpawn;

    [SerializeField]
    public float DamageMultiplier = 2f;

    [SerializeField]
    public float MovementMultiplier = 2f;

    private List<EmpoweredUnit> ServerUnitsWithBuff = new List<EmpoweredUnit>();
    private List<GameObject> ClientUnitsWithBuff = new List<GameObject>();
    /// <summary>
    /// This modifier is rebuilt on every server activation, and deactivation removes whichever
    /// instance is held at that time.
    /// </summary>
    private EntityMoveBehaviourAstar.MoveSpeedModifierDescription movementMod;

    private struct EmpoweredUnit
    {
        public EntityWeaponComponent Weapon;
        /// <summary>
        /// The absolute damage that was added, stored so deactivation subtracts exactly this
        /// amount.
        /// </summary>
        public float WeaponDamageIncrease;
        public EntityMoveBehaviourAstar MoveBehaviour;
        public float SpeedIncrease;
    }

    protected override void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        //Instantiate movespeed modifier
        movementMod = new EntityMoveBehaviourAstar.MoveSpeedModifierDescription();
        movementMod.modIdentifier = "WarcryPower";
        movementMod.modPriority = 5;
        movementMod.modValue = MovementMultiplier;
        movementMod.modType = EntityMoveBehaviourAstar.MoveSpeedModifierDescription.ModifierType.MULTIPLY;

        {           
            RaycastHit[] hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);

            foreach (var hit in hits)
            {
                EntityHealthComponent unit = hit.collider.GetComponent<EntityHealthComponent>();

                //Don't apply buff to dead ppl or non-attacking units (sheep)
                if (unit == null || unit.GetHealth() <= 0 || unit.oEntity.AIBehaviour == null || !unit.oEntity.IsAllied(_owner))
                {
                    continue;
                }

                EntityWeaponComponent weapon = unit.oEntity.WeaponComponent;

                EmpoweredUnit newEmpoweredUnit = new EmpoweredUnit();
                newEmpoweredUnit.Weapon = weapon;
                if (weapon) //some guys don't have weapons (besides melee)
                {
                    // With fDamage 10 and multiplier 2, the increase is 10 and damage becomes 20;
                    // a multiplier of 1 adds nothing.
                    newEmpoweredUnit.WeaponDamageIncrease = (weapon.fDamage * DamageMultiplier) - weapon.fDamage;
                    newEmpoweredUnit.Weapon.SetDamage(weapon.fDamage + newEmpoweredUnit.WeaponDamageIncrease);
                    newEmpoweredUnit.Weapon.AddStats();
                }
                

                newEmpoweredUnit.MoveBehaviour = unit.oEntity.AIBehaviour.MoveBehaviourAstar; 
                // Units are recorded even when they lack a weapon or a move behaviour, so
                // deactivation checks both fields for each entry.
                if (newEmpoweredUnit.MoveBehaviour) //some guys don't have a move behaviour
                {
                    // The modifier is registered under this power's GameObject, and the same
                    // object is passed to RemoveMoveSpeedModifier to undo it.
                    newEmpoweredUnit.MoveBehaviour.AddMoveSpeedModifier(gameObject, movementMod);
                }

                // One entry is kept per hit collider that passes the filter, which is the list
                // deactivation walks to reverse the buff.
                ServerUnitsWithBuff.Add(newEmpoweredUnit);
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
            EntityHealthComponent unit = hit.collider.GetComponent<EntityHealthComponent>();

            //Don't apply buff to dead ppl or non-attacking units (sheep)
            if (unit == null || unit.GetHealth() <= 0 || unit.oEntity.AIBehaviour == null || !unit.oEntity.IsAllied(_owner))
            {
                continue;
            }

            EntityWeaponComponent weapon = unit.oEntity.WeaponComponent;

            EmpoweredUnit newEmpoweredUnit = new EmpoweredUnit();
            newEmpoweredUnit.Weapon = weapon;

            GameObject spawnedObj = Instantiate(EffectToSpawn, unit.transform);
            // Lifts the effect 0.2 units above the unit's origin; as a child, it then moves with
            // the unit.
            spawnedObj.transform.position += new Vector3(0, 0.2f, 0);

            ClientUnitsWithBuff.Add(spawnedObj);
        }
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
            // Unity's null check also skips weapons destroyed while the buff was active.
            if (unit.Weapon)
            {
                // Subtracting from the current fDamage keeps any other change made during the
                // buff; in the example, 20 goes back to 10.
                unit.Weapon.SetDamage(unit.Weapon.fDamage - unit.WeaponDamageIncrease);
            }

            if (unit.MoveBehaviour)
            {
                unit.MoveBehaviour.RemoveMoveSpeedModifier(gameObject, movementMod);
            }
        }

        // Clearing the list keeps a later cast from reversing buffs that were already removed.
        ServerUnitsWithBuff.Clear();
    }

    protected override void DeactivateOnClient()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call DeactivateOnClient on a non-client");
            return;
        }

        base.DeactivateOnClient();

        foreach (var i in ClientUnitsWithBuff)
        {
            // Every spawned effect is destroyed before the list is emptied for the next cast.
            Destroy(i);
        }

        ClientUnitsWithBuff.Clear();
    }
}
