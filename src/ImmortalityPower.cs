/*
 * A power that makes the caster's own entities in an area immune to damage and sets the weapon
 * ranges of armed ones to 0. The server keeps each entity's original weapon ranges so
 * DeactivateOnServer can restore them and lift the immunity. Clients attach one effect to
 * buildings and another to other entities. The client effects are destroyed on deactivation.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImmortalityPower : Power
{
    [NotNull]
    public GameObject EffectToSpawnForUnits;
    [NotNull]
    public GameObject EffectToSpawnForBuildings;
    /// <summary>
    /// Cleared at the start of each server activation, not at deactivation.
    /// </summary>
    private List<ImmortalEntity> _entityList = new List<ImmortalEntity>();
    private List<GameObject> _effectObjects = new List<GameObject>();

    protected override void ActivateOnServer(Vector3 position)
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }
        RaycastHit[] hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);
        _entityList.Clear();
        foreach (RaycastHit hit in hits)
        {
            BaseEntity entity = hit.collider.GetComponent<BaseEntity>();
            // The entity must have an owner that matches the caster.
            if (entity && entity.HasOwner && entity.GetOwner() == _owner)
            {
                ImmortalEntity immortalEntity;
                if (entity.HasWeaponComponent)
                {

                    // The ranges are read before they are set to 0 below. Reversing that order
                    // would store 0 and leave the weapon at 0 after deactivation.
                    immortalEntity = new ImmortalEntity
                    {
                        MaximumRange = entity.WeaponComponent.MaximumRange,
                        MinimumRange = entity.WeaponComponent.MinimumRange,
                        entity = entity
                    };
                    entity.WeaponComponent.SetMinimumRange(0);
                    entity.WeaponComponent.SetMaximumRange(0);
                }
                else
                {
                    // Unarmed entities have no ranges stored. Both fields stay at 0 but are never
                    // used for them.
                    immortalEntity = new ImmortalEntity
                    {
                        entity = entity
                    };
                }
                // Set for every matching entity, armed or not.
                entity.HealthComponent.DamageImmune = true;
                _entityList.Add(immortalEntity);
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
        foreach (RaycastHit hit in hits)
        {
            BaseEntity entity = hit.collider.GetComponent<BaseEntity>();
            if (entity && entity.HasOwner && entity.GetOwner() == _owner)
            {
                GameObject effectObject;
                // Buildings get EffectToSpawnForBuildings and all other matching entities get
                // EffectToSpawnForUnits.
                if (entity.HasBuildingComponent)
                {
                    effectObject = Instantiate(EffectToSpawnForBuildings, entity.transform);
                }
                else
                {
                    effectObject = Instantiate(EffectToSpawnForUnits, entity.transform);
                }

                _effectObjects.Add(effectObject);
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
        foreach (ImmortalEntity immortalEntity in _entityList)
        {
            // Entities destroyed while immune are skipped.
            if (immortalEntity == null || immortalEntity.entity == null)
            {
                continue;
            }
            if (immortalEntity.entity.HasWeaponComponent)
            {
                // Restores the values recorded at activation. For example, ranges of 2 and 12 go
                // from 0 back to 2 and 12.
                immortalEntity.entity.WeaponComponent.SetMaximumRange(immortalEntity.MaximumRange);
                immortalEntity.entity.WeaponComponent.SetMinimumRange(immortalEntity.MinimumRange);
            }
            immortalEntity.entity.HealthComponent.DamageImmune = false;
        }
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
            if (gameObject != null)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Holds one entity and its weapon ranges from before activation.
    /// </summary>
    private class ImmortalEntity
    {
        public BaseEntity entity;
        public float MinimumRange;
        public float MaximumRange;
    }
}
