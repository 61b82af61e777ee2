/*
 * Applies a medic's heal each time its action animation fires a notify. Clients rebuild the target
 * from the synced _currentActionTarget and spawn a MedicHealingOrb, initialised with the target,
 * only when the local player can see both medic and target. The server adds fHealthIncreasePerHeal
 * plus the owner's HealerHealingIncrease to a valid target. If the target is no longer valid, it
 * re-picks with FindHealTarget and heals that one, falling back to Sentry when nothing qualifies.
 */
using UnityEngine;

public class EntityAiBehaviourMedic : EntityAiBehaviourHealer
{
    //===================================================================
    // medic-specific AI behaviour
    // treated as a different class from attack units

    public override void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        base.OnAnimationActionNotify(type, currentState, source);

        // On a host both blocks run, and this one first replaces oCurrentTarget with the synced
        // target's component.
        if (WarpartyNetworkBehaviour.isClient && _currentActionTarget != null)
        {
            oCurrentTarget = _currentActionTarget.GetComponent<EntityHealthComponent>();

            bool bCanHeal = !(oCurrentTarget == null || oCurrentTarget.GetHealth() < 0 || oCurrentTarget.GetHealth() >= oCurrentTarget.GetMaxHealth() || !IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) || oCurrentTarget.oEntity.bMarkedForCleanup);

            // A heal under fog of war shows nothing, because the orb also needs the target to be
            // healable.
            bool shouldSeeTarget = bCanHeal && Utility.IsPointVisibleForPlayer(oCurrentTarget.transform.position, oCurrentTarget.Radius, WarpartyPlayer.Local);

            bool shouldSeeOwner = Utility.IsPointVisibleForPlayer(oEntity.transform.position, oEntity.Radius, WarpartyPlayer.Local);

            if (shouldSeeTarget)
            {
                if (shouldSeeOwner)
                {
                    var orb = Instantiate(HealingOrb, oEntity.GetCenterPosition(), HealingOrb.transform.rotation).GetComponent<MedicHealingOrb>();
                    if (orb)
                    {
                        orb.Initialize(oCurrentTarget.oEntity);
                    }
                }
            }
        }

        if (WarpartyNetworkBehaviour.isServer)
        {
            // only server handles the health changes manually, otherwise syncing issues 

            if (oCurrentTarget != null && oCurrentTarget.GetHealth() > 0 && oCurrentTarget.GetHealth() < oCurrentTarget.GetMaxHealth() 
                && IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) && !oCurrentTarget.oEntity.bMarkedForCleanup)
            {
                // Example: fHealthIncreasePerHeal 10 with a HealerHealingIncrease of 2 adds 12
                // health per notify.
                oCurrentTarget.ChangeHealth(fHealthIncreasePerHeal + GetOwner().HealerHealingIncrease, oEntity, EDamageType.DT_None);

            }
            else
            {
                FindHealTarget();
                // Repeats the validity checks on the re-picked target; if it still fails, the
                // medic drops to Sentry without healing this notify.
                if (oCurrentTarget == null || oCurrentTarget.GetHealth() <= 0 || oCurrentTarget.GetHealth() >= oCurrentTarget.GetMaxHealth() || !IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) || oCurrentTarget.oEntity.bMarkedForCleanup)
                {
                    GoToState(EUnitState.state_Sentry);
                    return;
                }

                oCurrentTarget.ChangeHealth(fHealthIncreasePerHeal + GetOwner().HealerHealingIncrease, oEntity, EDamageType.DT_None);
            }

        }
    }

}
