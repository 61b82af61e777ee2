/*
 * Raises ProductionSpeedIncrease on allied buildings and rebuildables inside PowerRange for the
 * length of a cast and removes it on deactivation. ActivateOnServer and ActivateOnClients each
 * find targets with the same sphere cast and split the work by role, so each building gains the
 * increase once per instance. EmpoweredBuildings holds what must be undone: the client side fills
 * it on client instances, and the server side fills it only on server-only instances.
 * DeactivateOnClient or DeactivateOnServer then subtracts the increase and clears the list.
 */
using UnityEngine;
using System.Collections.Generic;


public class RallyPower : Power
{
    /// <summary>
    /// Spawned as a child of each empowered building on clients and destroyed on deactivation.
    /// </summary>
    [NotNull] public GameObject EffectToSpawn;

    /// <summary>
    /// Added to ProductionSpeedIncrease; for example, a building at 0 goes to 0.5 during the cast
    /// and back to 0 afterwards.
    /// </summary>
    [SerializeField] public float EfficiencyIncrease = 0.5f;

    private List<AffectedBuildings> EmpoweredBuildings  = new List<AffectedBuildings>();

    /// <summary>
    /// Pairs a building's collection with its effect object; FxObject stays null for records made
    /// on a server-only instance.
    /// </summary>
    private class AffectedBuildings
    {
        public EntityConstructionAbilityCollectionComponent collection;
        public GameObject FxObject;
    }

    /// <summary>
    /// The host applies the speed increase; a host without a client role also records the
    /// buildings so they can be reset on deactivation.
    /// </summary>
    protected override void ActivateOnServer(Vector3 position)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ActivateOnServer on a non-master client");
            return;
        }

        base.ActivateOnServer(position);

        var hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);

        foreach (var hit in hits)
        {
            var collection = hit.collider.GetComponent<EntityConstructionAbilityCollectionComponent>();
            
            // Because && binds tighter than ||, a hit is kept only if it has a collection, is a
            // building or rebuildable, and is allied with the owner.
            if (!collection || !collection.oEntity.HasBuildingComponent && !collection.oEntity.HasRebuildableComponent || !collection.oEntity.IsAllied(_owner))
            {
                continue;
            }

            collection.ProductionSpeedIncrease += EfficiencyIncrease;

            // A host with a client role records the building in ActivateOnClients, so each
            // building is subtracted once on deactivation.
            if (!isClient)
            {
                EmpoweredBuildings.Add(new AffectedBuildings
                {
                    collection = collection
                });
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

        base.ActivateOnClients(position);

        var hits = Physics.SphereCastAll(position, PowerRange, Vector3.down, Mathf.Infinity, Utility.RayCastOnlyEntities);

        foreach (var hit in hits)
        {
            var collection = hit.collider.GetComponent<EntityConstructionAbilityCollectionComponent>();
            
            if (!collection || !collection.oEntity.HasBuildingComponent && !collection.oEntity.HasRebuildableComponent || !collection.oEntity.IsAllied(_owner))
            {
                continue;
            }

            var fxObject = Instantiate(EffectToSpawn, collection.transform);
            // Raises the effect 0.2 units above the building's origin.
            fxObject.transform.position += new Vector3(0, 0.2f, 0);
            
            // A host already added the increase in ActivateOnServer.
            if (!isServer)
                collection.ProductionSpeedIncrease += EfficiencyIncrease;

            EmpoweredBuildings.Add(new AffectedBuildings
            {
                collection = collection,
                FxObject = fxObject
            });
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
        
        if (EmpoweredBuildings.Count > 0)
        {
            foreach (var affectedUnit in EmpoweredBuildings)
            {
                // Subtracts only this cast's increase, so other stacked increases remain.
                affectedUnit.collection.ProductionSpeedIncrease -= EfficiencyIncrease;
                Destroy(affectedUnit.FxObject);
            }

            EmpoweredBuildings.Clear();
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

        // On a host, the client role subtracts in DeactivateOnClient, so this branch only runs on
        // a server-only instance.
        if (!isClient && EmpoweredBuildings.Count > 0)
        {
            foreach (var affectedUnit in EmpoweredBuildings)
            {
                // Buildings destroyed during the cast are skipped.
                if (affectedUnit.collection)
                {
                    affectedUnit.collection.ProductionSpeedIncrease -= EfficiencyIncrease;
                }
            }

            EmpoweredBuildings.Clear();
        }
    }
}
