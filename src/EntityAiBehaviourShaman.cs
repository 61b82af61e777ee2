using UnityEngine.AI;
using UnityEngine;
using Photon;

/// <summary>
/// Healer whose heal also splashes reduced healing onto entities around the main target.
/// </summary>
public class EntityAiBehaviourShaman : EntityAiBehaviourHealer
{
    public float HealingRadius = 8.0f;
    /// <summary>
    /// Fraction of the base heal given to splash targets: with a base heal of 50 and 0.2 each
    /// receives 10 plus the owner bonus.
    /// </summary>
    public float SpreadHealingDeductionPercentage = 0.2f;

    public override void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        base.OnAnimationActionNotify(type, currentState, source);

        // Clients only spawn the visual orb; health changes come from the server.
        if (isClient && _currentActionTarget != null)
        {
            // The 1.2 factor allows 20% slack past fHealingRange, so a target drifting slightly
            // out of range is still healed.
            oCurrentTarget = _currentActionTarget.GetComponent<EntityHealthComponent>();
            bool bCanHeal = !(oCurrentTarget == null ||
                oCurrentTarget.GetHealth() < 0.0f ||
                oCurrentTarget.GetHealth() >= oCurrentTarget.GetMaxHealth() ||
                !IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) ||
                oCurrentTarget.oEntity.bMarkedForCleanup);


            bool isDest = bCanHeal && Utility.IsPointVisibleForPlayer(oCurrentTarget.transform.position, oCurrentTarget.Radius, WarpartyPlayer.Local);
            bool isOrg = Utility.IsPointVisibleForPlayer(oEntity.transform.position, oEntity.Radius, WarpartyPlayer.Local);

            // Only need to instantiate the orb if either the origin or target
            // is visible by us.  Note that this will cause the healing orb
            // to spawn even under the fog of war, but given its particle system
            // already breaks the fog of war currently I did not want to put
            // visibility logic into the orb itself (could be the future,
            // however).  Health should still only update if visible, though,
            // as it is done through events when it actually happens on the server.

            if (isDest)
            {
                // The orb is spawned only when both the shaman and the target are visible to the
                // local player.
                if (isOrg)
                {
                    // Spawn the orb locally. It does not need to be synced across the
                    // network since the server has also spawned one, and manages the
                    // timing for it. MedicHealingOrb will change our healthcomponent
                    // once it reaches its destination.
                    MedicHealingOrb spawnedOrb =
                        Object.Instantiate(HealingOrb, oEntity.GetCenterPosition(), HealingOrb.transform.rotation).GetComponent<MedicHealingOrb>();
                    if (spawnedOrb)
                    {
                        spawnedOrb.Initialize(oCurrentTarget.oEntity);
                    }
                }
            }
        }

        if (isServer)
        {
            if (oCurrentTarget != null &&
                oCurrentTarget.GetHealth() > 0.0f &&
                oCurrentTarget.GetHealth() < oCurrentTarget.GetMaxHealth() &&
                IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) &&
                !oCurrentTarget.oEntity.bMarkedForCleanup)
            {
                // We already have a target, and its still able to be healed!
                HealTargetAndSplash();
            }
            else
            {
                // Current target is dead, full, out of range or being cleaned up, so a new one is
                // picked; with none valid the shaman goes to sentry.
                FindHealTarget();

                if (oCurrentTarget == null ||
                    oCurrentTarget.GetHealth() < 0.0f ||
                    oCurrentTarget.GetHealth() >= oCurrentTarget.GetMaxHealth() ||
                    !IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) ||
                    oCurrentTarget.oEntity.bMarkedForCleanup)
                {
                    GoToState(EUnitState.state_Sentry);
                    return;
                }

                HealTargetAndSplash();
            }
        }
    }

    public void HealTargetAndSplash()
    {
        // Starts the cast 2 units above the target and sweeps down, so units at ground level
        // inside HealingRadius are hit.
        Vector3 origin = oCurrentTarget.transform.position + (Vector3.up * 2.0f);

        RaycastHit[] s = Physics.SphereCastAll(origin, HealingRadius, Vector3.down * 2, Utility.RayCastOnlyEntities);

        foreach (var hit in s)
        {
            BaseEntity oHitEntity = hit.collider.gameObject.GetComponent<BaseEntity>();

            // Every hit entity with health is healed regardless of owner, and the owner's
            // HealerHealingIncrease is added in full to splash targets too.
            if (oHitEntity && oHitEntity.HasHealthComponent)
            {
                // This is our target!
                if(oCurrentTarget.oEntity == oHitEntity)
                {
                    // Only the main target gets the healing increase
                    oCurrentTarget.ChangeHealth((fHealthIncreasePerHeal + GetOwner().HealerHealingIncrease), this.oEntity, EDamageType.DT_None);
                }
                else
                {
                    // Splash healing is deducted base on the percentage
                    oHitEntity.HealthComponent.ChangeHealth(((fHealthIncreasePerHeal * SpreadHealingDeductionPercentage) + GetOwner().HealerHealingIncrease), this.oEntity, EDamageType.DT_None);
                }
                
            }
        }
    }
}
