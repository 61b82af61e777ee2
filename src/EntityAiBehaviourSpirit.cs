using UnityEngine;
using UnityEngine.AI;
using Photon;

/// <summary>
/// Periodically heals the first wounded, living unit of its owner within fHealingRange.
/// </summary>
public class EntityAiBehaviourSpirit : EntityAiBehaviour
{
    // Public
    public float fHealingRange;
    public float fTimeBetweenHeals;
    public int iAnimationActionID;
    public bool bHealingIsPercentageMaxhealth;
    public float fHealingAmount;
    public FXDescription oHealingFx;

    // Private
    protected float fTimer;
    protected EntityHealthComponent oHealingTarget;

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();
    }

    public override void AiUpdate()
    {
        base.AiUpdate();

        // SETUP NEXT HEAL
        if(fTimer < fTimeBetweenHeals)
        {
            fTimer += Time.deltaTime;
            if(fTimer >= fTimeBetweenHeals)
            {
                // Find new target to heal
                oHealingTarget = FindHealingTarget();

                if(oHealingTarget != null)
                {
                    transform.LookAt(oHealingTarget.transform.position);
                    // The heal lands on the animation's action event, which restarts the timer.
                    // Forced past the animator's swap delay, as it is asked once per timer run.
                    oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Interacting, iAnimationActionID, true);
                }
                else
                {
                    fTimer = 0;
                }
            }
        }
    }

    public EntityHealthComponent FindHealingTarget()
    {
        EntityHealthComponent healingTarget =
            LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(GetOwner()).Find(e =>
            {
                // Find returns the first match in list order, not the nearest or most wounded
                // unit.
                return e != null && e.DistanceToEntity(oUnit) < fHealingRange && e.GetHealth() > 0 && e.GetMaxHealth() > e.GetHealth();
            });

        if (healingTarget != null)
        {
            return healingTarget;
        }

        return null;
    }

    public override void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        // The target is searched again at the notify because the one chosen earlier may have
        // healed or moved away.
        oHealingTarget = FindHealingTarget();
        if (oHealingTarget != null)
        {
            // HEAL HIM
            oHealingTarget.ChangeHealth(bHealingIsPercentageMaxhealth ? oHealingTarget.GetMaxHealth() * fHealingAmount : fHealingAmount, oUnit, EDamageType.DT_Passive);

            FXManager.Instance.AttachParticleSystemOnAllClients(oHealingFx, oHealingTarget.transform, Vector3.zero, Quaternion.identity);
            oHealingTarget = null;
        }

        // Back to neutral so the heal animation plays once per timer run, not on a loop.
        oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral, 0, true);
        fTimer = 0;
    }
}
