/*
 * On the server, listens to its entity's death and despawn events. It spawns oUnitToAddToWarparty
 * at the entity's position for the killer's player when that player has population room for the
 * unit's cost. Convert does the same right away for a converting entity, then cleans up this
 * entity and sets a flag that suppresses the later death and despawn spawns. The despawn handler
 * reuses the killer recorded on death, so a death must come first for a despawn spawn to happen.
 */
using Photon.Pun;
using System;
using UnityEngine;
/// <summary>
/// Used for spawning other units on death.
/// </summary>
public class EntityUnitSpawnComponent : BaseEntityComponent
{
    [Tooltip("What unit should be spawned when this entity dies?")]
    [HeaderAttribute("Spawnunit component settings")]
    [NotNull]
    public Entity_Unit oUnitToAddToWarparty;
    [Tooltip("This unit is converted when it dies")]
    public bool bConvertOnDeath = true;

    public bool bConvertOnDespawn;

    // Bool stating if the unit has been killed by someone converting it. 
    protected bool bKilledByConversion = false;

    protected WarpartyPlayer oKiller;

    /// <summary>
    /// Listeners are registered only on the server, so clients never spawn converted units from
    /// here.
    /// </summary>
    public override void ServerPostOwnershipInit()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call ServerPostOwnershipInit on a non-master client");
            return;
        }
        oEntity.EventOnDeath.AddListener(OnEntityDied);
        oEntity.EventOnDespawn.AddListener(OnEntityDespawn);
    }

    /// <summary>
    /// Records the killer's owner whenever there is a kill source, even if no unit is spawned, so
    /// OnEntityDespawn can use it later.
    /// </summary>
    public void OnEntityDied(BaseEntity source, BaseEntity killSource)
    {
        if (killSource != null)
        {
            oKiller = killSource.GetOwner();
            if (!bKilledByConversion && oKiller != null && oKiller.oPopManager.HasRoomInPopulation(oUnitToAddToWarparty.iUnitcost) && bConvertOnDeath)
            {
                Utility.CreateEntity(transform.position, transform.rotation, oUnitToAddToWarparty, killSource.GetOwner());
            }
        }
    }

    /// <summary>
    /// Needs a killer recorded by OnEntityDied; a despawn without an earlier death spawns nothing.
    /// </summary>
    public void OnEntityDespawn()
    {
        if (bConvertOnDespawn && !bKilledByConversion)
        {
            if (oKiller != null && oKiller.oPopManager.HasRoomInPopulation(oUnitToAddToWarparty.iUnitcost))
            {
                Utility.CreateEntity(transform.position, transform.rotation, oUnitToAddToWarparty, oKiller);
            }
        }
    }

    public void Convert(BaseEntity oConverter)
    {
        if (oUnitToAddToWarparty == null)
        {
            return;
        }

        // The conversion flag is set before cleanup, so any later death or despawn handling skips
        // spawning a second unit.
        if (oConverter != null && oConverter.GetOwner().oPopManager.HasRoomInPopulation(oUnitToAddToWarparty.iUnitcost))
        {
            bKilledByConversion = true;
            Utility.CreateEntity(transform.position, transform.rotation, oUnitToAddToWarparty, oConverter.GetOwner());
            oEntity.CleanupEntity();
        }
    }
}
