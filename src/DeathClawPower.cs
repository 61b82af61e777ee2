/*
 * A damage-over-time area power that slows and hurts enemy units in its area. A spawned
 * DeathClawsSkill object is linked back through SetPower and feeds units in and out through
 * AddUnitToEffect and RemoveUnitFromEffect. The server keeps one list of units that get the slow
 * and the damage, and every process keeps a second list for the visual effects. While the power is
 * active, the server adds damage each tick and deals it to every tracked unit. Deactivation clears
 * the slows, effects and lists on each side.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeathClawPower : Power
{
    public GameObject DeathClawSkill;
    [NotNull]
    public GameObject EffectToSpawn;
    public float DamageIncreasePerTick = 5;
    public float MaxDamagePerTick = 25;

    public float TimePerTick = 1;
    public float MovementSpeedReduction = 1;
    /// <summary>
    /// Frame time summed on the server; once it reaches TimePerTick it goes back to 0 and any time
    /// past the threshold is dropped.
    /// </summary>
    private float _timer;
    /// <summary>
    /// Grows by DamageIncreasePerTick on every tick and is reset only in DeactivateOnServer, so
    /// damage rises over the course of one activation.
    /// </summary>
    private float _damage;
    protected Vector3 DeathClawLocation;
    /// <summary>
    /// The same description is passed to both AddMoveSpeedModifier and RemoveMoveSpeedModifier, so
    /// removal uses the same identifier and source object.
    /// </summary>
    private EntityMoveBehaviourAstar.MoveSpeedModifierDescription movementMod;
    /// <summary>
    /// Server-only record of units that are slowed and damaged; it shares entity and effect
    /// references with ClientAffectedEntities.
    /// </summary>
    private List<AffectedUnit> ServerAffectedEntities = new List<AffectedUnit>();
    private List<AffectedUnit> ClientAffectedEntities = new List<AffectedUnit>();

    public void AddUnitToEffect(BaseEntity entityToAdd)
    {
        // Rebuilt on every add, so a change to MovementSpeedReduction takes effect for the next
        // unit. With the default of 1, the ADD modifier applies -1.
        movementMod = new EntityMoveBehaviourAstar.MoveSpeedModifierDescription()
        {
            modIdentifier = "DeathClawPower",
            modPriority = 6,
            modValue = -MovementSpeedReduction,
            modType = EntityMoveBehaviourAstar.MoveSpeedModifierDescription.ModifierType.ADD
        };

        if (entityToAdd != null)
        {
            // Only units that are not allied with the caster are tracked; calls for allied units
            // or null do nothing.
            if (entityToAdd.IsAllied(_owner) == false)
            {
                AffectedUnit affectedUnit = new AffectedUnit();
                affectedUnit.entity = entityToAdd;
                // The effect is parented to the unit, so it follows it and is destroyed with it.
                affectedUnit.SpawnedEffect = Instantiate(EffectToSpawn, entityToAdd.transform);

                if (WarpartyNetworkBehaviour.isServer == true)
                {
                    entityToAdd.AIBehaviour.MoveBehaviourAstar.AddMoveSpeedModifier(this.gameObject, movementMod);
                    ServerAffectedEntities.Add(affectedUnit);
                }

                // Every process, server or client, records the unit for the effect cleanup in
                // DeactivateOnClient.
                ClientAffectedEntities.Add(affectedUnit);
            }
        }
    }

    public void RemoveUnitFromEffect(BaseEntity entityToRemove)
    {
        // Unity's bool conversion also treats an already destroyed entity as missing.
        if (!entityToRemove)
        {
            return;
        }

        // On the server the movement components are checked before searching, because the slow
        // must be removed from them.
        if (WarpartyNetworkBehaviour.isServer == true && entityToRemove.AIBehaviour && entityToRemove.AIBehaviour.MoveBehaviourAstar && ServerAffectedEntities != null && ServerAffectedEntities.Count > 0)
        {
            for (int i = 0; i < ServerAffectedEntities.Count; i++)
            {
                AffectedUnit unit = ServerAffectedEntities[i];
                // Only the first matching entry is handled, and the method returns right after it.
                if (unit.entity == entityToRemove)
                {
                    if (entityToRemove.HasAIBehaviour && entityToRemove.AIBehaviour.MoveBehaviourAstar)
                    {
                        entityToRemove.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(this.gameObject, movementMod);
                    }
                    Destroy(ServerAffectedEntities[i].SpawnedEffect);
                    ServerAffectedEntities.RemoveAt(i);
                    return;
                }
            }
        }

        // Reached on clients, or on the server when the unit was not found in the server list.
        for (int i = 0; i < ClientAffectedEntities.Count; i++)
        {
            AffectedUnit unit = ClientAffectedEntities[i];
            if (unit.entity == entityToRemove)
            {
                Destroy(ClientAffectedEntities[i].SpawnedEffect);
                ClientAffectedEntities.RemoveAt(i);
                return;
            }
        }
    }

    protected override void UpdatePowerWhileActive()
    {
        base.UpdatePowerWhileActive();
        if (WarpartyNetworkBehaviour.isServer == true)
        {
            // Tick trace with the defaults (5 per tick, cap 25, 1 s): ticks deal 5, 10, 15, 20,
            // 25, 25… to each living tracked unit.
            _timer += Time.deltaTime;

            if (_timer >= TimePerTick)
            {
                _timer = 0;
                _damage += DamageIncreasePerTick;
                float damageToApply = Mathf.Min(_damage, MaxDamagePerTick);
                foreach (AffectedUnit unit in ServerAffectedEntities)
                {
                    if (unit.entity.HealthComponent.GetHealth() > 0)
                    {
                        // Villagers take half, so with the defaults they take 2.5, 5, … 12.5.
                        if (unit.entity.UnitEntityType == UnitEntityType.ET_Villager)
                        {
                            unit.entity.HealthComponent.ChangeHealth(-damageToApply / 2, null, EDamageType.DT_Skill);
                        }
                        else
                        {
                            unit.entity.HealthComponent.ChangeHealth(-damageToApply, null, EDamageType.DT_Skill);
                        }
                    }
                }
            }
        }
    }

    protected override void ActivateOnServer(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }
        DeathClawLocation = position;
        // Only a process that is not also a client spawns the skill here. A host spawns it in
        // ActivateOnClients, so it gets one instance when both methods run.
        if (WarpartyNetworkBehaviour.isClient == false)
        {

            GameObject powerGO = Instantiate(DeathClawSkill, position, DeathClawSkill.transform.rotation);
            DeathClawsSkill fireSkill = powerGO.GetComponent<DeathClawsSkill>();
            fireSkill.SetPower(this);
            Destroy(powerGO, ActiveTime);

        }
    }

    protected override void ActivateOnClients(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }
        GameObject powerGO = Instantiate(DeathClawSkill, position, DeathClawSkill.transform.rotation);
        DeathClawsSkill fireSkill = powerGO.GetComponent<DeathClawsSkill>();
        fireSkill.SetPower(this);
        Destroy(powerGO, ActiveTime);
    }

    protected override void DeactivateOnServer()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call DeactivateOnServer on a non-master client");
            return;
        }
        base.DeactivateOnServer();

        // Dead or destroyed units are skipped and keep no slow. Their effect objects are left to
        // DeactivateOnClient, which destroys every effect.
        for (int i = ServerAffectedEntities.Count - 1; i >= 0; i--)
        {
            AffectedUnit affectedUnit = ServerAffectedEntities[i];
            if (affectedUnit.entity != null)
            {
                if (ServerAffectedEntities[i].entity.HealthComponent.GetHealth() > 0)
                {
                    ServerAffectedEntities[i].entity.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(this.gameObject, movementMod);
                    Destroy(ServerAffectedEntities[i].SpawnedEffect);
                }
            }
        }
        _damage = 0;
        ServerAffectedEntities.Clear();
    }

    protected override void DeactivateOnClient()
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call DeactivateOnClient on a non-client");
            return;
        }
        base.DeactivateOnClient();

        for (int i = ClientAffectedEntities.Count - 1; i >= 0; i--)
        {
            // Each effect is destroyed, including those of units that have since died.
            Destroy(ClientAffectedEntities[i].SpawnedEffect);
        }
        ClientAffectedEntities.Clear();
    }

    /// <summary>
    /// A struct, so each list holds its own copy, but both copies point to the same entity and
    /// effect objects.
    /// </summary>
    struct AffectedUnit
    {
        public BaseEntity entity;
        public float prevMovementSpeed;
        public GameObject SpawnedEffect;
    }
}
