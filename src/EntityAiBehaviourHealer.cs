/*
 * Drives a healing unit's AI. On the server, a timed grid scan collects nearby enemies and allies,
 * and the ally with the lowest health ratio becomes the heal candidate. Player commands queued in
 * AttackSequenceTargets can then override that candidate, and a two-state machine (Action, Sentry)
 * walks the unit into range or holds it there. The chosen target's GameObject is mirrored into
 * _currentActionTarget, which Photon serialization sends to clients. Each frame, Update on both
 * sides picks the Action or Neutral animation from that synced target. Subclasses apply the actual
 * healing when the animation fires its action notify.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;


public class EntityAiBehaviourHealer : EntityAiBehaviourWarparty
{
    //===================================================================
    // medic-specific AI behaviour
    // treated as a different class from attack units

    [Header("Medic AI Settings")]
    public float fHealingRange = 1;
    /// <summary>
    /// In Sentry state with an ActionTarget, the unit stops moving once it is closer than this
    /// distance. Beyond it, the unit keeps walking toward the target.
    /// </summary>
    public float fSearchTargetRange = 20f;
    /// <summary>
    /// Base amount added by each heal action; subclasses add the owner's HealerHealingIncrease on
    /// top of it.
    /// </summary>
    public float fHealthIncreasePerHeal = 10f;
    public float fCheckForNewTargetWaitTime = 0.5f;

    /// <summary>
    /// Reused buffers that each grid scan refills. They are cleared first, so entities from an
    /// earlier scan never linger.
    /// </summary>
    protected List<BaseEntity> _attackEntities = new List<BaseEntity>();
    protected List<BaseEntity> _healEntities = new List<BaseEntity>();
    public GameObject CastingEffect;
    public GameObject HealingOrb;
    /// <summary>
    /// Mirror of oCurrentTarget's GameObject, and the only target state sent over the network, so
    /// clients read this rather than oCurrentTarget.
    /// </summary>
    protected GameObject _currentActionTarget;
    protected EntityHealthComponent _oCurrentTarget;
    /// <summary>
    /// Assign the target through this property rather than the backing field, so
    /// _currentActionTarget stays in step; otherwise clients see a stale target.
    /// </summary>
    protected EntityHealthComponent oCurrentTarget
    {
        get
        {
            return _oCurrentTarget;
        }

        set
        {
            _oCurrentTarget = value;
            if (_oCurrentTarget != null)
            {
                _currentActionTarget = _oCurrentTarget.gameObject;
            }
            else
            {
                _currentActionTarget = null;
            }
        }
    }
    protected float fLastCheckTimestamp = 0;
    protected GameObject _castingFxObject;
    /// <summary>
    /// Set when a queued command on an own damaged unit starts a heal. While it is true, an own
    /// target that no longer needs healing is removed from the queue instead of followed.
    /// RemoveFromSequence resets it.
    /// </summary>
    private bool _wasHealingTarget = false;
    protected float fLastInteractionTimestamp;
    #region Delegates
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The target is written after the base data, so receivers read it in that same order;
        // reordering either side desyncs the stream.
        base.OnPhotonSerializeView(stream, info);
        if (stream.IsWriting)
        {
            stream.SendNext(_currentActionTarget);
        }
        if (stream.IsReading)
        {
            _currentActionTarget = (GameObject)stream.ReceiveNext();
        }
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();
        // The server starts in Action; with no target yet, HandleStateAction drops to Sentry on
        // the first AI update.
        eCurrentState = EUnitState.state_Action;

    }

    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();
        // Casting visuals are client-side only, so only clients subscribe to the casting notify.
        oEntity.AnimatorHandler.EventAnimationCastingNotify.AddListener(OnAnimationCastingStartNotify);
    }

    public override void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        base.OnAnimationActionNotify(type, currentState, source);
    }

    public void OnAnimationCastingStartNotify(bool startCasting)
    {
        if (startCasting)
        {
            if (CastingEffect)
            {
                // Parented to the unit so the effect follows it. The 3 second timed destroy
                // removes it even if the stop notify never arrives, and a stop notify removes it
                // sooner.
                _castingFxObject = Instantiate(CastingEffect, transform);
                Destroy(_castingFxObject, 3f);
            }
        }
        else
        {
            if (_castingFxObject)
            {
                Destroy(_castingFxObject);
            }
        }
    }

    private void Update()
    {
        // Dead units keep their last animation and are not turned.
        if (oUnit.AnimatorHandler.IsDead || oUnit.HealthComponent.GetHealth() <= 0)
        {
            return;
        }
        RotateTowards();
    }

    private void RotateTowards()
    {

        // Crowd control takes precedence over the healing animation.
        if (oEntity.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_CCed) || _crowdControlState != ECrowdControl.CC_None)
            return;

        if (IsMoving) // is moving
        {
            oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }

        if (_currentActionTarget != null)
        {
            // Pure clients trust the synced target and only use it to pick the animation. The
            // server also requires the unit to be within 0.5 of its move destination and the
            // target within fHealingRange, so it does not start healing mid-walk. Both sides then
            // revalidate with a 1.2 times range, e.g. fHealingRange 1 allows 1.2, so small drift
            // does not cancel a heal.
            if ((WarpartyNetworkBehaviour.isClient && WarpartyNetworkBehaviour.isServer == false) || 
                ((WarpartyNetworkBehaviour.isServer && Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, transform.position) < 0.5f) && 
                (Vector3.Distance(_currentActionTarget.transform.position, transform.position) < fHealingRange)))
            {
                EntityHealthComponent oAttackTarget = _currentActionTarget.GetComponent<EntityHealthComponent>();
                // Full-health, dead or cleanup-marked targets switch back to Neutral, which stops
                // the action animation and with it the heal notifies.
                if (oAttackTarget != null && oAttackTarget.GetHealth() > 0 && oAttackTarget.GetHealth() < oAttackTarget.GetMaxHealth()
                    && IsWithinDistanceOfEntity(oAttackTarget, fHealingRange * 1.2f) && !oAttackTarget.oEntity.bMarkedForCleanup)
                {
                    oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Action);

                    // Only the server changes rotation here; because the Lerp factor scales with
                    // frame time, the turn eases in over several frames rather than snapping.
                    if (WarpartyNetworkBehaviour.isServer)
                    {
                        Vector3 vTargetDir = oAttackTarget.transform.position - transform.position;
                        Quaternion qRot = Quaternion.LookRotation(vTargetDir, Vector3.up);

                        transform.rotation = Quaternion.Lerp(transform.rotation, qRot, LOOKAT_ROTATION_SPEED * Time.deltaTime);
                    }
                }
                else
                {
                    oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
                }
            }
        }
        else
        {
            if (_currentActionTarget == null)
            {
                oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
                return;
            }
        }
    }

    public override void RemoveFromSequence(int index)
    {
        base.RemoveFromSequence(index);
        // Removing a command ends any heal it started, so the next queued own unit can be followed
        // again.
        _wasHealingTarget = false;
    }

    #endregion

    #region Movement
    public override void HandleAttackSequence()
    {
        // Only the first queued command is handled, and it stays queued until one of the branches
        // below removes it.
        if (AttackSequenceTargets.Count > 0)
        {
            SequenceCommands op = AttackSequenceTargets[0];
            if (op.IsPatrolMove && op.PatrolPositions.Count > 0)
            {
                HandlePatrolMovement(op);
            }
            else if (op.Position != Vector3.zero)
            {
                HandleMove(op);

            }
            else if (op.Target != null)
            {
                // An own, non-building, damaged unit is healed directly. Because AiUpdate runs
                // this after FindHealTarget, the command overrides the automatic pick.
                if (op.Target.HasHealthComponent && !op.Target.HasBuildingComponent && op.Target.GetOwner() == GetOwner() && op.Target.HealthComponent.GetHealth() < op.Target.HealthComponent.GetMaxHealth())
                {
                    _wasHealingTarget = true;
                    AttackMove = false;
                    AttackCommandLocation = op.Target.transform.position;
                    oCurrentTarget = op.Target.HealthComponent;
                    GoToState(EUnitState.state_Action);
                }
                else if (op.Target.GetOwner() == GetOwner() && !_wasHealingTarget)
                {
                    // An own unit that needs no heal is followed instead, unless it is dead, in
                    // which case the command is dropped.
                    if (op.Target.HasAnimatorHandler && op.Target.AnimatorHandler.IsDead)
                    {
                        RemoveFromSequence(0);
                        return;
                    }

                    // The move is reissued only when the followed unit has changed position, so a
                    // new path is not requested every update.
                    if (_lastTargetPosition != op.Target.transform.position)
                    {
                        GoToState(EUnitState.state_Sentry);
                        _lastTargetPosition = op.Target.transform.position;
                        HandleMoveCommand(_lastTargetPosition);

                    }
                }
                else if (op.Target.GetOwner() != GetOwner())
                {
                    // An enemy target is approached in attack-move. Dead units, berry bushes and
                    // crystals end the command, and the unit holds its current spot instead.
                    if ((op.Target.HasAnimatorHandler && op.Target.AnimatorHandler.IsDead) || op.Target.BuildingEntityType == BuildingEntityType.ET_BerryBush || op.Target.BuildingEntityType == BuildingEntityType.ET_Crystal)
                    {
                        GoToState(EUnitState.state_Sentry);
                        vSentryPosition = transform.position;
                        AttackCommandLocation = vSentryPosition;
                        AttackMove = false;
                        oCurrentTarget = null;
                        RemoveFromSequence(0);
                        return;
                    }
                    AttackCommandLocation = op.Target.transform.position;
                    ActionTarget = op.Target;
                    AttackMove = true;
                }
                else
                {
                    // Reached for an own target once a heal has started on it and the unit no
                    // longer qualifies, e.g. when healed to full; this ends the command.
                    RemoveFromSequence(0);
                }
            }
            else
            {
                RemoveFromSequence(0);
            }
        }
    }
    #endregion

    /// <summary>
    /// Step order matters: detection refreshes the candidates before FindHealTarget reads them, and
    /// queued commands run after that so explicit orders win.
    /// </summary>
    public override void AiUpdate()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call AiUpdate on a non-master client");
            return;
        }
        UpdateIsMoving();
        // Stunned, dead or non-player-team units, and units whose owner has stopped playing, skip
        // all decisions. UpdateIsMoving above still runs, so IsMoving stays current.
        if (_crowdControlState == ECrowdControl.CC_Stun || oUnit.AnimatorHandler.IsDead || oEntity.eTeamSetting != BaseEntity.EentityTeams.TEAM_Player || GetOwner().eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            return;
        }

        HandleDetection();

        FindHealTarget();

        HandleAttackSequence();

        switch (eCurrentState)
        {
            case EUnitState.state_Action:
                HandleStateAction();

                break;
            case EUnitState.state_Sentry:

                HandleStateSentry();

                break;
        }
    }

    #region Detection
    /// <summary>
    /// Takes oLastDetectedAlly only while it is alive, below max health and not marked for cleanup.
    /// Otherwise it clears the target, which sends HandleStateAction back to Sentry.
    /// </summary>
    protected void FindHealTarget()
    {
        if (oLastDetectedAlly != null && oLastDetectedAlly.GetHealth() > 0 && oLastDetectedAlly.GetHealth() < oLastDetectedAlly.GetMaxHealth() && !oLastDetectedAlly.oEntity.bMarkedForCleanup)
        {
            oCurrentTarget = oLastDetectedAlly;
        }
        else
        {
            oCurrentTarget = null;
        }
    }
    #endregion

    #region Commands
    public override void HandleWayPointClickCommand(Vector3 waypointLocation, BaseEntity mouseoverEntity, bool attackMove, bool patrolMove, bool isRepairCommand, Vector3? displayPosition = null)
    {
        // An off-navmesh waypoint is replaced by the point the check returns.
        if (!Utility.IsPointOnNavmesh(waypointLocation, 0, out Vector3 pointInNavmesh))
        {
            waypointLocation = pointInNavmesh;
        }

        // An entity under the cursor takes precedence over the ground point, and a missing
        // displayPosition is passed as Vector3.zero. Waypoint commands append to the queue rather
        // than replacing it.
        if (mouseoverEntity)
        {
            AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, !displayPosition.HasValue ? Vector3.zero : displayPosition.Value);
        }
        else
        {
            AddToSequence(waypointLocation, attackMove, patrolMove, isRepairCommand, !displayPosition.HasValue ? Vector3.zero : displayPosition.Value);
        }
    }

    public override void HandleClickCommand(Vector3 hit, BaseEntity mouseoverEntity, bool attackMove, bool patrolMove, bool isRepairCommand, Vector3? displayPosition = null)
    {
        // A plain click replaces the whole queue before the stun check, so a stunned unit loses
        // its old orders and ignores the new one.
        ClearSequence();
        if (_crowdControlState == ECrowdControl.CC_Stun)
            return;

        if (!Utility.IsPointOnNavmesh(hit, 0, out Vector3 pointInNavmesh))
        {
            hit = pointInNavmesh;
        }

        // The unit enters Sentry first; HandleAttackSequence may switch it to Action on the next
        // AI update.
        GoToState(EUnitState.state_Sentry);

        if (mouseoverEntity)
        {
            AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, !displayPosition.HasValue ? Vector3.zero : displayPosition.Value);
        }
        else
        {
            AddToSequence(hit, attackMove, patrolMove, isRepairCommand, !displayPosition.HasValue ? Vector3.zero : displayPosition.Value);
        }
    }
    #endregion

    #region State Machine
    protected override void HandleStateAction()
    {
        if (oCurrentTarget == null)
        {
            oCurrentTarget = null;
            GoToState(EUnitState.state_Sentry);
            return;
        }


        // Once in range, movement is cleared and the spot stored as vSentryPosition, so a later
        // Sentry state holds here. The unit then turns by blending its old rotation with the
        // LookAt result.
        if (DistanceToEntity(oCurrentTarget) < fHealingRange)
        {
            vSentryPosition = transform.position;
            MoveBehaviourAstar.ClearMoveCommands();
            Quaternion rotation = transform.rotation;
            transform.LookAt(oCurrentTarget.transform);
            transform.rotation = Quaternion.Lerp(rotation, transform.rotation, targetReachedValidationDistance);
            return;
        }

        // Out of range, the unit keeps pathing to the target's GameObject, but only while
        // _attackState is nonzero.
        if (_attackState != 0)
            MoveBehaviourAstar.HandleMoveCommand(oCurrentTarget.gameObject);

    }

    protected override void HandleStateSentry()
    {
        // Three cases follow: an enemy ActionTarget from a command, an attack-move with no
        // ActionTarget, or idling at the sentry position.
        if (ActionTarget)
        {
            // Within fSearchTargetRange the unit stops and ends attack-move. It enters Action only
            // if the heal target is already inside fHealingRange; otherwise it forgets that
            // target.
            if (DistanceToEntity(ActionTarget) < fSearchTargetRange)
            {
                vSentryPosition = transform.position;
                MoveBehaviourAstar.ClearMoveCommands(false);
                AttackMove = false;
                if (oCurrentTarget != null && IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange))
                {
                    GoToState(EUnitState.state_Action);

                }
                else
                {
                    oCurrentTarget = null;
                }
            }
            else
            {

                if (_attackState != 0)
                    HandleMoveCommand(ActionTarget.transform.position);
            }
        }
        else if (AttackMove)
        {
            // During attack-move, the unit stops to heal only a living, damaged target already in
            // range; otherwise it forgets the target and keeps moving.
            if (oCurrentTarget != null && oCurrentTarget.GetHealth() > 0 && oCurrentTarget.GetHealth() < oCurrentTarget.GetMaxHealth() && IsWithinDistanceOfEntity(oCurrentTarget, fHealingRange))
            {
                vSentryPosition = transform.position;
                MoveBehaviourAstar.ClearMoveCommands();
                GoToState(EUnitState.state_Action);

            }
            else
            {
                oCurrentTarget = null;
            }
        }
        else if (Vector3.Distance(transform.position, vSentryPosition) < targetReachedValidationDistance)
        {
            // At the sentry spot (within targetReachedValidationDistance) the unit stops and
            // switches to Action for any set target, and HandleStateAction approaches it if it is
            // distant.
            vSentryPosition = transform.position;
            MoveBehaviourAstar.ClearMoveCommands(false);
            if (oCurrentTarget != null)
            {
                GoToState(EUnitState.state_Action);
            }
            else
            {
                oCurrentTarget = null;
            }
        }
    }
    #endregion

    #region Detection

    public override float CalculateMaximumDetectionRange()
    {
        // Attack-move scales the range by VisionReductionForAttackMove, e.g. vision 10 with a
        // factor of 0.5 gives 5; the result is also stored in MaxRange.
        if (AttackMove)
        {
            MaxRange = oEntity.ActualVisionRange * VisionReductionForAttackMove;

        }
        else
        {
            MaxRange = oEntity.ActualVisionRange;
        }
        return MaxRange;
    }

    public override void HandleDetection(bool force = false)
    {
        // With cheats allowed and the local player in tourist mode, detection is skipped and the
        // unit is held in Neutral.
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }

        #region Grid scan for enemies and heal targets
        // Scans are spaced by _detectionRefreshFrameInterval, measured against Time.time in
        // seconds; force bypasses the wait.
        if (force || _LastDetectionTimestamp + _detectionRefreshFrameInterval <= Time.time)
        {
            _LastDetectionTimestamp = Time.time;
            _attackEntities.Clear();
            _healEntities.Clear();

            int iXGrid;

            // The cast truncates before the integer division, giving 5-unit cells: x 12.7 becomes
            // 12, so cell 2; x -3.2 becomes -3, so cell 0.
            iXGrid = (int)transform.position.x / 5;
            int iYGrid = (int)transform.position.z / 5;

            GridSystem.FindAllUnitsWithinRange(iXGrid, iYGrid, oEntity, oEntity.ActualVisionRange, ref _attackEntities, ref _healEntities);

            // Each candidate is offered in turn and the Set methods keep the best one seen;
            // SetNearestAlly and SetNearestTarget run once after every candidate has been offered.
            foreach (BaseEntity unit in _attackEntities)
            {
                SetDetectedUnit(unit.HealthComponent);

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



    public override void SetDetectedUnit(EntityHealthComponent detectedUnit)
    {
        if (detectedUnit)
        {
            // Candidates with a lower AttackPriorityValue than the last detected unit or the
            // current pick are skipped. Among the rest, only a strictly closer one replaces the
            // pick, so on equal distance the earlier candidate stays.
            if (oLastDetectedEntity != null && detectedUnit.oEntity.AttackPriorityValue < oLastDetectedEntity.oEntity.AttackPriorityValue)
            {
                return;
            }
            if (_detectedUnit != null && detectedUnit.oEntity.AttackPriorityValue < _detectedUnit.oEntity.AttackPriorityValue)
            {
                return;
            }

            float fDistance = IsValidEnemyTarget(detectedUnit);
            if (fDistance >= 0 && DistanceToNearestUnit > fDistance)
            {
                _detectedUnit = detectedUnit;
                DistanceToNearestUnit = fDistance;
            }


        }
    }

    protected override float IsValidEnemyTarget(EntityHealthComponent target)
    {
        // Returns -1 for targets beyond vision range or with no health, and the distance
        // otherwise, which is why callers test fDistance >= 0.
        float dis = DistanceToEntity(target.oEntity);
        if (dis > oEntity.ActualVisionRange || target.GetHealth() <= 0)
        {
            return -1;
        }
        return dis;
    }

    public override void SetDetectedAlly(EntityHealthComponent detectedAlly)
    {
        if (detectedAlly && !detectedAlly.oEntity.bMarkedForCleanup)
        {
            float fDistance = IsValidAllyTarget(detectedAlly);

            if (fDistance >= 0)
            {
                // The first valid ally is taken. A later ally replaces it only with a strictly
                // lower health-to-max ratio, so the most wounded ally wins regardless of distance,
                // and DistanceToNearestAlly records that ally's distance.
                if (!_detectedAlly)
                {
                    _detectedAlly = detectedAlly;
                    DistanceToNearestAlly = fDistance;
                }
                else if (_detectedAlly.GetHealth() / _detectedAlly.GetMaxHealth() > detectedAlly.GetHealth() / detectedAlly.GetMaxHealth())
                {
                    _detectedAlly = detectedAlly;
                    DistanceToNearestAlly = fDistance;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Overridden without calling base, so the inherited reaction to hits is skipped entirely.
    /// </summary>
    public override void OnDamage(BaseEntity source, float iAmount, EDamageType damagetype)
    {
        // heal units don't react to being hit
    }
}
