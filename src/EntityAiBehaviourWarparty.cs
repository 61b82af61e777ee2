/*
 * Drives player-owned units: a server-side state machine switches between action, follow, sentry
 * and hold each AI tick, fed by a queue of sequence commands (moves, attack-moves, patrols,
 * follows and attacks) built from clicks. AiUpdate runs only on the server. It first consumes the
 * head of AttackSequenceTargets through HandleAttackSequence, may then divert into a return to the
 * last defensive anchor, and finally dispatches on eCurrentState. All point movement goes through
 * HandleMoveCommand, which snaps to the navmesh, caches the last input and output pair, and hands
 * the result to MoveBehaviourAstar. Update runs locally each frame and turns the current action
 * target into attack animations, whose notify calls PerformAction to spawn projectiles or apply
 * auto attacks.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using Vector3 = UnityEngine.Vector3;

public class EntityAiBehaviourWarparty : EntityAiBehaviour
{
    /// <summary>
    /// World-unit threshold HandleReturnState uses to decide the unit is back at vSentryPosition.
    /// </summary>
    protected const float targetReachedValidationDistance = 0.1f;

    #region Globals

    /// <summary>
    /// Set when an action command lands or an attack starts in range. HandleStateAction consumes it
    /// once, turning AttackMove back on after the last target is gone.
    /// </summary>
    protected bool _hadTarget = false;

    /// <summary>
    /// Backing field for ActionTarget; the setter keeps ActionTargetObject in step with it.
    /// </summary>
    protected BaseEntity _actionTarget;

    /// <summary>
    /// The object replicated through the Photon stream; setting it also refreshes
    /// ActionTargetBaseEntity.
    /// </summary>
    private GameObject _actionTargetObject;

    /// <summary>
    /// Radius used on arrival at a patrol or waypoint destination to find nearby units whose head
    /// command shares that destination.
    /// </summary>
    private float _maxDistanceFromEntityToMoveToNext = 15f;
    #endregion
    
    #region Public properties
    protected Transform _actionTargetTransform;

    [HideInInspector] public bool AiIsAttacking = false; //Used in animation controller to determine if should show ready to attack animation

    /// <summary>
    /// AiUpdate has handlers only for Action, Follow and Sentry. Hold has an empty case, and Patrol
    /// falls to the default, so neither does anything there.
    /// </summary>
    protected enum EUnitState
    {
        state_Action,
        state_Follow,
        state_Sentry,
        state_Patrol,
        state_Hold
    }

    protected EUnitState eCurrentState = EUnitState.state_Sentry;
    protected float LOOKAT_ROTATION_SPEED = 1f;

    protected float ActionTimer = 0;
    /// <summary>
    /// RotateTowards accumulates Time.deltaTime into _attackDelayTimer until it passes this many
    /// seconds before the first attack animation. Once passed, it stays passed until
    /// HandleClickCommand resets the timer to zero.
    /// </summary>
    private float _attackDelay = 0.3f;
    private float _attackDelayTimer;

    /// <summary>
    /// When true, detection uses the attack-move range reduction, HandleStateSentry engages even
    /// while moving, and OnDamage does not retaliate.
    /// </summary>
    public bool AttackMove = false;

    public bool IsPatrolMove = false;

    /// <summary>
    /// Hysteresis flag: an attack starts only within the weapon's MinimumRange, but once attacking
    /// the unit keeps attacking out to MaximumRange.
    /// </summary>
    protected bool _wasAttacking = false;

    /// <summary>
    /// Set while moving so that the first still frame with an enemy target plays the attack
    /// animation at once, bypassing the attack delay.
    /// </summary>
    private bool _wasMoving;

    /// <summary>
    /// Position the sentry state holds. It is zeroed on entering Follow, and HandleReturnState
    /// compares the unit's position against it.
    /// </summary>
    public Vector3 vSentryPosition = Vector3.zero;

    public Vector3 AttackCommandLocation;

    /// <summary>
    /// Reset to false at the start of every HandleAttackSequence and set again by the patrol,
    /// attack-move and attack handlers. It lets HandleStateAction chase a target even in Passive
    /// stance.
    /// </summary>
    protected bool _isManualAttack = false;

    /// <summary>
    /// Last seen position of a followed ally, so HandleFollowMovement re-paths only when the ally
    /// has moved.
    /// </summary>
    protected Vector3 _lastTargetPosition;

    /// <summary>
    /// Together with the output field, caches the last raw move target and its navmesh-snapped
    /// result, so a repeated identical target skips the navmesh query.
    /// </summary>
    private Vector3? _lastMoveCommandPositionInput;

    private Vector3? _lastMoveCommandPositionOutput;

    /// <summary>
    /// Once set, AiUpdate keeps calling HandleReturnState whatever the distance, until the unit
    /// reaches vSentryPosition.
    /// </summary>
    protected bool _isReturning = false;

    /// <summary>
    /// Anchor for the Defensive leash. AiUpdate returns the unit here when it strays farther than
    /// DefensiveReturnDistance.
    /// </summary>
    protected Vector3 _lastDefensiveMovePosition = Vector3.zero;

    protected bool _hasHandledAttackMove = false;
    
    /// <summary>
    /// Handles how close each unit in the warparty should stay from the hosts player unit
    /// </summary>
    [Header("General")]
    public float followDistance = 5f;

    /// <summary>
    /// Range that the entity can be moved in the Warparty camera mode
    /// </summary>
    public float commandRange = 25f;

    /// <summary>
    /// determines how often to perform separation checks.
    /// </summary>
    [Header("Avoidance")]
    public float fSpreadCheckInterval = 0.3f;

    /// <summary>
    /// Determines the max distance we can travel due to the separation check
    /// </summary>
    public float fMaxDistanceToPositionOnSpread = 3f;
    
    /// <summary>
    /// Navmesh sampling radius that determines how close to the desired position the unit should be on the navmesh
    /// </summary>
    [Header("Navmesh")]
    public float navmeshSampleRadius = 3f;
    /// <summary>
    /// Navmesh sampling multiplier, this determines how many times we can multiply the navmeshSampleRadius when sampling the desired position
    /// </summary>
    public int maxAmountOfSamples = 5;
	
    /// <summary>
    /// Determines the max distance the entity will automatically charge towards when aggro'd
    /// </summary>
    [Header("Senses")]
    public float visionRange = 15f;

    /// <summary>
    /// Determines the max distance the entity will be aggro'd from damage
    /// </summary>
    public float hearingRange = 10f;

    /// <summary>
    /// The width of the entities vision cone, this will be doubled to make the cone.
    /// </summary>
    public float visionAngleDegrees = 45f;
    #endregion

    #region Public and Protected Methods

    /// <summary>
    /// The base data is written first and the action target object after it, so the reading side
    /// receives in the same order. On clients only ActionTargetObject is set from the stream, not
    /// ActionTarget.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        
        if (stream.IsWriting)
        {
            stream.SendNext(ActionTargetObject);
        }

        if (stream.IsReading)
        {
            ActionTargetObject = (GameObject)stream.ReceiveNext();
        }
    }

    [HideInInspector]
    public BaseEntity ActionTarget
    {
        get { return _actionTarget; }
        set
        {
            // An equal assignment returns early, so reassigning the same target does not touch
            // ActionTargetObject.
            if (_actionTarget == value)
            {
                return;
            }

            _actionTarget = value;
            if (_actionTarget != null)
            {
                ActionTargetObject = _actionTarget.gameObject;
            }
            else
            {
                ActionTargetObject = null;
            }
        }
    }
    
    /// <summary>
    /// Filled from the BaseEntity component of ActionTargetObject, so on clients it follows the
    /// replicated object rather than ActionTarget.
    /// </summary>
    public BaseEntity ActionTargetBaseEntity { get; set; }

    protected GameObject ActionTargetObject
    {
        get { return _actionTargetObject; }
        set
        {
            _actionTargetObject = value;
            // Only a non-null object updates ActionTargetBaseEntity; assigning null leaves that
            // property as it was.
            if (value != null)
                ActionTargetBaseEntity = value.GetComponent<BaseEntity>();
        }
    }

    /// <summary>
    /// Moving the defensive anchor to the current position means a stance change cannot trigger an
    /// immediate return to an older anchor.
    /// </summary>
    public override void SetAttackState(UnitAttackState state)
    {
        base.SetAttackState(state);
        _lastDefensiveMovePosition = transform.position;
    }

    /// <summary>
    /// Damage retaliation is wired only on the server, where OnDamage can drive the state machine.
    /// </summary>
    public override void ServerPostOwnershipInit()
    {      
        base.ServerPostOwnershipInit();
        
        oEntity.HealthComponent.EventOnTakeDamage.AddListener(OnDamage);
    }
    
    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();
    }
    
    public virtual void ClearedMoveCommand()
    {
        // if we exit with a move command still left on the sequence, the move position didn't finish, so don't remove it.
        if (AttackSequenceTargets.Count > 0)
        {
            // A patrol, or a follow of an allied target, stays at the head of the queue; the early
            // return also leaves vSentryPosition unchanged.
            if (AttackSequenceTargets[0].IsPatrolMove || (AttackSequenceTargets[0].Target != null && AttackSequenceTargets[0].Target.IsAllied(oEntity)))
                return;
            
            RemoveFromSequence(0);
        }
        vSentryPosition = transform.position;
    }

    /// <summary>
    /// Returns the live list itself, so callers that change it change this unit's queue.
    /// </summary>
    public List<SequenceCommands> GetAttackSequence()
    {
        return AttackSequenceTargets;
    }

    public void SetAttackSequence(List<SequenceCommands> sequence)
    {
        AttackSequenceTargets = sequence;
    }

    public BaseEntity GetActionTarget()
    {
        return ActionTarget;
    }

    public void SetActionTarget(BaseEntity target)
    {
        ActionTarget = target;
    }

    public EntityHealthComponent GetLastDetectedEntity()
    {
        return oLastDetectedEntity;
    }

    public void SetLastDetectedEntity(EntityHealthComponent target)
    {
        oLastDetectedEntity = target;
    }

    public override void CmdStopCommand()
    {
        // Sends the stop request over the network; PUNCmdStopCommand then broadcasts the stop to
        // everyone before stopping locally.
        Command("PUNCmdStopCommand");
    }

    [PunRPC]
    public override void PUNCmdStopCommand()
    {
        RpcStopCommand();
        StopCommand();
    }

    /// <summary>
    /// HandleMoveCommand runs first, which clears ActionTarget, snaps the current position and
    /// enters Sentry. The queue is then cleared (unless locked), and the remaining targets and
    /// state are reset.
    /// </summary>
    public override void StopCommand()
    {
        _lastDefensiveMovePosition = transform.position;
        vSentryPosition = transform.position;
        HandleMoveCommand(vSentryPosition);
        ClearSequence();
        AttackCommandLocation = transform.position;
        ActionTarget = null;
        oLastDetectedEntity = null;
        GoToState(EUnitState.state_Sentry);
    }

    public override void RpcStopCommand()
    {
        RPC("PUNRpcStopCommand");
    }

    [PunRPC]
    public override void PUNRpcStopCommand()
    {
        StopCommand();
    }

    public virtual void ClearSequence()
    {
        // A locked sequence cannot be cleared here; RemoveFromSequence unlocks it once the queue
        // empties.
        if (LockAttackSequence)
            return;

        AttackSequenceTargets.Clear();
    }

    public virtual void AddToSequence(Vector3 pos, bool isAttack, bool isPatrol, bool isRepair, Vector3 displayPosition)
    {
        if (LockAttackSequence)
            return;

        // The queue holds at most 20 commands: with 20 already queued, a new one is rejected and
        // an alert is shown instead.
        if (AttackSequenceTargets.Count >= 20)
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.TooManySequenceCommands);
        else
            AttackSequenceTargets.Add(new SequenceCommands
            {
                Position = pos,
                PatrolPositions = new List<Vector3> {pos},
                IsPatrolMove = isPatrol,
                IsAttackMove = isAttack,
                IsRepairCommand = isRepair,
                DisplayPosition = displayPosition
            });
    }

    /// <summary>
    /// Target commands leave Position at its default of zero, so HandleAttackSequence routes them
    /// by Target alone.
    /// </summary>
    public virtual void AddToSequence(BaseEntity target, bool isAttack, bool isPatrol, bool isRepair, Vector3 displayPosition)
    {
        if (LockAttackSequence)
            return;

        if (AttackSequenceTargets.Count() >= 20)
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.TooManySequenceCommands);
        else
            AttackSequenceTargets.Add(new SequenceCommands
            {
                Target = target,
                IsPatrolMove = isPatrol,
                IsAttackMove = isAttack,
                IsRepairCommand = isRepair,
            });
    }

    /// <summary>
    /// Removes one queued command, unlocks the queue when it becomes empty, and mirrors the removal
    /// to the owning client. An index past the end removes nothing but is still mirrored. An
    /// already empty list returns before any mirroring.
    /// </summary>
    public virtual void RemoveFromSequence(int index)
    {
        if (AttackSequenceTargets.Count == 0)
        {
            LockAttackSequence = false;
            return;
        }

        if (index < AttackSequenceTargets.Count)
            AttackSequenceTargets.RemoveAt(index);

        if (AttackSequenceTargets.Count == 0)
            LockAttackSequence = false;

        // Local and AI owners share this list directly, so only a remote human owner needs the
        // targeted RPC.
        if (GetOwner().isLocalPlayer || GetOwner().GetComponent<AIPlayer>())
            return;
        
        TargetRemoveFromSequence(GetOwner(), index);
    }

    public void TargetRemoveFromSequence(WarpartyPlayer targetPlayer, int idx)
    {
        TargetRPC("PUNTargetRemoveFromSequence", targetPlayer, idx);
    }

    [PunRPC]
    public void PUNTargetRemoveFromSequence(int idx)
    {
        if (AttackSequenceTargets.Count == 0)
            return;

        if (idx < AttackSequenceTargets.Count)
            AttackSequenceTargets.RemoveAt(idx);

        if (AttackSequenceTargets.Count == 0)
            LockAttackSequence = false;
    }

    /// <summary>
    /// Walks the patrol loop: with a click at P and the unit at S, the list [P] becomes [P, S] and
    /// the unit moves to P. Within 0.5 units of P, nearby units whose head patrol targets P rotate
    /// their list to [S, P]. A warparty unit with more than one queued command instead drops its
    /// patrol. The scan can include this unit itself.
    /// </summary>
    protected virtual void HandlePatrolMovement(SequenceCommands current)
    {
        IsPatrolMove = true;
        _isManualAttack = true;
        
        // A live target or detected unit takes precedence; the patrol flags are already set, so
        // the patrol resumes once combat ends.
        if (ActionTarget != null || oLastDetectedEntity != null)
            return;

        if (current.PatrolPositions == null || current.PatrolPositions.Count == 0)
            return;
        
        if (current.PatrolPositions.Count == 1)
            current.PatrolPositions.Add(transform.position);
        
        _isReturning = false;
        AttackCommandLocation = current.PatrolPositions[0];
        AttackMove = true;
        HandleMoveCommand(AttackCommandLocation);
        _hasHandledAttackMove = false;
        _lastDefensiveMovePosition = AttackCommandLocation;
        
        if (Vector3.Distance(current.PatrolPositions[0], transform.position) < 0.5f)
        {
            Vector3 destination = current.PatrolPositions[0];
            foreach (var unit in LevelCollectionManager.Instance.aAllEntityUnits)
            {
                if (unit && unit.HasAIBehaviour && unit.AIBehaviour.AttackSequenceTargets.Count > 0 && Vector3.Distance(unit.transform.position, transform.position) < _maxDistanceFromEntityToMoveToNext)
                {
                    List<SequenceCommands> seqCommands = unit.AIBehaviour.AttackSequenceTargets;
                    if (seqCommands.Count > 0 && seqCommands[0] != null)
                    {
                        SequenceCommands tempCurrent = seqCommands[0];
                        // Points are compared with Vector3 equality, so only units sharing exactly
                        // the same patrol point are advanced.
                        if (tempCurrent != null && tempCurrent.IsPatrolMove && tempCurrent.PatrolPositions.Count > 0 && tempCurrent.PatrolPositions[0] == destination)
                        {
                            EntityAiBehaviourWarparty temp = unit.WarpartyBehaviour;
                            if (unit.HasWarpartyBehaviour && temp.AttackSequenceTargets.Count > 1)
                                temp.RemoveFromSequence(0);
                            else
                            {
                                tempCurrent.PatrolPositions.Add(tempCurrent.PatrolPositions[0]);
                                tempCurrent.PatrolPositions.RemoveAt(0);
                            }
                        }
                    }
                }
            }

            _isReturning = false;
        }
    }
    
    protected virtual void HandleFollowMovement(SequenceCommands current)
    {
        // Buildings are not followed. The command becomes a move to the point on the building's
        // radius facing the unit; for example, a unit at (10,0,0) and a building at the origin
        // with radius 3 give (3,0,0). Clearing Target lets HandleMove pick the command up next
        // tick.
        if (current.Target.HasBuildingComponent)
        {
            var targetPosition = current.Target.transform.position;
            var direction = (transform.position - current.Target.transform.position).normalized;
            var radius = current.Target.Radius;
            var newPosition = direction * radius;
            newPosition += targetPosition;
            current.Position = newPosition;
            current.Target = null;
            
            return;
        }
        // Any change in the ally's position, however small, issues a new move command.
        if (_lastTargetPosition != current.Target.transform.position)
        {
            _lastTargetPosition = current.Target.transform.position;
            HandleMoveCommand(current.Target.transform.position);
            _lastDefensiveMovePosition = _lastTargetPosition;
        }
    }
    
    protected virtual void HandleAttackMovement(SequenceCommands current)
    {
        // Tourist mode in a cheat-enabled build keeps the unit neutral in sentry instead of
        // carrying out the command.
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            eCurrentState = EUnitState.state_Sentry;
            return;
        }
        
        _isManualAttack = true;
        AttackCommandLocation = current.Position;
        AttackMove = current.IsAttackMove;

        // With a target present, the unit fights instead of advancing to the waypoint.
        if (ActionTarget == null)
            HandleWayPointCommand();

        _hasHandledAttackMove = false;
        _lastDefensiveMovePosition = AttackCommandLocation;
        _isReturning = false;
        // SetAttackState runs last and moves _lastDefensiveMovePosition to the unit's current
        // position, replacing the command location set just above.
        SetAttackState(UnitAttackState.Aggressive);
    }
    
    /// <summary>
    /// Plain move: HandleWayPointCommand walks to the head position and pops it on arrival.
    /// </summary>
    protected virtual void HandleMove(SequenceCommands current)
    {
        _hasHandledAttackMove = false;
        AttackMove = current.IsAttackMove;
        AttackCommandLocation = current.Position;
        HandleWayPointCommand();
        _lastDefensiveMovePosition = AttackCommandLocation;
        _isReturning = false;
    }

    protected virtual void HandleAttack(SequenceCommands current)
    {
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            eCurrentState = EUnitState.state_Sentry;
            return;
        }
        
        _isManualAttack = true;
        _hasHandledAttackMove = false;
        AttackMove = current.IsAttackMove;
        // AttackCommandLocation tracks the target's current position on every tick while this
        // command is at the head.
        AttackCommandLocation = current.Target.transform.position;
        HandleActionCommand(current.Target);
        _lastDefensiveMovePosition = AttackCommandLocation;
    }
    
    /// <summary>
    /// Called each server tick. Only the head command is handled, and branch order matters: patrols
    /// come first, allied targets become follows, and attack-moves need a position with no target.
    /// Vector3.zero means no position, so a command whose only data is a position at the world
    /// origin falls through and is removed.
    /// </summary>
    public virtual void HandleAttackSequence()
    {
        _isManualAttack = false;

        if (AttackSequenceTargets.Count > 0)
        {
            var current = AttackSequenceTargets[0];
            if (current.IsPatrolMove && current.PatrolPositions.Count > 0)
            {
                HandlePatrolMovement(current);
            }
            else if (current.Target != null && current.Target.IsAllied(oEntity))
            {
                HandleFollowMovement(current);
            }
            else if (current.IsAttackMove && current.Position != Vector3.zero && current.Target == null)
            {
                HandleAttackMovement(current);
            }
            else if (current.Target == null && current.Position != Vector3.zero)
            {
                HandleMove(current);
            }
            else if (current.Target != null)
            {
                // Targets without an animator handler count as alive; a dead target is popped so
                // the next command starts.
                if (!current.Target.HasAnimatorHandler || !current.Target.AnimatorHandler.IsDead)
                    HandleAttack(current);
                else
                    RemoveFromSequence(0);
            }
            else
            {
                RemoveFromSequence(0);
            }
        }
        else if (AttackSequenceTargets.Count == 0)
        {
            // With an empty queue the attack-move flags reset and the command location follows the
            // unit.
            _hasHandledAttackMove = false;
            AttackMove = false;
            AttackCommandLocation = transform.position;
            _isReturning = false;
        }
    }

    public override void AiUpdate()
    {
        // The state machine is server-authoritative; on other clients the call only logs a
        // warning.
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call AiUpdate on a non-master client");
            return;
        }

        base.AiUpdate();

        // No decisions are made while stunned, dead, off the player team, or once the owner's
        // match is no longer in play.
        if (_crowdControlState == ECrowdControl.CC_Stun || oUnit.AnimatorHandler.IsDead ||
            oEntity.eTeamSetting != BaseEntity.EentityTeams.TEAM_Player ||
            GetOwner().eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
            return;

        HandleAttackSequence();

        // && binds tighter than ||, so this reads (Defensive and beyond the leash distance) or
        // already returning.
        if (_attackState == UnitAttackState.Defensive &&
            Vector3.Distance(transform.position, _lastDefensiveMovePosition) > DefensiveReturnDistance || _isReturning)
        {
            HandleReturnState();
            return;
        }

        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            eCurrentState = EUnitState.state_Sentry;
            return;
        }

        _isReturning = false;
        
        // Follow and Sentry mostly look for a target to engage; Action handles chasing and
        // attacking.
        switch (eCurrentState)
        {
            case EUnitState.state_Action:
                HandleStateAction();
                break;
            case EUnitState.state_Follow:
                HandleStateFollow();
                break;
            case EUnitState.state_Sentry:
                HandleStateSentry();
                break;
            case EUnitState.state_Hold:
                break;
            default: break;
        }
    }
    
    public override void HandleDetection(bool force = false)
    {
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }
        // While the current target is alive and within the weapon's MinimumRange, no new detection
        // scan runs, so the unit keeps its target.
        if (ActionTarget == null || (ActionTarget.HasAnimatorHandler && ActionTarget.AnimatorHandler.IsDead) || !ActionTarget.IsWithinDistanceOfEntity(oEntity, oEntity.WeaponComponent.MinimumRange))
        {
            base.HandleDetection(force);
        }
    }
    
    public override void SetDetectedUnit(EntityHealthComponent detectedUnit)
    {
        // For units of human owners, an unowned passive-aggressive enemy that is still roaming is
        // never taken as the detected unit.
        if (oEntity.HasOwner && !GetOwner().IsAiPlayer() && detectedUnit && detectedUnit.oEntity && !detectedUnit.oEntity.HasOwner)
        {
            EntityAiBehaviourEnemy enemy = detectedUnit.GetComponent<EntityAiBehaviourEnemy>();
            if (enemy && enemy.eBehaviourType == EntityAiBehaviourEnemy.EBehaviourType.EBT_PassiveAgressive && enemy.GetCurrentState() == EntityAiBehaviourEnemy.CarnivoreState.State_Roaming)
                return;
        }
        
        base.SetDetectedUnit(detectedUnit);
    }

    
    public virtual bool PerformAction()
    {
        // The attack sound plays only on clients where the unit is visible.
        if (WarpartyNetworkBehaviour.isClient && oUnit.bIsVisible)
        {
            var temp = oEntity;
            EffectSoundManager.PlaySound(temp.UnitEntityType, temp.BuildingEntityType, SoundDataCollection.SoundType.ST_Attack, temp.DinoType, PowerType.PT_None, temp.FactionType, true, transform.position, true);
        }

        // Projectile weapons spawn the projectile on whichever side runs this and skip the direct
        // auto attack below.
        if (ActionTargetObject && oUnit.WeaponComponent && oUnit.WeaponComponent.HasProjectile)
        {
            if (WarpartyNetworkBehaviour.isServer)
            {
                oUnit.WeaponComponent.ServerSideProjectileSpawn(ActionTargetObject);
            }
            else
            {
                oUnit.WeaponComponent.ClientSideProjectileSpawn(ActionTargetObject);
            }           
            return false; 
        }
        
        if (WarpartyNetworkBehaviour.isServer && ActionTarget && oUnit.WeaponComponent)
        {
            oUnit.WeaponComponent.PerformAutoAttack(ActionTarget, transform.forward);
        }

        // Every path returns false.
        return false;
    }
    
    /// <summary>
    /// Targets without a health component are ignored. A valid target switches to Action, and
    /// oLastDetectedEntity is updated only when the target actually changes.
    /// </summary>
    public override void HandleActionCommand(BaseEntity target)
    {
        if (target == null)
        {
            return;
        }
        if (target.HealthComponent == null)
        {
            return;
        }

        // The sentry point becomes the spot where the engagement began.
        vSentryPosition = transform.position;
        GoToState(EUnitState.state_Action);
        _isReturning = false;

        _hadTarget = true;
        if (ActionTarget != target)
        {
            ActionTarget = target;
            oLastDetectedEntity = ActionTarget.HealthComponent;
        }
    }

    /// <summary>
    /// Moves to the head position; within 0.5 units (squared distance under 0.25) it pops that
    /// command from every nearby unit, this one included, whose head has exactly the same
    /// destination. An empty queue or a head at zero is popped instead.
    /// </summary>
    protected override void HandleWayPointCommand()
    {
        if (AttackSequenceTargets.Count > 0 && AttackSequenceTargets[0].Position != Vector3.zero)
        {
            HandleMoveCommand(AttackSequenceTargets[0].Position);
            if ((AttackSequenceTargets[0].Position - transform.position).sqrMagnitude < 0.25f)
            {
                var destination = AttackSequenceTargets[0].Position;
                for (int i = 0; i < LevelCollectionManager.Instance.aAllEntityUnits.Count; i++)
                {
                    var unit = LevelCollectionManager.Instance.aAllEntityUnits[i];
                    // Destroyed units are pruned from the global list while iterating; i-- keeps
                    // the next unit from being skipped.
                    if (!unit)
                    {
                        LevelCollectionManager.Instance.aAllEntityUnits.RemoveAt(i);
                        i--;
                        continue;
                    }

                    if (unit.HasAIBehaviour && unit.AIBehaviour.AttackSequenceTargets.Count > 0 && Vector3.Distance(unit.transform.position, transform.position) < _maxDistanceFromEntityToMoveToNext)
                    {
                        List<SequenceCommands> seqCommands = unit.AIBehaviour.AttackSequenceTargets;
 
                        SequenceCommands current = seqCommands[0];
                        
                        if (current != null && current.Position == destination)
                            unit.AIBehaviour.GetComponent<EntityAiBehaviourWarparty>().RemoveFromSequence(0);
                    }
                }
            }
        }
        else
        {
            RemoveFromSequence(0);
        }
    }
    
    /// <summary>
    /// Appends to the queue instead of replacing it, so shift-style waypoints build a chain.
    /// </summary>
    public override void HandleWayPointClickCommand(Vector3 waypointLocation, BaseEntity mouseoverEntity, bool isAttackMove, bool patrolMove, bool isRepairCommand, Vector3? displayPosition = null)
    {
        if (LockAttackSequence)
            return;

        // An off-navmesh point is replaced by the sampled navmesh location.
        if (!waypointLocation.IsPointOnNavmesh(0f, out var navMeshLocation))
        {
            waypointLocation = navMeshLocation;
        }
        // Sage faction units target an unowned dinosaur only in King of the Hill or when the
        // campaign lets wild dinosaurs attack Sage; otherwise the click becomes a ground point.
        if (mouseoverEntity && (oEntity.FactionType != FactionType.FT_Sage || mouseoverEntity.HasOwner || mouseoverEntity.DinoType == DinoType.DT_None || LobbySettingsHook.GameModeId == LobbySettingsHook.GameMode.GM_King_Of_The_Hill || (CampaignObjectiveManager.Instance && CampaignObjectiveManager.Instance.WildDinosAttackSage)))
        {          
            AddToSequence(mouseoverEntity, isAttackMove, patrolMove, isRepairCommand, displayPosition == null ? Vector3.zero : (Vector3)displayPosition);
        }
        else
            AddToSequence(waypointLocation, isAttackMove, patrolMove, isRepairCommand, displayPosition == null ? Vector3.zero : (Vector3)displayPosition);
    }

    public override void HandleClickCommand(Vector3 hit, BaseEntity mouseoverEntity = null, bool attackMove = false, bool patrolMove = false, bool isRepairCommand = false, Vector3? displayPosition = null)
    {
        if (_crowdControlState == ECrowdControl.CC_Stun || LockAttackSequence)
            return;

        // A fresh click replaces the whole queue.
        ClearSequence();

        if (!hit.IsPointOnNavmesh(0f, out var navMeshLocation))
        {
            hit = navMeshLocation;
        }

        // Patrol clicks return before the delay reset and detection below.
        if (patrolMove)
        {
            AddToSequence(hit, attackMove, patrolMove, isRepairCommand, displayPosition == null ? Vector3.zero : (Vector3)displayPosition);
            return;
        }
        
        // Resetting the timer makes the first attack after a new command wait out the attack delay
        // again.
        _attackDelayTimer = 0f;

        // A human attack-move scans for enemies at once instead of waiting for the next detection
        // pass.
        if (attackMove && !GetOwner().IsAiPlayer())
            HandleDetection();

        if (mouseoverEntity && (oEntity.FactionType != FactionType.FT_Sage || mouseoverEntity.HasOwner || mouseoverEntity.DinoType == DinoType.DT_None || LobbySettingsHook.GameModeId == LobbySettingsHook.GameMode.GM_King_Of_The_Hill || (CampaignObjectiveManager.Instance && CampaignObjectiveManager.Instance.WildDinosAttackSage)))
        {         
            AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, displayPosition == null ? Vector3.zero : (Vector3)displayPosition);
        }
        else
            AddToSequence(hit, attackMove, patrolMove, isRepairCommand, displayPosition == null ? Vector3.zero : (Vector3)displayPosition);
    }

    public virtual void HandleFollowCommand()
    {
        // GoToState turns this into Sentry outside warparty mode.
        GoToState(EUnitState.state_Follow);
    }
	
    /// <summary>
    /// Specify whether or not to clear the action target
    /// </summary>
    public override void HandleMoveCommand(Vector3 moveTarget, bool clearActionTarget = true)
    {
        if (clearActionTarget)
            ActionTarget = null;

        // performing this check to prevent duplicate calls to the navmesh pathing methods which are very expensive, as they cost more memory each time we call them
        var clickPosition = moveTarget;
        
        // Example: clicking the same point twice reuses the previously snapped location without
        // querying the navmesh again.
        if (_lastMoveCommandPositionInput != null && moveTarget == _lastMoveCommandPositionInput && _lastMoveCommandPositionOutput != null)
            moveTarget = _lastMoveCommandPositionOutput.Value;
        else if (!moveTarget.IsPointOnNavmesh(0f, out var navMeshLocation))
        {
            moveTarget = navMeshLocation;
        }

        _lastMoveCommandPositionInput = clickPosition;
        _lastMoveCommandPositionOutput = moveTarget;
        
        // Every point move ends any action or follow state and makes the snapped target both the
        // sentry point and the defensive anchor.
        GoToState(EUnitState.state_Sentry);
        vSentryPosition = moveTarget;
        _lastDefensiveMovePosition = moveTarget;

        // Only the server issues the actual path; clients update state only.
        if (WarpartyNetworkBehaviour.isServer)
            MoveBehaviourAstar.HandleMoveCommand(moveTarget);
    }

    /// <summary>
    /// Moves toward a transform without clearing ActionTarget or touching the cache. Sentry is
    /// entered only when the transform is not at the world origin.
    /// </summary>
    public override void HandleMoveCommand(Transform moveTarget)
    {
        MoveBehaviourAstar.HandleMoveCommand(moveTarget.gameObject);

        if (moveTarget.position != Vector3.zero)
            GoToState(EUnitState.state_Sentry);
    }

    public override void HandleHoldCommand()
    {
        GoToState(EUnitState.state_Hold);
    }

    /// <summary>
    /// A following unit always takes the target. Otherwise it assists only when it has no living
    /// detected unit and the target is not already that unit.
    /// </summary>
    public void AssistIfIdle(EntityHealthComponent target)
    {
        if (eCurrentState != EUnitState.state_Follow)
        {
            if (oLastDetectedEntity != null && oLastDetectedEntity.oEntity.HealthComponent.GetHealth() > 0)
                return;

            if (target == oLastDetectedEntity)
                return;
        }

        oLastDetectedEntity = target;
        HandleActionCommand(target.oEntity);
    }

    /// <summary>
    /// Without a weapon, vision range is returned as is. Otherwise vision is scaled by the
    /// reduction for the current mode, floored at the weapon's MinimumRange; for example, vision
    /// 20, a factor of 0.5 and a minimum of 12 give 12. Passive uses the weapon's MaximumRange, and
    /// any other stance keeps the previous MaxRange.
    /// </summary>
    public override float CalculateMaximumDetectionRange()
    {
        if (oEntity.WeaponComponent == null)
            return oEntity.ActualVisionRange;

        if (AttackMove)
            MaxRange = Mathf.Max(oEntity.WeaponComponent.MinimumRange, oEntity.ActualVisionRange * VisionReductionForAttackMove);

        else
            switch (_attackState)
            {
                case UnitAttackState.Aggressive:
                    MaxRange = Mathf.Max(oEntity.WeaponComponent.MinimumRange, oEntity.ActualVisionRange * VisionReductionForAutoAttack);
                    break;
                case UnitAttackState.Defensive:
                    MaxRange = Mathf.Max(oEntity.WeaponComponent.MinimumRange, oEntity.ActualVisionRange * VisionReductionForDefensive);
                    break;
                case UnitAttackState.Passive:
                    MaxRange = oEntity.WeaponComponent.MaximumRange;
                    break;
            }

        return MaxRange;
    }

    public bool IsInFormation()
    {
        return eCurrentState == EUnitState.state_Follow && oEntity.HealthComponent.GetHealth() > 0;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Follow is downgraded to Sentry outside warparty mode. Entry actions run only on an actual
    /// change, so re-entering the same state has no effect.
    /// </summary>
    protected void GoToState(EUnitState eNewState)
    {
        if (!WarpartySettings.bIsInWarpartymode && eNewState == EUnitState.state_Follow)
            eNewState = EUnitState.state_Sentry;
        
        if (eNewState == eCurrentState)
            return;

        eCurrentState = eNewState;

        switch (eCurrentState)
        {
            case EUnitState.state_Action:
                break;
            case EUnitState.state_Follow:
                vSentryPosition = Vector3.zero;
                break;
            case EUnitState.state_Sentry:
                break;
            case EUnitState.state_Hold:
                // Hold stops the current path and shows the neutral animation.
                MoveBehaviourAstar.ClearMoveCommands(false);
                oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
                break;
        }
    }

    /// <summary>
    /// Drops any target every tick. It re-engages only when the owner's warparty stance is
    /// aggressive; HandleActionCommand then leaves Follow for Action.
    /// </summary>
    protected virtual void HandleStateFollow()
    {
        ActionTarget = null;

        if (oUnit.GetOwner() != null && oUnit.GetOwner().eWarpartyBehaviourState == EWarpartyBehaviourState.State_Aggressive && oLastDetectedEntity != null)
            HandleActionCommand(oLastDetectedEntity.oEntity);
    }

    /// <summary>
    /// Engages the detected unit when attack-moving or standing still, as long as it is inside the
    /// current detection range.
    /// </summary>
    protected virtual void HandleStateSentry()
    {
        if (oLastDetectedEntity && (AttackMove || !IsMoving) && oUnit.DistanceToEntity(oLastDetectedEntity) < CalculateMaximumDetectionRange())
            HandleActionCommand(oLastDetectedEntity.oEntity);
    }

    public override void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        base.OnAnimationActionNotify(type, currentState, source);

        // Attack animation notifies are what deliver damage or projectiles.
        if (currentState == EntityAnimatorEventHandler.EAnimatorState.EAS_Attacking)
        {
            PerformAction();
        }
    }

    /// <summary>
    /// Moves back to the defensive anchor. HandleMoveCommand also sets vSentryPosition to that
    /// snapped anchor, so the return ends within 0.1 units of it.
    /// </summary>
    protected virtual void HandleReturnState()
    {
        _isReturning = true;
        HandleMoveCommand(_lastDefensiveMovePosition);
        if (Vector3.Distance(transform.position, vSentryPosition) < targetReachedValidationDistance)
        {
            _isReturning = false;
        }
    }

    protected virtual void HandleStateAction()
    {
        _hasHandledAttackMove = false;
        
        // A dodgy-passive owner pulls units out of combat into follow.
        if (oUnit.GetOwner().eWarpartyBehaviourState == EWarpartyBehaviourState.State_DodgyPassive)
        {
            GoToState(EUnitState.state_Follow);
            return;
        }

        // A missing or dead target is replaced by a living detected unit when there is one.
        if (ActionTarget == null || (ActionTarget.HasAnimatorHandler && ActionTarget.AnimatorHandler.IsDead))
        {
            if (oLastDetectedEntity && oLastDetectedEntity.oEntity &&
                oLastDetectedEntity.oEntity.AnimatorHandler && !oLastDetectedEntity.oEntity.AnimatorHandler.IsDead)
            {
                HandleActionCommand(oLastDetectedEntity.oEntity);
            }
            else
                ActionTarget = null;
        }

        if (ActionTarget != null && !ActionTarget.bMarkedForCleanup)
        {
            // Same Sage rule as for clicks: unowned dinosaurs are dropped as targets unless the
            // mode or campaign allows them.
            if (oEntity.FactionType == FactionType.FT_Sage && !ActionTarget.HasOwner &&
                ActionTarget.DinoType != DinoType.DT_None &&
                (!CampaignObjectiveManager.Instance || !CampaignObjectiveManager.Instance.WildDinosAttackSage) &&
                LobbySettingsHook.GameModeId != LobbySettingsHook.GameMode.GM_King_Of_The_Hill)
            {
                ActionTarget = null;
                return;
            }

            // While attack-moving, the unit switches to whichever enemy was detected most
            // recently.
            if (AttackMove && oLastDetectedEntity &&
                oLastDetectedEntity != ActionTarget.HealthComponent)
            {
                HandleActionCommand(oLastDetectedEntity.oEntity);
            }

            // Example: with minimum range 5 and maximum range 8, the unit starts attacking at 5
            // and keeps attacking until the target is beyond 8, clearing movement so it stands and
            // fights.
            if ((!_wasAttacking && oUnit.DistanceToEntity(ActionTarget) <= oUnit.WeaponComponent.MinimumRange) ||
                (_wasAttacking && oUnit.DistanceToEntity(ActionTarget) <= oUnit.WeaponComponent.MaximumRange))
            {
                _wasAttacking = true;
                _hadTarget = true;
                MoveBehaviourAstar.ClearMoveCommands();
            }
            else if ((_attackState == UnitAttackState.Aggressive || _attackState == UnitAttackState.Defensive ||
                     _isManualAttack))
            {
                _wasAttacking = false;
                MoveBehaviourAstar.HandleMoveCommand(ActionTarget.gameObject);
            }
            else if (_attackState == UnitAttackState.Passive)
            {
                MoveBehaviourAstar.ClearMoveCommands();
                if (oLastDetectedEntity &&
                    oUnit.DistanceToEntity(oLastDetectedEntity) <= oUnit.WeaponComponent.MaximumRange)
                {
                    HandleActionCommand(oLastDetectedEntity.oEntity);
                    _wasAttacking = true;
                    _hadTarget = true;
                }
                else
                {
                    GoToState(EUnitState.state_Sentry);
                    ActionTarget = null;
                    oLastDetectedEntity = null;
                }
            }
        }
        else if (oLastDetectedEntity)
        {
            HandleActionCommand(oLastDetectedEntity.oEntity);
        }
        else if (!_hasHandledAttackMove && AttackMove)
        {
            GoToState(EUnitState.state_Sentry);
        }
        else if (_hadTarget)
        {
            AttackMove = true;
            _hadTarget = false;
        }
        else
        {
            // Nothing to do: anchor the sentry here and stop without the flag MoveBehaviourAstar
            // takes in the other branches.
            vSentryPosition = transform.position;
            MoveBehaviourAstar.ClearMoveCommands(false);
            GoToState(EUnitState.state_Sentry);
        }
    }
    #endregion
    #region unity Methods
    
    // Skip client side updates once the unit is dead
    protected override void ClientSideUpdate()
    {
        if (oUnit.AnimatorHandler.IsDead || oUnit.HealthComponent.GetHealth() <= 0)
            return;
            
        base.ClientSideUpdate();
    }

    /// <summary>
    /// Runs on every instance where the component is enabled, server and clients alike, not only
    /// the server.
    /// </summary>
    private void Update()
    {
        if (oUnit.AnimatorHandler.IsDead || oUnit.HealthComponent.GetHealth() <= 0)
            return;

        RotateTowards();
    }

    #endregion
    
    /// <summary>
    /// Despite its name, this mainly chooses between the neutral and attacking animation states.
    /// The server also turns the unit toward its target when an attack starts.
    /// </summary>
    private void RotateTowards()
    {
        // Crowd control owns the animator while active.
        if (oEntity.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_CCed) || _crowdControlState != ECrowdControl.CC_None)
            return;
        
        // Moving always shows neutral and records the movement for the next still frame.
        if (IsMoving)
        {
            _wasMoving = true;
            oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }

        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }

        // Only non-allied targets trigger attacks; an allied target leaves the animation as it is.
        if (ActionTargetObject != null && !IsAllied(ActionTargetBaseEntity))
        {
            if (oUnit.WeaponComponent.MaximumRange <= 0)
                return;
            
            //only trigger animation server side and client side in our local window for its respective client
            //non-local clients will receive the animation action notify from the photon network layer
            if (WarpartyNetworkBehaviour.isClient && !WarpartyNetworkBehaviour.isServer ||
                (WarpartyNetworkBehaviour.isServer && Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, transform.position) < 0.5f && 
                 IsWithinDistanceOfEntity(ActionTargetBaseEntity, oUnit.WeaponComponent.MaximumRange)))
            {
                //if move command, force attack notifies; odd hack
                if (_attackDelayTimer > _attackDelay || _wasMoving)
                {
                    oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Attacking);
                    //set rotation so need to look at target on move command
                    if (WarpartyNetworkBehaviour.isServer)
                    {
                        // Keeping only the y and w rotation components after LookAt removes pitch
                        // and roll, so the unit stays upright while facing the target.
                        transform.LookAt(ActionTargetObject.transform);
                        Quaternion r = transform.rotation;
                        transform.rotation = new Quaternion(0f, r.y, 0f, r.w);
                    }
                }
                else
                {
                    _attackDelayTimer += Time.deltaTime;
                }
            }
        }
        else if (ActionTargetObject == null)
        {
            oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }
        // Cleared only after a still frame with a target object, so a move followed by a still
        // frame with no target does not carry over.
        _wasMoving = false;
    }
    
    /// <summary>
    /// Passive units never retaliate. Others retaliate only when idle and not attack-moving.
    /// </summary>
    public virtual void OnDamage(BaseEntity source, float iAmount, EDamageType damagetype)
    {
        if (_attackState == UnitAttackState.Passive)
            return;

        if (source != null && ActionTarget == null && !AttackMove)
        {
            ActionTarget = source;
            oLastDetectedEntity = ActionTarget.HealthComponent;

            // AI owners answer with an attack-move click at the attacker's position; human-owned
            // units engage the attacker directly.
            if (GetOwner() && GetOwner().GetComponent<AIPlayer>())
                HandleClickCommand(source.transform.position, null, true, false, false, null);
            else
                HandleActionCommand(source);
        }
    }
}
