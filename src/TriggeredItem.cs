/*
 * A trigger volume that sets IsTriggered when entities of configured types enter it, turning it on
 * for the activating types and off for the deactivating types. Subclasses override ToggleTrigger
 * to react to the change. The ownership flags restrict each action either to the local player's
 * entities, when true, or to everyone else's, when false.
 */
using UnityEngine;

// A trigger object that can be toggled on with units of specific types
[RequireComponent(typeof(CapsuleCollider))]
public class TriggeredItem : MonoBehaviour
{
    public bool IsTriggered;

    public bool TriggeredByNearbyUnits;

    [BitMask(typeof (UnitEntityType))]
    public UnitEntityType EntityTypeToActivate;

    [BitMask(typeof(UnitEntityType))]
    public UnitEntityType EntityTypeToDeactivate;

    public bool EntityToActivateMustBePlayerOwned = true;
    public bool EntityToDeactivateMustBePlayerOwned = true;

    private void OnTriggerEnter(Collider other)
    {
        BaseEntity triggerEntity = other.GetComponent<BaseEntity>();
        if (triggerEntity)
        {
            // Activation is checked first, so a type present in both masks only ever activates.
            if (Utility.CompareSourceToBitmask(triggerEntity.UnitEntityType, EntityTypeToActivate))
            {
                // && binds tighter than ||. For example, with the flag false, an entity owned by
                // an AI toggles the trigger on, while one of the local player's does not.
                if(EntityToActivateMustBePlayerOwned && triggerEntity.OwnerIsLocalPlayer() ||
                   !EntityToActivateMustBePlayerOwned && !triggerEntity.OwnerIsLocalPlayer())
                {
                    ToggleTrigger(true);
                }
            }
            else if(Utility.CompareSourceToBitmask(triggerEntity.UnitEntityType, EntityTypeToDeactivate))
            {
                if (EntityToDeactivateMustBePlayerOwned && triggerEntity.OwnerIsLocalPlayer() ||
                    !EntityToDeactivateMustBePlayerOwned && !triggerEntity.OwnerIsLocalPlayer())
                {
                    ToggleTrigger(false);
                }
            }
        }
    }

    /// <summary>
    /// Subclasses call this base method to store the new state.
    /// </summary>
    public virtual void ToggleTrigger(bool state)
    {
        IsTriggered = state;
    }
}
