using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Base of every unit AI. It detects enemies and allies around the unit, takes the player's and the
/// AI's orders (click, waypoint, move, attack, interact, hold, stop, stance), keeps the timed crowd
/// control of the unit and forwards the animator's action notifies and the unit's death to the
/// subclasses. AiUpdate is ticked by Entity_Unit on the server.
/// </summary>
public class EntityAiBehaviour : BaseEntityComponent
{
    #region Nested types

    /// <summary>
    /// The unit's stance. Value 0 (StandGround) never chases a target.
    /// </summary>
    public enum UnitAttackState
    {
        StandGround = 0,
        Passive,
        Defensive,
        Aggressive
    }

    /// <summary>
    /// One queued order: a position to move to (or to patrol between), or a target to attack or
    /// follow, or a building to construct. Entries are changed in place by the behaviours.
    /// </summary>
    [System.Serializable]
    public class SequenceCommands
    {
        public BaseEntity Target;
        public Vector3 Position;
        public List<Vector3> PatrolPositions = new List<Vector3>();
        public bool IsPatrolMove;
        public bool IsAttackMove;
        public bool IsRepairCommand;
        public Vector3 DisplayPosition;
        public EntityConstructionAbilityCollectionComponent.ConstructionQueueItem QueueAbility;
    }

    #endregion

    #region Variables

    [Header("Detection")]
    /// <summary>
    /// Share of the vision range used to pick up targets while attack-moving.
    /// </summary>
    public float VisionReductionForAttackMove = 1f;
    /// <summary>
    /// Share of the vision range used to pick up targets in the aggressive stance.
    /// </summary>
    public float VisionReductionForAutoAttack = 1f;
    /// <summary>
    /// Share of the vision range used to pick up targets in the defensive stance.
    /// </summary>
    public float VisionReductionForDefensive = 0.75f;
    /// <summary>
    /// A defensive unit that got further than this from its spot walks back.
    /// </summary>
    public float DefensiveReturnDistance = 10f;
    /// <summary>
    /// Seconds between two detection scans.
    /// </summary>
    [SerializeField]
    protected float _detectionRefreshFrameInterval = 0.5f;

    [HideInInspector]
    public float MaxRange;

    /// <summary>
    /// Orders worked off in sequence (moves, attacks, patrols, constructions).
    /// </summary>
    [HideInInspector]
    public List<SequenceCommands> AttackSequenceTargets = new List<SequenceCommands>();
    /// <summary>
    /// While set, no new order changes the sequence.
    /// </summary>
    [HideInInspector]
    public bool LockAttackSequence = false;

    protected UnitAttackState _attackState = UnitAttackState.Aggressive;
    protected ECrowdControl _crowdControlState = ECrowdControl.CC_None;
    protected float _crowdControlEndTime = 0f;

    protected EntityHealthComponent _detectedUnit;
    protected EntityHealthComponent _detectedAlly;
    protected EntityHealthComponent oLastDetectedAlly;
    protected float DistanceToNearestUnit = float.MaxValue;
    protected float DistanceToNearestAlly = float.MaxValue;
    protected float _LastDetectionTimestamp = float.MinValue;

    /// <summary>
    /// The enemy this unit has picked up; the object is kept beside it and synced to clients.
    /// </summary>
    private EntityHealthComponent m_oLastDetectedEntity;
    protected GameObject oLastDetectedEntityObject;

    private bool m_bIsMoving;
    private Vector3 m_vLastPosition;
    private bool m_bHasLastPosition = false;
    private int m_iLastMoveCheckFrame = -1;

    private Entity_Unit m_oUnit;
    private EntityMoveBehaviourAstar m_oMoveBehaviourAstar;

    private List<EntityConstructionAbilityCollectionComponent.RallyPointPositions> m_aDelayedCommands;
    private List<BaseEntity> m_aDetectedEnemies = new List<BaseEntity>();
    private List<BaseEntity> m_aDetectedAllies = new List<BaseEntity>();
    private bool m_bSubscribedToAnimator = false;
    private bool m_bSubscribedToDeath = false;
    private Coroutine m_oCrowdControlRoutine;

    #endregion

    #region Properties

    /// <summary>
    /// The unit this behaviour drives.
    /// </summary>
    public Entity_Unit oUnit
    {
        get
        {
            if (m_oUnit == null)
            {
                m_oUnit = GetComponent<Entity_Unit>();
            }
            return m_oUnit;
        }
    }

    /// <summary>
    /// The unit's path follower. Only the server has one: it removes itself on clients.
    /// </summary>
    public EntityMoveBehaviourAstar MoveBehaviourAstar
    {
        get
        {
            if (m_oMoveBehaviourAstar == null)
            {
                m_oMoveBehaviourAstar = GetComponent<EntityMoveBehaviourAstar>();
            }
            return m_oMoveBehaviourAstar;
        }
    }

    public EntityHealthComponent oLastDetectedEntity
    {
        get { return m_oLastDetectedEntity; }
        set
        {
            m_oLastDetectedEntity = value;
            oLastDetectedEntityObject = value != null ? value.gameObject : null;
        }
    }

    /// <summary>
    /// Whether the unit moved since the last check. The server measures it, clients get it synced.
    /// </summary>
    public bool IsMoving
    {
        get { return m_bIsMoving; }
        protected set { m_bIsMoving = value; }
    }

    #endregion

    #region Initialization

    public override void SharedPostOwnershipInit()
    {
        base.SharedPostOwnershipInit();
        SubscribeToEntityEvents();
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();
        SubscribeToEntityEvents();
        m_vLastPosition = transform.position;
        m_bHasLastPosition = true;
    }

    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();
        SubscribeToEntityEvents();
    }

    /// <summary>
    /// Nothing else listens for these two events on the unit's behalf: the animator's action
    /// notifies (attacks, heals, interactions fire from animation events, on every peer) and the
    /// unit's death.
    /// </summary>
    protected void SubscribeToEntityEvents()
    {
        if (!m_bSubscribedToAnimator && oEntity != null && oEntity.HasAnimatorHandler)
        {
            oEntity.AnimatorHandler.EventOnAnimationActionNotify.AddListener(OnAnimationActionNotify);
            m_bSubscribedToAnimator = true;
        }
        if (!m_bSubscribedToDeath && oEntity != null)
        {
            oEntity.EventOnDeath.AddListener(OnEntityDied);
            m_bSubscribedToDeath = true;
        }
    }

    #endregion

    #region Networking

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            PhotonView oTargetView = oLastDetectedEntityObject != null ? oLastDetectedEntityObject.GetComponent<PhotonView>() : null;
            stream.SendNext(oTargetView != null ? oTargetView.ViewID : -1);
            stream.SendNext(IsMoving);
            stream.SendNext((int)_attackState);
            stream.SendNext((int)_crowdControlState);
        }
        if (stream.IsReading)
        {
            int iTargetViewId = (int)stream.ReceiveNext();
            PhotonView oTargetView = iTargetViewId >= 0 ? PhotonView.Find(iTargetViewId) : null;
            if (oTargetView != null)
                oLastDetectedEntity = oTargetView.GetComponent<EntityHealthComponent>();
            else
                oLastDetectedEntity = null;
            IsMoving = (bool)stream.ReceiveNext();
            _attackState = (UnitAttackState)(int)stream.ReceiveNext();
            _crowdControlState = (ECrowdControl)(int)stream.ReceiveNext();
        }
    }

    #endregion

    #region AI update

    /// <summary>
    /// Ticked by Entity_Unit on the server while the unit is neither stunned nor feared. Measures
    /// movement, ends timed crowd control and scans for targets.
    /// </summary>
    public virtual void AiUpdate()
    {
        UpdateIsMoving();
        RefreshCrowdControl();

        if (oEntity.HasAnimatorHandler && oEntity.AnimatorHandler.IsDead)
            return;

        HandleDetection();

        // The Warparty behaviours work off the sequence themselves.
        if (!(this is EntityAiBehaviourWarparty) && AttackSequenceTargets.Count > 0)
        {
            HandleWayPointCommand();
        }
    }

    /// <summary>
    /// Sets IsMoving from how far the unit moved since the last call.
    /// </summary>
    protected void UpdateIsMoving()
    {
        // Several overrides call this and base.AiUpdate in the same tick; measure once per frame.
        if (m_iLastMoveCheckFrame == Time.frameCount)
            return;
        m_iLastMoveCheckFrame = Time.frameCount;

        Vector3 vPosition = transform.position;
        if (!m_bHasLastPosition)
        {
            m_vLastPosition = vPosition;
            m_bHasLastPosition = true;
        }
        Vector3 delta = vPosition - m_vLastPosition;
        delta.y = 0f;
        IsMoving = delta.sqrMagnitude > 0.0001f;
        m_vLastPosition = vPosition;
    }

    #endregion

    #region Detection

    /// <summary>
    /// Scans the grid around the unit (at most every _detectionRefreshFrameInterval seconds unless
    /// forced): every enemy goes through SetDetectedUnit, every ally through SetDetectedAlly, and
    /// the best of each becomes oLastDetectedEntity / oLastDetectedAlly.
    /// </summary>
    public virtual void HandleDetection(bool force = false)
    {
        if (!force && _LastDetectionTimestamp + _detectionRefreshFrameInterval > Time.time)
            return;
        _LastDetectionTimestamp = Time.time;

        if (LevelGameState.Instance != null && LevelGameState.Instance.bEnemyDetectionDisabled)
            return;

        m_aDetectedEnemies.Clear();
        m_aDetectedAllies.Clear();
        float fRange = CalculateMaximumDetectionRange();

        if (GridSystem.isInit && WarpartyPUNGameSettingsManager.Instance && WarpartyPUNGameSettingsManager.Instance.FinishedLoading)
        {
            GridSystem.FindAllUnitsWithinRange((int)transform.position.x / GridSystem.GridSize, (int)transform.position.z / GridSystem.GridSize,
                oEntity, fRange, ref m_aDetectedEnemies, ref m_aDetectedAllies);
        }
        else if (LevelCollectionManager.Instance != null)
        {
            // Without the grid, every entity of the level is checked.
            foreach (BaseEntity oOther in LevelCollectionManager.Instance.aAllEntities)
            {
                if (oOther == null || oOther == oEntity || !oOther.HasHealthComponent || oOther.bMarkedForCleanup)
                    continue;
                if (!oEntity.IsWithinDistanceOfEntity(oOther, fRange))
                    continue;
                if (!oEntity.IsAllied(oOther))
                    m_aDetectedEnemies.Add(oOther);
                else if (oOther.GetOwner() == oEntity.GetOwner() && !oOther.HasBuildingComponent)
                    m_aDetectedAllies.Add(oOther);
            }
        }

        foreach (BaseEntity oEnemy in m_aDetectedEnemies)
        {
            if (oEnemy != null)
                SetDetectedUnit(oEnemy.HealthComponent);
        }
        foreach (BaseEntity oAlly in m_aDetectedAllies)
        {
            if (oAlly != null)
                SetDetectedAlly(oAlly.HealthComponent);
        }

        SetNearestAlly();
        SetNearestTarget();
    }

    /// <summary>
    /// Keeps the nearest valid enemy of this scan.
    /// </summary>
    public virtual void SetDetectedUnit(EntityHealthComponent detectedUnit)
    {
        if (detectedUnit == null)
            return;

        float fDistance = IsValidEnemyTarget(detectedUnit);
        if (fDistance >= 0 && fDistance < DistanceToNearestUnit)
        {
            _detectedUnit = detectedUnit;
            DistanceToNearestUnit = fDistance;
        }
    }

    /// <summary>
    /// Keeps the nearest valid ally of this scan.
    /// </summary>
    public virtual void SetDetectedAlly(EntityHealthComponent detectedAlly)
    {
        if (detectedAlly == null)
            return;

        float fDistance = IsValidAllyTarget(detectedAlly);
        if (fDistance >= 0 && fDistance < DistanceToNearestAlly)
        {
            _detectedAlly = detectedAlly;
            DistanceToNearestAlly = fDistance;
        }
    }

    /// <summary>
    /// Makes the enemy found by this scan the current one. When none was found, a current enemy
    /// that is no longer valid (dead, gone, out of range) is dropped.
    /// </summary>
    protected void SetNearestTarget()
    {
        if (_detectedUnit != null)
        {
            oLastDetectedEntity = _detectedUnit;
        }
        else if (oLastDetectedEntity != null && IsValidEnemyTarget(oLastDetectedEntity) < 0)
        {
            oLastDetectedEntity = null;
        }
        _detectedUnit = null;
        DistanceToNearestUnit = float.MaxValue;
    }

    protected void SetNearestAlly()
    {
        if (_detectedAlly != null)
        {
            oLastDetectedAlly = _detectedAlly;
        }
        else if (oLastDetectedAlly != null && IsValidAllyTarget(oLastDetectedAlly) < 0)
        {
            oLastDetectedAlly = null;
        }
        _detectedAlly = null;
        DistanceToNearestAlly = float.MaxValue;
    }

    /// <summary>
    /// The distance to the target if it is a living, attackable enemy within detection range;
    /// otherwise -1.
    /// </summary>
    protected virtual float IsValidEnemyTarget(EntityHealthComponent target)
    {
        if (target == null || target.oEntity == null || target.oEntity == oEntity || target.oEntity.bMarkedForCleanup)
            return -1;
        if (target.GetHealth() <= 0 || !target.bAttackable)
            return -1;
        if (target.oEntity.HasAnimatorHandler && target.oEntity.AnimatorHandler.IsDead)
            return -1;
        if (oEntity.IsAllied(target.oEntity))
            return -1;

        float fDistance = oEntity.DistanceToEntity(target.oEntity);
        if (fDistance > CalculateMaximumDetectionRange())
            return -1;
        return fDistance;
    }

    /// <summary>
    /// The distance to the target if it is a living ally within vision range; otherwise -1.
    /// </summary>
    protected float IsValidAllyTarget(EntityHealthComponent target)
    {
        if (target == null || target.oEntity == null || target.oEntity == oEntity || target.oEntity.bMarkedForCleanup)
            return -1;
        if (target.GetHealth() <= 0 || !oEntity.IsAllied(target.oEntity))
            return -1;

        float fDistance = oEntity.DistanceToEntity(target.oEntity);
        if (fDistance > oEntity.ActualVisionRange)
            return -1;
        return fDistance;
    }

    /// <summary>
    /// How far this unit looks for targets in its current stance; never less than its weapon's
    /// reach.
    /// </summary>
    public virtual float CalculateMaximumDetectionRange()
    {
        float fReduction;
        switch (_attackState)
        {
            case UnitAttackState.Aggressive:
                fReduction = VisionReductionForAutoAttack;
                break;
            case UnitAttackState.Defensive:
                fReduction = VisionReductionForDefensive;
                break;
            default:
                fReduction = 1f;
                break;
        }

        MaxRange = oEntity.ActualVisionRange * fReduction;
        if (oEntity.HasWeaponComponent)
        {
            if (_attackState == UnitAttackState.Passive || _attackState == UnitAttackState.StandGround)
                MaxRange = oEntity.WeaponComponent.MaximumRange;
            else
                MaxRange = Mathf.Max(MaxRange, oEntity.WeaponComponent.MinimumRange);
        }
        return MaxRange;
    }

    #endregion

    #region Commands

    /// <summary>
    /// A right click: attack an enemy under the cursor, otherwise move to the clicked point.
    /// </summary>
    public virtual void HandleClickCommand(Vector3 hit, BaseEntity mouseOverEntity = null, bool attackMove = false, bool patrolMove = false, bool isRepairCommand = false, Vector3? displayPosition = null)
    {
        if (LockAttackSequence || IsCrowdControlled(ECrowdControl.CC_Stun))
            return;

        ClearWayPoints();

        // The order heads the sequence, so shift-clicked orders wait until it is done.
        if (mouseOverEntity != null && mouseOverEntity.HasHealthComponent && !oEntity.IsAllied(mouseOverEntity))
        {
            HandleActionCommand(mouseOverEntity);
            AttackSequenceTargets.Add(new SequenceCommands { Target = mouseOverEntity, IsAttackMove = attackMove, DisplayPosition = displayPosition ?? hit });
        }
        else
        {
            HandleMoveCommand(hit);
            AttackSequenceTargets.Add(new SequenceCommands { Position = hit, IsAttackMove = attackMove, DisplayPosition = displayPosition ?? hit });
        }
    }

    /// <summary>
    /// A shift click: queues the order behind the ones already given.
    /// </summary>
    public virtual void HandleWayPointClickCommand(Vector3 waypointLocation, BaseEntity mouseOverEntity = null, bool attackMove = false, bool patrolMove = false, bool isRepairCommand = false, Vector3? displayPosition = null)
    {
        if (LockAttackSequence)
            return;

        SequenceCommands oCommand = new SequenceCommands
        {
            Position = mouseOverEntity != null ? Vector3.zero : waypointLocation,
            Target = mouseOverEntity,
            IsAttackMove = attackMove,
            IsPatrolMove = patrolMove,
            IsRepairCommand = isRepairCommand,
            DisplayPosition = displayPosition ?? waypointLocation
        };
        if (patrolMove)
            oCommand.PatrolPositions.Add(waypointLocation);
        AttackSequenceTargets.Add(oCommand);
    }

    /// <summary>
    /// Works off the head of the queued orders: attack its target or walk to its position, and
    /// take the next order once the unit got there.
    /// </summary>
    protected virtual void HandleWayPointCommand()
    {
        if (AttackSequenceTargets.Count == 0)
            return;

        SequenceCommands oCurrent = AttackSequenceTargets[0];
        if (oCurrent == null)
        {
            AttackSequenceTargets.RemoveAt(0);
            return;
        }

        if (oCurrent.Target != null)
        {
            bool bTargetGone = oCurrent.Target.bMarkedForCleanup || !oCurrent.Target.HasHealthComponent || oCurrent.Target.HealthComponent.GetHealth() <= 0;
            if (bTargetGone || oEntity.IsAllied(oCurrent.Target))
            {
                AttackSequenceTargets.RemoveAt(0);
                return;
            }
            if (oLastDetectedEntity != oCurrent.Target.HealthComponent)
                HandleActionCommand(oCurrent.Target);
            return;
        }

        if (oEntity.IsWithinDistanceOfPoint(oCurrent.Position, 0.5f))
        {
            AttackSequenceTargets.RemoveAt(0);
            return;
        }
        if (MoveBehaviourAstar != null && (MoveBehaviourAstar.CurrentMovingToLocation - oCurrent.Position).sqrMagnitude > 0.01f)
            HandleMoveCommand(oCurrent.Position, !oCurrent.IsAttackMove);
    }

    /// <summary>
    /// Walks to the point (server side pathing); drops the current target unless told otherwise.
    /// </summary>
    public virtual void HandleMoveCommand(Vector3 moveTarget, bool clearActionTarget = true)
    {
        if (clearActionTarget)
        {
            oLastDetectedEntity = null;
        }
        if (isServer && MoveBehaviourAstar != null)
        {
            MoveBehaviourAstar.HandleMoveCommand(moveTarget);
        }
    }

    /// <summary>
    /// Walks after an object.
    /// </summary>
    public virtual void HandleMoveCommand(Transform moveTarget)
    {
        if (moveTarget == null)
            return;
        if (isServer && MoveBehaviourAstar != null)
        {
            MoveBehaviourAstar.HandleMoveCommand(moveTarget.gameObject);
        }
    }

    /// <summary>
    /// Makes the target the unit's current enemy.
    /// </summary>
    public virtual void HandleActionCommand(BaseEntity target)
    {
        if (target == null || !target.HasHealthComponent)
            return;

        oLastDetectedEntity = target.HealthComponent;
        DistanceToNearestUnit = oEntity.DistanceToEntity(target);
    }

    /// <summary>
    /// Walks to an interactable object.
    /// </summary>
    public virtual void HandleInteractionCommand(EntityInteractComponent targetInteractable)
    {
        if (targetInteractable == null)
            return;
        HandleMoveCommand(targetInteractable.transform.position);
    }

    /// <summary>
    /// Stops where the unit stands and keeps its spot.
    /// </summary>
    public virtual void HandleHoldCommand()
    {
        ClearWayPoints();
        if (MoveBehaviourAstar != null)
        {
            MoveBehaviourAstar.ClearMoveCommands(false);
        }
    }

    /// <summary>
    /// Queues the rally points of the building that produced this unit; they are given as orders
    /// once the unit is fully set up.
    /// </summary>
    public void AddDelayedCommand(List<EntityConstructionAbilityCollectionComponent.RallyPointPositions> rallyPoints)
    {
        if (rallyPoints == null || rallyPoints.Count == 0)
            return;
        m_aDelayedCommands = new List<EntityConstructionAbilityCollectionComponent.RallyPointPositions>(rallyPoints);
        StartCoroutine(IssueDelayedCommands());
    }

    private IEnumerator IssueDelayedCommands()
    {
        // Waits until the unit is fully set up (at most a second), then gives the orders.
        float fGiveUpTime = Time.time + 1f;
        do
        {
            yield return null;
        }
        while (!oEntity.bHasFullyInitializedServer && Time.time < fGiveUpTime);

        if (m_aDelayedCommands == null || oEntity.bMarkedForCleanup)
            yield break;
        List<EntityConstructionAbilityCollectionComponent.RallyPointPositions> aCommands = m_aDelayedCommands;
        m_aDelayedCommands = null;
        IssueRallyCommands(aCommands);
    }

    protected void IssueRallyCommands(List<EntityConstructionAbilityCollectionComponent.RallyPointPositions> rallyPoints)
    {
        for (int i = 0; i < rallyPoints.Count; i++)
        {
            EntityConstructionAbilityCollectionComponent.RallyPointPositions oPoint = rallyPoints[i];
            if (oPoint == null)
                continue;
            BaseEntity oTarget = oPoint.Target;
            Vector3 vPosition = oTarget != null ? oTarget.transform.position : oPoint.Position;
            if (i == 0)
                HandleClickCommand(vPosition, oTarget, false, false, false, vPosition);
            else
                HandleWayPointClickCommand(vPosition, oTarget, false, false, false, vPosition);
        }
    }

    protected void ClearWayPoints()
    {
        if (LockAttackSequence)
            return;
        AttackSequenceTargets.Clear();
    }

    #endregion

    #region Stop

    /// <summary>
    /// Asks the server to stop this unit.
    /// </summary>
    public virtual void CmdStopCommand()
    {
        Command("PUNCmdStopCommand");
    }

    [PunRPC]
    public virtual void PUNCmdStopCommand()
    {
        RpcStopCommand();
        StopCommand();
    }

    /// <summary>
    /// Drops every order and target and stands still.
    /// </summary>
    public virtual void StopCommand()
    {
        ClearWayPoints();
        oLastDetectedEntity = null;
        if (isServer && MoveBehaviourAstar != null)
        {
            MoveBehaviourAstar.ClearMoveCommands(false);
        }
    }

    public virtual void RpcStopCommand()
    {
        RPC("PUNRpcStopCommand");
    }

    [PunRPC]
    public virtual void PUNRpcStopCommand()
    {
        StopCommand();
    }

    #endregion

    #region Attack state

    public virtual void SetAttackState(UnitAttackState state)
    {
        _attackState = state;
    }

    public UnitAttackState GetAttackState()
    {
        return _attackState;
    }

    /// <summary>
    /// Asks the server to change the unit's stance.
    /// </summary>
    public void CmdSetAttackState(UnitAttackState state)
    {
        Command("PUNCmdSetAttackState", (int)state);
    }

    [PunRPC]
    protected void PUNCmdSetAttackState(int state)
    {
        if (!isServer)
            return;
        SetAttackState((UnitAttackState)state);
        RPC("PUNRpcSetAttackState", state);
    }

    [PunRPC]
    protected void PUNRpcSetAttackState(int state)
    {
        _attackState = (UnitAttackState)state;
    }

    #endregion

    #region Crowd control

    /// <summary>
    /// Puts a timed crowd control (stun, fear...) on the unit; the server tells every client.
    /// </summary>
    public void SetCCState(ECrowdControl eCrowdControl, float fDuration)
    {
        if (isServer && photonView != null)
        {
            RPC("PUNRpcSetCCState", (int)eCrowdControl, fDuration);
            // The RPC reaches the server itself only in room types that include the sender.
            if (_crowdControlState != eCrowdControl || _crowdControlEndTime < Time.time + fDuration - 0.001f)
            {
                ApplyCCState(eCrowdControl, fDuration);
            }
        }
        else
        {
            ApplyCCState(eCrowdControl, fDuration);
        }
    }

    [PunRPC]
    protected void PUNRpcSetCCState(int eCrowdControl, float fDuration)
    {
        ApplyCCState((ECrowdControl)eCrowdControl, fDuration);
    }

    protected void ApplyCCState(ECrowdControl eCrowdControl, float fDuration)
    {
        if (oEntity.HasAnimatorHandler && oEntity.AnimatorHandler.IsDead)
            return;

        _crowdControlState = eCrowdControl;
        _crowdControlEndTime = Time.time + fDuration;

        if (eCrowdControl != ECrowdControl.CC_None)
        {
            if (isServer && MoveBehaviourAstar != null)
            {
                MoveBehaviourAstar.ClearMoveCommands(false);
            }
            if (oEntity.HasAnimatorHandler && oEntity.AnimatorHandler.oAnimator != null)
            {
                oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_CCed, 0, true);
            }
            oEntity.EventOnApplyCrowdControl.Invoke(eCrowdControl, null);
        }

        if (m_oCrowdControlRoutine != null)
        {
            StopCoroutine(m_oCrowdControlRoutine);
        }
        m_oCrowdControlRoutine = StartCoroutine(ClearCCStateWhenExpired());
    }

    private IEnumerator ClearCCStateWhenExpired()
    {
        while (Time.time < _crowdControlEndTime)
        {
            yield return null;
        }
        m_oCrowdControlRoutine = null;
        RefreshCrowdControl();
    }

    /// <summary>
    /// Ends the timed crowd control once its time is up.
    /// </summary>
    protected void RefreshCrowdControl()
    {
        if (_crowdControlState == ECrowdControl.CC_None || Time.time < _crowdControlEndTime)
            return;

        ECrowdControl eOld = _crowdControlState;
        _crowdControlState = ECrowdControl.CC_None;
        if (oEntity.HasAnimatorHandler && !oEntity.AnimatorHandler.IsDead && oEntity.AnimatorHandler.oAnimator != null)
        {
            oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral, 0, true);
        }
        oEntity.EventOnClearCrowdControl.Invoke(eOld);
    }

    /// <summary>
    /// True while the timed crowd control of this type holds the unit.
    /// </summary>
    public bool IsCrowdControlled(ECrowdControl eCrowdControl)
    {
        RefreshCrowdControl();
        return eCrowdControl != ECrowdControl.CC_None && _crowdControlState == eCrowdControl;
    }

    #endregion

    #region Events

    /// <summary>
    /// An animation event of the unit's animator (an attack hit, a heal, an interaction). Runs on
    /// every peer; subclasses act on it.
    /// </summary>
    public virtual void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
    }

    /// <summary>
    /// The unit died: it drops its orders, targets and crowd control.
    /// </summary>
    public virtual void OnEntityDied(BaseEntity source, BaseEntity killSource)
    {
        LockAttackSequence = false;
        AttackSequenceTargets.Clear();
        m_aDelayedCommands = null;
        oLastDetectedEntity = null;
        oLastDetectedAlly = null;
        _crowdControlState = ECrowdControl.CC_None;
        IsMoving = false;
        if (isServer && MoveBehaviourAstar != null)
        {
            MoveBehaviourAstar.ClearMoveCommands(false);
        }
    }

    #endregion
}
