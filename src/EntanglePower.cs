/*
 * A slowing power that places a server-side EntangleSkill area, which reports enemy units through
 * AddUnitToEffect and RemoveUnitFromEffect. Each tracked unit gets a SET-type move-speed modifier
 * that is removed when it leaves or when the power ends. Clients only spawn a visual that destroys
 * itself after ActiveTime, so no client deactivation override is needed.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntanglePower : Power
{
    [NotNull]
    public GameObject EffectToSpawnOnServer;
    [NotNull]
    public GameObject EffectToSpawn;
    [SerializeField] public float MovementSpeedReduction = 2;
    private EntityMoveBehaviourAstar.MoveSpeedModifierDescription movementMod;
    private List<EntangledEntity> ServerAffectedEntities = new List<EntangledEntity>();

    public void AddUnitToEffect(BaseEntity entityToAdd)
    {
        // The modifier is rebuilt on every add. Its type is SET with the value
        // MovementSpeedReduction, which is 2 by default, unlike the ADD modifiers used elsewhere.
        movementMod = new EntityMoveBehaviourAstar.MoveSpeedModifierDescription()
        {
            modIdentifier = "EntanglePower",
            modPriority = 7,
            modValue = MovementSpeedReduction,
            modType = EntityMoveBehaviourAstar.MoveSpeedModifierDescription.ModifierType.SET
        };

        // Units must have an owner and not be allied with the caster. Units without an owner are
        // never slowed.
        if (entityToAdd != null && entityToAdd.HasOwner == true && entityToAdd.IsAllied(_owner) == false)
        {
            entityToAdd.AIBehaviour.MoveBehaviourAstar.AddMoveSpeedModifier(this.gameObject, movementMod);
            // The second value is always 0 here.
            ServerAffectedEntities.Add(new EntangledEntity(entityToAdd, 0));
        }
    }

    public void RemoveUnitFromEffect(BaseEntity entityToRemove)
    {
        for (int i = 0; i < ServerAffectedEntities.Count; i++)
        {
            // Matching is by reference. Only the first matching entry is removed.
            if (ServerAffectedEntities[i].Entity == entityToRemove)
            {
                // A destroyed entity can still match its stored reference, so the components are
                // checked before the modifier is removed. The entry is dropped either way.
                if (entityToRemove && entityToRemove.AIBehaviour && entityToRemove.AIBehaviour.MoveBehaviourAstar)
                {
                    entityToRemove.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(this.gameObject, movementMod);
                }
                ServerAffectedEntities.RemoveAt(i);
                return;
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

        GameObject powerGO = Instantiate(EffectToSpawnOnServer, position, EffectToSpawnOnServer.transform.rotation);
        EntangleSkill skill = powerGO.GetComponent<EntangleSkill>();
        skill.SetPower(this);
        // The skill object is destroyed after ActiveTime, so it stops reporting units when the
        // power's active time runs out.
        Destroy(powerGO, ActiveTime);
    }

    protected override void ActivateOnClients(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnClients on a non-client");
            return;
        }

        // The visual is timed to ActiveTime and so lasts as long as the skill object on the
        // server.
        Destroy(Instantiate(EffectToSpawn, position, EffectToSpawn.transform.rotation), ActiveTime);
    }

    protected override void DeactivateOnServer()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call DeactivateOnServer on a non-master client");
            return;
        }
        base.DeactivateOnServer();

        for (int i = ServerAffectedEntities.Count - 1; i >= 0; i--)
        {
            // Going backwards keeps indices valid while entries are removed. Entities destroyed
            // inside the area (they get no OnTriggerExit) are passed over.
            if (ServerAffectedEntities[i].Entity)
            {
                BaseEntity affected = ServerAffectedEntities[i].Entity;
                if (affected.AIBehaviour && affected.AIBehaviour.MoveBehaviourAstar)
                {
                    affected.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(this.gameObject, movementMod);
                }
            }
            ServerAffectedEntities.RemoveAt(i);
        }
    }

    /// <summary>
    /// A class rather than a struct, so entries are held by reference in the list.
    /// </summary>
    public class EntangledEntity
    {
        public BaseEntity Entity;
        public float SpeedDeduction;

        public EntangledEntity(BaseEntity entity, float speedDeduction)
        {
            Entity = entity;
            SpeedDeduction = speedDeduction;
        }
    }
}
