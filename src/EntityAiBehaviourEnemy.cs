/*
 * Drives a hostile creature through a two-state machine, roaming and attacking, with decisions
 * made only on the server and the chosen state sent to other clients through Photon. On the
 * server, AiUpdate dispatches to the roaming or attack handler each tick. Every client's Update
 * picks the idle or attack animation and faces the target. Damage events switch the creature to
 * attacking, and the alert spreads to other enemies in range. currentRoamingTarget is the
 * creature's home point: it is where the creature roams to, where it returns after giving up a
 * chase, and the centre of its leash.
 */
using Pathfinding;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class EntityAiBehaviourEnemy : EntityAiBehaviour
{
    public enum CarnivoreState : byte
    {
        State_Roaming,
        State_Attacking,
    }
    public enum EBehaviourType : int
    {
        EBT_PassiveAgressive,
        EBT_Agressive,
    }
    [Header("General")]
    public EBehaviourType eBehaviourType = EBehaviourType.EBT_Agressive;
    public float fNestMateNotifyRange;
    public bool bAttackEnemiesWhenInAttackrange = true;
    public bool bReactToBeingAttacked = true;
    public float fMinimumAwakeTime = 10.0f;
    public bool bSleepsDuringNight;
    public bool bSleepsDuringDay;

    [Header("Roaming settings")]
    public float minWaitTime = 1f;
    public float maxWaitTime = 3f;
    public float fRoamingRangeWithoutNest;
    public float fLeashRangeWithoutNest;

    [Header("Nav mesh settings")]
    public float navmeshSampleRadius = 3f;
    public int maxAmountOfSamples = 5;
    public float targetReachedValidationDistance = 0.5f;
    public float debugRoamingRange = 25f;

    [Header("Senses")]
    public float visionRange = 15f;
    public float hearingRange = 10f;
    public float visionAngleDegrees = 45f;
    public float distanceToLostInterest = 25f;
    public float fSensesRangeMultiplierWhenSleeping = 0.5f;

    [Header("Skill usage for AI")]
    public float fSkillUsageBlocktimer;

    /// <summary>
    /// Synced through OnPhotonSerializeView, so clients read it for animation but only server-side
    /// code changes it.
    /// </summary>
    protected CarnivoreState eCurrentState;

    /// <summary>
    /// Home point for roaming, returning and the lost-interest leash; set from the nearest navmesh
    /// node at init and replaced by each Vector3 move command.
    /// </summary>
    protected Vector3 currentRoamingTarget = Vector3.zero;
    protected Vector3 vSpawnPoint = Vector3.zero;
    protected Vector3 vSpawnLocation = Vector3.zero;
    protected float fWakeupTimestamp = 0f;
    /// <summary>
    /// Set while walking back home after a chase; while true, HandleStateAttack ignores targets
    /// until the creature is within 1 unit of home.
    /// </summary>
    protected bool bIsReturningToSpawnPoint = false;
    protected EntityLureComponent oLure;
    /// <summary>
    /// Remembers whether the last attack tick was in weapon range, giving the range check its
    /// hysteresis.
    /// </summary>
    private bool _wasAttacking;
    /// <summary>
    /// Set when the creature is moving or has no target, so the attack animation starts one update
    /// after stopping rather than on the same frame.
    /// </summary>
    private bool _wasIdle;

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The base class data goes first and the state second; a reader must take values in the
        // same order the writer sent them.
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            stream.SendNext(eCurrentState);
        }
        if (stream.IsReading)
        {
            eCurrentState = (CarnivoreState)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Thin accessors that look up the components on every use, so they reflect the entity's
    /// current components.
    /// </summary>
    private EntityHealthComponent _healthComponent { get { return oEntity.HealthComponent; } }
    private EntityAnimatorEventHandler _animatorEventHandler { get { return oUnit.AnimatorHandler; } }
    private EntityWeaponComponent _weaponComponent { get { return oEntity.WeaponComponent; } }

    protected EntitySkillCollectionComponent oSkillCollComponent
    {
        get
        {
            if (oUnit == null)
            {
                return null;
            }
            return oUnit.GetComponent<EntitySkillCollectionComponent>();
        }
    }
    /// <summary>
    /// Both ranges currently return the configured values unchanged, with no sleep multiplier
    /// applied.
    /// </summary>
    protected float fActualHearingRange
    {
        get
        {
            return hearingRange;
        }
    }
    protected float fActualVisionRange
    {
        get
        {
            return visionRange;
        }
    }

    public CarnivoreState GetCurrentState()
    {
        return eCurrentState;        
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();

        // Snaps the home point to the nearest A* node; a result of exactly zero is treated as
        // "none found", which leaves currentRoamingTarget at zero.
        Vector3 nearestPosition = AstarPath.active.GetNearest(transform.position, NNConstraint.Default).position;

        if (nearestPosition == Vector3.zero)
        {
            Debug.Log("No Position Was Found for unit: " + oEntity.FullNetworkedName);
        }
        else
        {
            currentRoamingTarget = nearestPosition;
        }       

        vSpawnPoint = transform.position;
        vSpawnLocation = transform.position;
        // Subscribing here means OnDamage runs only for server-initialised instances.
        _healthComponent.EventOnTakeDamage.AddListener(OnDamage);

        // Starts defensive, so the HandleDetection override does not scan until damage or an ally
        // alert makes the creature aggressive.
        _attackState = UnitAttackState.Defensive;

    }

    void Update()
    {
        // Stunned or dead creatures keep their current pose and rotation.
        if(_crowdControlState == ECrowdControl.CC_Stun || _animatorEventHandler.IsDead || _healthComponent.GetHealth() <= 0)
        {
            return;
        }   

        RotateTowards(); 
    }

    

    public override void AiUpdate()
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call AiUpdate on a non-master client");
            return;
        }

        // The base update runs before the stun and death checks, so whatever it does still happens
        // while this creature is stunned.
        base.AiUpdate();

        if (_crowdControlState == ECrowdControl.CC_Stun || _animatorEventHandler.IsDead || _healthComponent.GetHealth() <= 0)
        {
            return;
        }

        // Can't attack Sage unless in King of the Hill!
        if (oLastDetectedEntity != null && oLastDetectedEntity.oEntity.FactionType == FactionType.FT_Sage)
        {
            if (CampaignObjectiveManager.Instance == null || !CampaignObjectiveManager.Instance.WildDinosAttackSage)
            {
                if (LobbySettingsHook.GameModeId != LobbySettingsHook.GameMode.GM_King_Of_The_Hill)
                {
                    oLastDetectedEntity = null;
                    return;
                }
            }
        }

        switch (eCurrentState)
        {
            case CarnivoreState.State_Roaming:
                HandleStateRoaming();
                break;
            case CarnivoreState.State_Attacking:
                //no enemies anywhere nearby go roam?
                if (oLastDetectedEntity == null)
                {
                    eCurrentState = CarnivoreState.State_Roaming;
                    return;
                }
                HandleStateAttack();
                break;
            default:
                Debug.LogError("Ai behaviour state landed inside an unknown failure state: " + oEntity.FullNetworkedName);
                break;
        }
    }

    private void RotateTowards()
    {
        // Any crowd control freezes animation and facing changes.
        if (oEntity.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_CCed) || _crowdControlState != ECrowdControl.CC_None) return;
        // Moving always shows the neutral animation and sets _wasIdle, so the attack pose needs at
        // least one stationary frame: the first frame clears _wasIdle and the next enters this
        // branch.
        if (IsMoving)
        {
            oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            _wasIdle = true;
            return;
        }

        if (eCurrentState == CarnivoreState.State_Attacking && oLastDetectedEntityObject != null && !_wasIdle)
        {
            // Clients that are not the server trust the synced state and animate without a
            // distance check; the server also requires the target within twice the maximum weapon
            // range, e.g. under 6 units for a range of 3.
            if ((WarpartyNetworkBehaviour.isClient && !WarpartyNetworkBehaviour.isServer) || (WarpartyNetworkBehaviour.isServer && Vector3.Distance(oLastDetectedEntityObject.transform.position, transform.position) < oUnit.WeaponComponent.MaximumRange * 2))
            {
                if (oUnit.WeaponComponent.MaximumRange <= 0) return;
                oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Attacking);
                if (WarpartyNetworkBehaviour.isServer)
                {
                    // The x and z rotation components are dropped after LookAt to keep the body
                    // upright, and only the server writes the rotation.
                    transform.LookAt(oLastDetectedEntityObject.transform);
                    var rot = transform.rotation;
                    transform.rotation = new Quaternion(0, rot.y, 0, rot.w);
                }
            }
        }
        else
        {
            if (oLastDetectedEntityObject == null)
            {
                oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
                _wasIdle = true;
                return;
            }

            _wasIdle = false;
        }
    }


    protected virtual void HandleStateRoaming()
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call HandleStateRoaming on a non-master client");
            return;
        }

        // A passive-aggressive creature notices a target within range but stays roaming; only the
        // aggressive type switches to attacking.
        if (oLastDetectedEntity && oLastDetectedEntity.IsWithinDistanceOfEntity(oEntity, CalculateMaximumDetectionRange()))
        {
            switch (eBehaviourType)
            {
                case EBehaviourType.EBT_PassiveAgressive:
                    break;
                case EBehaviourType.EBT_Agressive:
                    GoToState(CarnivoreState.State_Attacking);
                    break;
                default:
                    break;
            }
        }
        else if (Vector3.Distance(transform.position, currentRoamingTarget) > targetReachedValidationDistance)
        {
            MoveBehaviourAstar.HandleMoveCommand(currentRoamingTarget);
        }
        else
        {
            switch (eBehaviourType)
            {
                case EBehaviourType.EBT_PassiveAgressive:

                    break;
                case EBehaviourType.EBT_Agressive:
                    // Scanning happens only once the creature is at home. It calls base detection
                    // directly, which skips this class's tourist-mode and aggressive-state gate.
                    DetectNewUnitToAttack();
                    break;
                default:
                    break;
            }
            // The false argument is passed through to ClearMoveCommands unchanged.
            MoveBehaviourAstar.ClearMoveCommands(false);
        }       
    }

    protected Vector3 GenerateNewRoamingTarget()
    {
        // Returns the existing home point rather than a new random one, so roaming does not move
        // the creature anywhere new.
        return currentRoamingTarget;
    }

    private void DetectNewUnitToAttack()
    {
        base.HandleDetection();
    }

    public override void HandleDetection(bool force = false)
    {
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }
        // A defensive creature never scans. An aggressive one rescans only when it has no target,
        // the target is dead, or the target is beyond maximum weapon range, so a target within
        // reach is kept even if a closer one appears.
        if (_attackState == UnitAttackState.Aggressive)
        {
            if (oLastDetectedEntity == null || (oLastDetectedEntity.oEntity.HasAnimatorHandler && oLastDetectedEntity.oEntity.AnimatorHandler.IsDead) || !oLastDetectedEntity.IsWithinDistanceOfEntity(oEntity, oEntity.WeaponComponent.MaximumRange))
            {
                base.HandleDetection(force);
            }
        }
    }

    public override void SetDetectedUnit(EntityHealthComponent detectedUnit)
    {
        if (detectedUnit)
        {
            // Excludes Sage from being a valid target for predator units!
            // Another exception to this is when the campaign objective flips the condition at a specific point in time!
            if (detectedUnit.oEntity.FactionType != FactionType.FT_Sage || LobbySettingsHook.GameModeId == LobbySettingsHook.GameMode.GM_King_Of_The_Hill || (CampaignObjectiveManager.Instance != null && CampaignObjectiveManager.Instance.WildDinosAttackSage))
            {
                // A negative result means the unit is not a valid enemy; otherwise it is the
                // distance used to rank candidates.
                float newDistance = IsValidEnemyTarget(detectedUnit);

                if (newDistance >= 0)
                {
                    // Strictly closer wins, e.g. with a current best of 8, a candidate at 5
                    // replaces it but one at exactly 8 does not.
                    if (DistanceToNearestUnit > newDistance)
                    {
                        _detectedUnit = detectedUnit;
                        DistanceToNearestUnit = newDistance;
                    }
                }
            }
        }
    }

    protected virtual void HandleStateAttack()
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call HandleStateAttack on a non-master client");
            return;
        }

        // While returning, the creature clears its target every tick, so it ignores enemies until
        // it is within 1 unit of home.
        if (bIsReturningToSpawnPoint)
        {
            MoveBehaviourAstar.HandleMoveCommand(currentRoamingTarget);
            oLastDetectedEntity = null;

            if (Vector3.Distance(currentRoamingTarget, transform.position) < 1f)
            {
                bIsReturningToSpawnPoint = false;
            }
            return;
        }
        //lost interest
        if ((currentRoamingTarget - transform.position).sqrMagnitude > distanceToLostInterest * distanceToLostInterest)
        {
            bIsReturningToSpawnPoint = true;
            SetAttackState(UnitAttackState.Defensive);
        }
        //havent found anything to stare at, or just killed something?, go roam already
        else if (oLastDetectedEntity == null || oLastDetectedEntity.oEntity == null || (oLastDetectedEntity.oEntity.HasAnimatorHandler && oLastDetectedEntity.oEntity.AnimatorHandler.IsDead) || 
            (oLastDetectedEntity.oEntity.FactionType == FactionType.FT_Sage && (CampaignObjectiveManager.Instance == null || !CampaignObjectiveManager.Instance.WildDinosAttackSage) && LobbySettingsHook.GameModeId != LobbySettingsHook.GameMode.GM_King_Of_The_Hill))
        {
            // A replacement target found here is kept, and the chase starts on the next tick.
            DetectNewUnitToAttack();

            if (oLastDetectedEntity)
            {
                return;
            }
            else
            {
                // With no new target and more than 1 unit from home, the creature walks back
                // flagged as returning; once at home it clears everything and roams.
                if (Vector3.Distance(currentRoamingTarget, transform.position) > 1f)
                {
                    MoveBehaviourAstar.HandleMoveCommand(currentRoamingTarget);
                    bIsReturningToSpawnPoint = true;
                }
                else
                {
                    oLastDetectedEntity = null;
                    GoToState(CarnivoreState.State_Roaming);
                    bIsReturningToSpawnPoint = false;
                }
            }
        }
        //found something, chase please
        else
        {
            // Attacking starts only within MinimumRange but continues until the target passes
            // MaximumRange. For example, with 2 and 4, a target at 3 is chased while the creature
            // approaches, fought once it reaches 2, still fought if it backs off to 3.5, and
            // chased again at 4.5.
            if ((!_wasAttacking && oUnit.DistanceToEntity(oLastDetectedEntity) <= oUnit.WeaponComponent.MinimumRange) || (_wasAttacking && oUnit.DistanceToEntity(oLastDetectedEntity) <= oUnit.WeaponComponent.MaximumRange))
            {
                _wasAttacking = true;
                // Stopping the pathing lets animation events drive the actual hits through
                // OnAnimationActionNotify.
                MoveBehaviourAstar.ClearMoveCommands(true);

                //rotating towards the target here.
                if (oLastDetectedEntity)
                {
                    var previousRotation = transform.rotation;
                    transform.LookAt(oLastDetectedEntity.transform);
                    //smooth turning towards the target
                    transform.rotation = Quaternion.Lerp(previousRotation, transform.rotation, 0.1f);
                }
            }
            else
            {
                MoveBehaviourAstar.HandleMoveCommand(oLastDetectedEntity.gameObject);
                _wasAttacking = false;
            }
        }       
    }

    public bool PerformAttack(BaseEntity attackTarget)
    {
        // Attacks along the current facing, which is why HandleStateAttack turns toward the target
        // first; the result is always false.
        _weaponComponent.PerformAutoAttack(attackTarget, transform.forward);
        return false;
    }

    protected virtual void HandleStateSleep()
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call HandleStateSleep on a non-master client");
            return;
        }

        // Any known target ends sleep by switching to roaming, which then decides whether to
        // attack.
        if (oLastDetectedEntity != null)
        {
            GoToState(CarnivoreState.State_Roaming);
        }
    }

    private void GoToState(CarnivoreState eNewState)
    {
        // Coroutines are stopped on every call, even when the state does not change.
        StopAllCoroutines();

        if (eNewState != eCurrentState)
        {
            switch (eNewState)
            {
                case CarnivoreState.State_Roaming:
                    // Entering roaming immediately sends the creature toward its home point.
                    MoveBehaviourAstar.HandleMoveCommand(currentRoamingTarget);
                    eCurrentState = CarnivoreState.State_Roaming;
                    break;
                case CarnivoreState.State_Attacking:
                    eCurrentState = CarnivoreState.State_Attacking;
                    break;
                default:
                    break;
            }
        }
    }

    protected bool IsInSleepingAnim()
    {
        return oUnit.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Sleeping);
    }

    public override void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        base.OnAnimationActionNotify(type, currentState, source);

        // Sound and the client-side projectile play on every machine for any notify type while a
        // target object exists; damage is applied only on the server below.
        if (oLastDetectedEntityObject && oUnit.WeaponComponent)
        {
            if (oUnit.bIsVisible)
            {
                EffectSoundManager.PlaySound(oEntity.UnitEntityType, oEntity.BuildingEntityType, SoundDataCollection.SoundType.ST_Attack, oEntity.DinoType, PowerType.PT_None, oEntity.FactionType, true, transform.position, true, false, 1f, 1f);
            }

            oUnit.WeaponComponent.ClientSideProjectileSpawn(oLastDetectedEntityObject);
        }

        if (!WarpartyNetworkBehaviour.isServer)
        {
            return;
        }

        if (oLastDetectedEntity == null)
        {
            return;
        }

        // Damage requires all three conditions together: the attack animation, an attack notify,
        // and the attacking state.
        if (_animatorEventHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Attacking) && type == EntityAnimatorEventHandler.AnimatorEventNotifyType.AEN_Attack && eCurrentState == CarnivoreState.State_Attacking)
        {
            PerformAttack(oLastDetectedEntity.oEntity);
        }      
    }

    public void TriggerActionFriendlyUnit(BaseEntity source)
    {
        if(source != null)
        {
            // An ally that already has a target keeps it; the alert only supplies one when it has
            // none, but it still switches the ally to aggressive attacking.
            if(oLastDetectedEntity == null)
            {
                oLastDetectedEntity = source.HealthComponent;
            }
            SetAttackState(UnitAttackState.Aggressive);
            GoToState(CarnivoreState.State_Attacking);
            HandleActionCommand(oLastDetectedEntity.oEntity);
        }
    }

    public void OnDamage(BaseEntity source, float iAmount, EDamageType damagetype)
    {
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }

        // Damage without a source is ignored.
        if (source == null) return;

        if (oLastDetectedEntity == null && source != null)
        {
            oLastDetectedEntity = source.HealthComponent;
        }
        GoToState(CarnivoreState.State_Attacking);
        HandleActionCommand(oLastDetectedEntity.oEntity);
        // Each enemy's own detection range decides whether it hears the alert, e.g. one with range
        // 10 standing 8 away passes, since 64 ≤ 100. No faction test is made here.
        foreach (EntityAiBehaviourEnemy neighbour in LevelCollectionManager.Instance.GetAllComponents<EntityAiBehaviourEnemy>())
        {
            if(neighbour != null && (transform.position - neighbour.transform.position).sqrMagnitude <= neighbour.CalculateMaximumDetectionRange() * neighbour.CalculateMaximumDetectionRange())
            {
                neighbour.TriggerActionFriendlyUnit(source);
            }
        }
        // Set last, so the creature is aggressive for the next HandleDetection call.
        SetAttackState(UnitAttackState.Aggressive);
    }

    public override void HandleMoveCommand(UnityEngine.Transform moveTarget)
    {
        base.HandleMoveCommand(moveTarget);
    }

    public override void HandleMoveCommand(UnityEngine.Vector3 moveTarget, bool clearActionTarget = true)
    {
        // The action target is always cleared, whatever clearActionTarget the caller passes.
        base.HandleMoveCommand(moveTarget, true);
        MoveBehaviourAstar.HandleMoveCommand(moveTarget);

        // An explicit move order relocates the home point, so later roaming, returning and the
        // leash all centre on the ordered position.
        vSpawnLocation = moveTarget;
        currentRoamingTarget = vSpawnLocation;
    }
}
