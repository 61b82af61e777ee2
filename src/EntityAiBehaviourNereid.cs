/*
 * Heals like the medic, but each server-side heal also starts a heal-over-time coroutine that adds
 * small ticks afterwards. The client effect is placed at the target's ground position and
 * destroyed after a fixed time rather than being tied to the target. Enemy detection is narrowed
 * to units with a DinoType, while ally scanning matches the base healer. Target validation and the
 * fallback to Sentry follow the same rules as the base heal path.
 */
using System.Collections;
using UnityEngine;

public class EntityAiBehaviourNereid : EntityAiBehaviourHealer
{
    //===================================================================
    // healer AI behaviour with an additional heal over time
    public int AmountOfHealTicks = 3;
    /// <summary>
    /// With the defaults, 3 ticks of 5 health every 0.75 seconds add 15 health over 2.25 seconds
    /// after the direct heal.
    /// </summary>
    public float TimeBetweenTicks = 0.75f;
    public float HealthIncreasePerTick = 5;

    public override void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        base.OnAnimationActionNotify(type, currentState, source);

        // On a host both blocks run; the client block first rebuilds oCurrentTarget from the
        // synced _currentActionTarget.
        if (WarpartyNetworkBehaviour.isClient && _currentActionTarget != null)
        {
            oCurrentTarget = _currentActionTarget.GetComponent<EntityHealthComponent>();

            bool bCanHeal = !(oCurrentTarget == null || oCurrentTarget.GetHealth() < 0 || oCurrentTarget.GetHealth() >= oCurrentTarget.GetMaxHealth() || !IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) || oCurrentTarget.oEntity.bMarkedForCleanup);

            bool shouldSeeTarget = bCanHeal && Utility.IsPointVisibleForPlayer(oCurrentTarget.transform.position, oCurrentTarget.Radius, WarpartyPlayer.Local);

            bool shouldSeeOwner = Utility.IsPointVisibleForPlayer(oEntity.transform.position, oEntity.Radius, WarpartyPlayer.Local);

            if (shouldSeeTarget)
            {
                if (shouldSeeOwner)
                {
                    // The effect is spawned on the target's ground position and removed after 5
                    // seconds; it is not initialised with the target.
                    Destroy(Instantiate(HealingOrb, oCurrentTarget.oEntity.GetGroundPosition(), HealingOrb.transform.rotation), 5f);
                }
            }
        }

        if (WarpartyNetworkBehaviour.isServer)
        {
            // only server handles the health changes manually, otherwise syncing issues 

            if (oCurrentTarget != null && oCurrentTarget.GetHealth() > 0 && oCurrentTarget.GetHealth() < oCurrentTarget.GetMaxHealth() && IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) && !oCurrentTarget.oEntity.bMarkedForCleanup)
            {
                oCurrentTarget.ChangeHealth(fHealthIncreasePerHeal + GetOwner().HealerHealingIncrease, oEntity, EDamageType.DT_None);
                // Each heal starts its own coroutine, so repeated heals overlap and their ticks
                // stack on the same target.
                StartCoroutine(HealOverTimeEffect(oCurrentTarget));
            }
            else
            {
                FindHealTarget();
                if (oCurrentTarget == null || oCurrentTarget.GetHealth() <= 0 || oCurrentTarget.GetHealth() >= oCurrentTarget.GetMaxHealth() || !IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange * 1.2f) || oCurrentTarget.oEntity.bMarkedForCleanup)
                {
                    GoToState(EUnitState.state_Sentry);
                    return;
                }

                oCurrentTarget.ChangeHealth(fHealthIncreasePerHeal + GetOwner().HealerHealingIncrease, oEntity, EDamageType.DT_None);
                StartCoroutine(HealOverTimeEffect(oCurrentTarget));
            }

        }
    }

    /// <summary>
    /// Waits before each tick, so the first tick lands TimeBetweenTicks after the direct heal, and
    /// stops early once the target has been destroyed. The coroutine runs on this component, so it
    /// also ends if the healer's GameObject is destroyed or deactivated.
    /// </summary>
    public IEnumerator HealOverTimeEffect(EntityHealthComponent healTarget)
    {
        for (int i = 0; i < AmountOfHealTicks; i += 1)
        {
            yield return new WaitForSeconds(TimeBetweenTicks);
            if (healTarget)
            {
                healTarget.ChangeHealth(HealthIncreasePerTick, oEntity, EDamageType.DT_None);
            }
            else
            {
                yield break;
            }
        }

        yield break;
    }

    public override void HandleDetection(bool force = false)
    {
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }

        #region Grid scan for enemies and heal targets
        if (force || _LastDetectionTimestamp + _detectionRefreshFrameInterval <= Time.time)
        {
            _LastDetectionTimestamp = Time.time;
            _attackEntities.Clear();
            _healEntities.Clear();
            int iXGrid;

            iXGrid = (int)transform.position.x / 5;
            int iYGrid = (int)transform.position.z / 5;

            GridSystem.FindAllUnitsWithinRange(iXGrid, iYGrid, oEntity, oEntity.ActualVisionRange, ref _attackEntities, ref _healEntities);

            foreach (BaseEntity unit in _attackEntities)
            {
                // Only enemies whose DinoType is not DT_None are offered as targets; the rest of
                // the scan matches the base healer.
                if (unit.DinoType != DinoType.DT_None)
                {
                    SetDetectedUnit(unit.HealthComponent);
                }
            }
            foreach (BaseEntity entity in _healEntities)
            {
                SetDetectedAlly(entity.HealthComponent);
            }

            SetNearestAlly();
            SetNearestTarget();
            #endregion
        }
    }

}
