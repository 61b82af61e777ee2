/*
 * Drives a player-commanded unit on the server through three states (moving, attacking,
 * interacting), turning click, action and interaction commands into pathing orders and target
 * fields. The command handlers set targets and the state, and they issue paths through
 * MoveBehaviourAstar. AiUpdate then runs once per tick to count down timers, keep the unit in
 * range, pick up new targets and return to moving when work ends. Attacks and interactions
 * themselves land only when the animator fires its attack or interaction events into
 * OnAnimationActionNotify. Many steps wait for the animator to be neutral, so orders do not cut
 * into a playing action animation.
 */
using UnityEngine;
using UnityEngine.AI;
using Photon;
using Rewired;

public class EntityAiBehaviourPlayer : EntityAiBehaviour
{
    [Header("Interaction stats")]
    public InteractionStatList oInteractionStatlist;

    // AI stuff
    protected float fInteractTimer = 0.0f;

    [Tooltip("Name of the bone where projectiles originate")]
    public string sProjectileOriginBoneName = "L_Wrist";

    /// <summary>
    /// Health component of the current attack target; HandleInteractionCommand and OnEntityDied
    /// clear it, and AiUpdate swaps in oLastDetectedEntity once it dies or goes missing.
    /// </summary>
    protected EntityHealthComponent oAttackTarget;
    protected EntityInteractComponent oInteractable;

    /// <summary>
    /// Destination of an attack-move. It is Vector3.zero when no attack-move is active, and the
    /// moving state re-issues a path to it until the unit is within 1 unit.
    /// </summary>
    protected Vector3 vAttackMoveTarget = Vector3.zero;
    /// <summary>
    /// Last destination given to pathing or chosen to stand at. The moving state compares it with
    /// vAttackMoveTarget so the same attack-move path is not re-issued every tick.
    /// </summary>
    protected Vector3 vMovetarget = Vector3.zero;

    protected enum EBehaviourState
    {
        state_Interacting,
        state_Attacking,
        state_Moving,
    };

    protected EBehaviourState eBehaviourState;
    protected EBehaviourState ePrevUnitState;
    /// <summary>
    /// Attack cooldown in seconds. It is reset to the weapon's fSpeed and counts down in AiUpdate.
    /// </summary>
    protected float fAttackTimer = 0.0f;

    [HideInInspector]
    public bool bAttackMove = false;
    /// <summary>
    /// Set when a click arrives during an action animation. It is replayed on return to neutral, or
    /// dropped after WarpartySettings.fTimeToRememberCommands seconds.
    /// </summary>
    protected bool bHasClickPending = false;

    public float fMinimumAutoAttackRange = 10.0f;

    protected float fLastCommandTimeStamp = 0.0f;

    protected struct ClickCommandData
    {
        public Vector3 hit;
        public bool bShift;
        public BaseEntity mouseOverEntity;
    }

    /// <summary>
    /// Most recent click. bShift holds the attackMove flag, not a key state, and is passed back as
    /// attackMove on replay.
    /// </summary>
    protected ClickCommandData oLastClickCommandData = new ClickCommandData();

    // ANIMATIONS
    protected AnimatorStateInfo prevAnimatorState;

    // Animator's variables
    protected int animSpeedID = Animator.StringToHash("Speed");
    protected int animAttackID = Animator.StringToHash("Attack");
    protected int animDeathID = Animator.StringToHash("Death");
    protected int animInteractID = Animator.StringToHash("Interact");
    protected int animMoveID = Animator.StringToHash("Move");
    protected int animResurectID = Animator.StringToHash("Resurrect");

    protected float fTimeSinceLastCommand = 0.0f;

    /// <summary>
    /// Null when oUnit is not an Entity_PlayerUnit, because of the as cast.
    /// </summary>
    protected Entity_PlayerUnit oPlayerunit { get { return oUnit as Entity_PlayerUnit; } }

    public override void OnStartServer()
    {
        ChangeBehaviourState(EBehaviourState.state_Moving);
        // Previous and current state start equal, so the first tick sees no change.
        ePrevUnitState = eBehaviourState;
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();
    }

    /// <summary>
    /// Only the action-to-neutral transition replays a pending click. All other animator
    /// transitions are ignored.
    /// </summary>
    public void ChangedAnimStateListener(EntityAnimatorEventHandler.EAnimatorState prevState, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler oComp)
    {
        if( prevState == EntityAnimatorEventHandler.EAnimatorState.EAS_Action && 
            currentState == EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral)
        {
            // A command has been given while we were animating the action, handle it when we go back to neutral!
            if(bHasClickPending)
            {
                HandleClickCommand(oLastClickCommandData.hit, oLastClickCommandData.mouseOverEntity, oLastClickCommandData.bShift, false, false);
            }
        }
    }

    public override void AiUpdate()
    {
        base.AiUpdate();

        // Both timers may go slightly negative; checks treat anything at or below zero as elapsed.
        if (fAttackTimer > 0.0f)
        {
            fAttackTimer -= Time.deltaTime;
        }

        if (fInteractTimer > 0.0f)
        {
            fInteractTimer -= Time.deltaTime;
        }

        if (bHasClickPending && (Time.time - fLastCommandTimeStamp) > WarpartySettings.fTimeToRememberCommands)
        {
            bHasClickPending = false;
        }

        fTimeSinceLastCommand += Time.deltaTime;

        // If unit is dead, dont move or stop anymore
        EntityHealthComponent healthComp = oUnit.GetComponent<EntityHealthComponent>();
        // A dead unit skips all state handling, so its targets and state stay frozen until
        // OnEntityDied resets them.
        if (healthComp.GetHealth() <= 0.0f)
            return;

        // Snapshot taken before this tick's state handling, so ePrevUnitState holds the state the
        // tick began in.
        ePrevUnitState = eBehaviourState;

        if (eBehaviourState == EBehaviourState.state_Interacting)
        {
            // Assure we're in place for the interaction
            if (oInteractable != null && oUnit.DistanceToEntity(oInteractable.oEntity) <= oInteractable.fInteractionRange)
            {
                MoveBehaviourAstar.ClearMoveCommands(false);
                vMovetarget = transform.position;

                if (fInteractTimer <= 0.0f &&
                    oInteractable.IsInteractable(oEntity) &&
                    oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral))
                {
                    return;
                }
            }

            // A missing interactable returns the unit to moving. An interactable that is set but
            // out of range keeps it interacting while pathing continues.
            if (oInteractable == null)
            {
                ChangeBehaviourState(EBehaviourState.state_Moving);
            }
        }
        else if (eBehaviourState == EBehaviourState.state_Attacking)
        {
            if (oAttackTarget != null)
            {
                if (oAttackTarget.GetHealth() > 0.0f)
                {
                    float minrange = this.oEntity.WeaponComponent.MinimumRange;
                    // Uses the weapon's MinimumRange as the reach check. For example, with
                    // MinimumRange 5, a target 4 units away halts movement, while one 6 away only
                    // updates vMovetarget.
                    if (IsWithinDistanceOfEntity(oAttackTarget, minrange))
                    {
                        if (oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral))
                        {
                            MoveBehaviourAstar.ClearMoveCommands(false);
                            vMovetarget = transform.position;
                        }

                        // Resets the cooldown to the weapon speed. The damage itself comes later
                        // from the AEN_Attack animation event via PerformAttack.
                        if (fAttackTimer <= 0.0f && oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral))
                        {
                            fAttackTimer = oUnit.GetComponent<EntityWeaponComponent>().fSpeed;
                        }
                    }
                    else
                    {
                        if (oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral))
                        {
                            // Only records the target's position; no new path is issued here.
                            vMovetarget = oAttackTarget.transform.position;
                        }
                    }
                }
                else
                {
                    // Attack target has died, i need a new one!!!
                    if (oLastDetectedEntity != null)
                    {
                        // Retargets to the last detected entity with a fresh cooldown and stays in
                        // the attacking state.
                        oAttackTarget = oLastDetectedEntity;
                        fAttackTimer = oUnit.GetComponent<EntityWeaponComponent>().fSpeed;
                    }
                    else
                    {
                        // With nothing left to fight, an attack-move resumes its path, but only if
                        // the animator is neutral; otherwise the moving state re-issues it next
                        // tick.
                        if (bAttackMove)
                        {
                            if (oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral))
                            {
                                // Continue the movement since the attack ended
                                MoveBehaviourAstar.HandleMoveCommand(vAttackMoveTarget);
                                vMovetarget = vAttackMoveTarget;
                            }
                        }

                        ChangeBehaviourState(EBehaviourState.state_Moving);
                    }
                }
            }
            else
            {
                // Same fallback as a dead target, used when the target reference itself is null.
                if (oLastDetectedEntity != null)
                {
                    oAttackTarget = oLastDetectedEntity;
                    fAttackTimer = oUnit.WeaponComponent.fSpeed;
                }
                else
                {
                    if (bAttackMove)
                    {
                        if (oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral))
                        {
                            // Continue the movement since the attack ended
                            MoveBehaviourAstar.HandleMoveCommand(vAttackMoveTarget);
                            vMovetarget = vAttackMoveTarget;
                        }
                    }

                    ChangeBehaviourState(EBehaviourState.state_Moving);
                }
            }
        }
        else if (eBehaviourState == EBehaviourState.state_Moving)
        {
            if (bAttackMove)
            {
                if (vMovetarget != vAttackMoveTarget)
                {
                    MoveBehaviourAstar.HandleMoveCommand(vAttackMoveTarget);
                    vMovetarget = vAttackMoveTarget;
                }

                // Within 1 unit of the attack-move point the attack-move ends, and the unit stays
                // in the moving state.
                if (oUnit.DistanceToPoint(vAttackMoveTarget) < 1.0f)
                {
                    bAttackMove = false;
                }
            }
        }
    }

    /// <summary>
    /// Fires the weapon's auto attack along the unit's facing at the current target. It does
    /// nothing without a target and returns true in every case.
    /// </summary>
    public bool PerformAttack()
    {
        if (oAttackTarget != null)
        {
            EntityWeaponComponent weaponcomp = oUnit.GetComponent<EntityWeaponComponent>();
            weaponcomp.PerformAutoAttack(oAttackTarget.oEntity, transform.forward);
        }
        return true;
    }

    /// <summary>
    /// Expects oInteractable to be set. Continuous interactables keep the unit interacting after a
    /// success, while one-shot ones or a failed Interact return it to moving.
    /// </summary>
    public void PerformInteraction()
    {
        if (oInteractable.Interact(oUnit))
        {
            if (!oInteractable.bIsContinuousInteract)
            {
                ChangeBehaviourState(EBehaviourState.state_Moving);
            }
        }
        else
        {
            ChangeBehaviourState(EBehaviourState.state_Moving);
        }
    }

    public override void HandleClickCommand(Vector3 hit, BaseEntity mouseOverEntity, bool attackMove, bool patrolMove, bool isRepairCommand, Vector3? displayPosition = null)
    {
        // Waypoints are cleared before any early return, so even an ignored click drops queued
        // waypoints.
        ClearWayPoints();

        // ANIM_WORKAROUND
        if (oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral) == false)
        {
            return;
        }

        // The click is stored before the death and action checks, so ChangedAnimStateListener
        // replays the latest click.
        oLastClickCommandData.hit = hit;
        oLastClickCommandData.bShift = attackMove;
        oLastClickCommandData.mouseOverEntity = mouseOverEntity;
        fLastCommandTimeStamp = Time.time;

        // Dont do this if we're dead
        if (oUnit.HealthComponent.GetHealth() <= 0.0f)
        {
            return;
        }

        // In the action state, a floating skill that ignores input is cancelled and the click
        // carries on; otherwise the click is only remembered as pending.
        if (oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Action))
        {
            // Special case - abilities with no target offers
            if (oUnit.GetComponent<EntitySkillCollectionComponent>() != null && 
                oUnit.GetComponent<EntitySkillCollectionComponent>().oFloatingSkill != null && 
                oUnit.GetComponent<EntitySkillCollectionComponent>().oFloatingSkill.IsInputIgnored())
            {
                oUnit.GetComponent<EntitySkillCollectionComponent>().CancelSkill();                
            }
            else
            {
                // Remember this command until we're back to neutral state!
                bHasClickPending = true;
                return;
            }
        }

        // Clicking an interactable starts an interaction unless the click is an attack-move.
        if (mouseOverEntity != null && mouseOverEntity.GetComponent<EntityInteractComponent>() != null && !attackMove)
        {
            HandleInteractionCommand(mouseOverEntity.GetComponent<EntityInteractComponent>());
            vMovetarget = mouseOverEntity.transform.position;
            return;
        }

        bAttackMove = attackMove;
        if (attackMove)
        {
            vAttackMoveTarget = hit;
        }
        else
        {
            // A plain move clears the attack-move point so the moving state stops steering toward
            // it.
            vAttackMoveTarget = Vector3.zero;
        }
        HandleMoveCommand(hit);

        return;
    }

    public override void HandleActionCommand( BaseEntity target )
    {
        if (target != null)
        {
            fTimeSinceLastCommand = 0.0f; // Reset timer
            // Replaces the attack target only when it differs. The interaction target is dropped
            // so the unit commits to attacking, and bAttackMove is left untouched.
            if (oAttackTarget != target.HealthComponent && target != null)
            {
                oAttackTarget = target.HealthComponent;
            }

            if (!Utility.IsNullOrDestroyed(oInteractable))
                oInteractable = null;

            ChangeBehaviourState(EBehaviourState.state_Attacking);
        }
    }

    public override void HandleMoveCommand(Vector3 moveTarget, bool clearActionTarget = true)
    {
        // A target of exactly Vector3.zero is ignored. For example, a click at the world origin
        // leaves the path, state and timer unchanged.
        if (moveTarget != default(Vector3))
        {
            fTimeSinceLastCommand = 0.0f; // Reset timer

            if (!Utility.IsNullOrDestroyed(oInteractable))
                oInteractable = null;

            MoveBehaviourAstar.HandleMoveCommand(moveTarget);
            vMovetarget = moveTarget;

            ChangeBehaviourState(EBehaviourState.state_Moving);
        }
    }

    public override void HandleInteractionCommand(EntityInteractComponent targetInteractable)
    {
        fTimeSinceLastCommand = 0.0f; // Reset timer
        oInteractable = targetInteractable;
        // Clearing the attack target keeps the two kinds of orders mutually exclusive.
        oAttackTarget = null;
        MoveBehaviourAstar.HandleMoveCommand(targetInteractable.transform.position);
        vMovetarget = targetInteractable.transform.position;
        ChangeBehaviourState(EBehaviourState.state_Interacting);        
    }

    public void AssistIfIdle(EntityHealthComponent target)
    {
        // Hands a target to the unit only while it is attack-moving, in the moving state, and has
        // not detected an enemy of its own.
        if (bAttackMove && eBehaviourState == EBehaviourState.state_Moving)
        {
            if(oLastDetectedEntity == null)
            {
                SetLastDetectedEntity(target);
                oAttackTarget = target;
                ChangeBehaviourState(EBehaviourState.state_Attacking);
            }
        }        
    }

    public void OnDamage(EntityWeaponComponent source, float iAmount, EDamageType damagetype)
    {
        if (eBehaviourState == EBehaviourState.state_Attacking || damagetype == EDamageType.DT_Passive)
            return;
    }

    public override void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        // Animation events act only on the server, and each event applies only when the unit is in
        // the matching state.
        if (!WarpartyNetworkBehaviour.isServer)
            return;

        switch (type)
        {
            case EntityAnimatorEventHandler.AnimatorEventNotifyType.AEN_Attack:
                if (eBehaviourState == EBehaviourState.state_Attacking)
                {
                    PerformAttack();
                }
                break;
            case EntityAnimatorEventHandler.AnimatorEventNotifyType.AEN_Action:

                break;
            case EntityAnimatorEventHandler.AnimatorEventNotifyType.AEN_Interaction:
                if (eBehaviourState == EBehaviourState.state_Interacting)
                {
                    PerformInteraction();
                }
                break;
        }
    }

    public override void OnEntityDied(BaseEntity source, BaseEntity killSource)
    {
        base.OnEntityDied(source, killSource);

        // Death resets every command field, so a resurrected unit starts idle in the moving state
        // with no targets.
        ChangeBehaviourState(EBehaviourState.state_Moving);
        oAttackTarget = null;
        oInteractable = null;
        bAttackMove = false;
        vAttackMoveTarget = Vector3.zero;
        SetLastDetectedEntity(null);
    }

    /// <summary>
    /// Only assigns the state. ePrevUnitState is updated at the start of each AiUpdate, not here.
    /// </summary>
    private void ChangeBehaviourState(EBehaviourState newState)
    {
        eBehaviourState = newState;
    }

    private void SetLastDetectedEntity(EntityHealthComponent newLastDetectedEntity)
    {
        oLastDetectedEntity = newLastDetectedEntity;
    }
}
