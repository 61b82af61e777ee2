/*
 * Controls a unit that carries crystals back and forth between a settlement and a trade post owned
 * by the same player. On the server, AiUpdate reads queued commands from AttackSequenceTargets
 * through HandleTradeSequence. A valid trade command sets _settlement or _homeBuilding and
 * switches the unit to Trading. While trading, the unit alternates between two legs: walking to
 * the settlement, where Trade credits crystals, and walking to the trade post, where DropOff
 * delivers them. Each state change goes through SetState, which adjusts the owner's
 * TradersGatheringCrystal count and mirrors the change to clients by RPC. Cargo visibility follows
 * the crystal storage on the server and reaches clients through IsCarryingResources in the Photon
 * stream.
 */
using Photon.Pun;
using System.Linq;
using UnityEngine;

public class EntityAIBehaviourTrader : EntityAiBehaviourWarparty
{
    [HideInInspector]
    public bool IsCarryingResources = false;
    BaseEntity _homeBuilding   = default;
    BaseEntity _settlement     = default;
    /// <summary>
    /// Child object found by FindCargo and toggled to show the unit is carrying crystals; stays
    /// null until _hasFoundCargo is true.
    /// </summary>
    GameObject _oCargo         = default;

    EntityCrystalStorageComponent _crystalStorage = default;

    bool _hasFoundCargo  = false;
    bool _cargoIsActive  = false;
    /// <summary>
    /// Time.time captured in Start; together with DelayTime it opens a 0.3 s window after Start
    /// during which ActivateCargo skips the child search.
    /// </summary>
    float DelayTimer     = default;
    float DelayTime      = 0.3f;

    public enum ETraderState
    {
        state_Idle    = 0,
        state_Trading = 1
    }

    protected ETraderState _eCurrentState = ETraderState.state_Idle;

    public enum ETraderTradeState
    {
        state_ToSettlement = 0,
        state_ToTradePost  = 1,
    }

    protected ETraderTradeState _eCurrentTradeState = ETraderTradeState.state_ToSettlement;

    [Header("Trade Settings")]
    public float fInteractionRange            = 1.0f;
    public float fCrystalPerDistance          = 1f;
    public float fDistanceMultiplierAddition  = 0.01f;
    float _distanceMultiplier                 = 1.0f;
    /// <summary>
    /// Seconds spent moving toward the settlement on the current trip, not a world distance; Trade
    /// converts it into crystals and DropOff resets it to zero.
    /// </summary>
    float _distance                           = 0f;

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The base fields must be written and read first so both ends of the stream stay in the
        // same order; this class then adds exactly one bool.
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            stream.SendNext( IsCarryingResources );
        }

        if (stream.IsReading)
        {
            // Clients apply the received flag straight to the cargo object, so cargo visibility is
            // decided on the writing side.
            ActivateCargo((bool)stream.ReceiveNext());
        }
    }

    public EntityCrystalStorageComponent oCrystalStorage
    {
        get
        {
            // Lazily cached so that later calls to the property skip GetComponent.
            if (!_crystalStorage)
            {
                _crystalStorage = GetComponent<EntityCrystalStorageComponent>();
            }

            return _crystalStorage;
        }
    }

    void FindCargo()
    {
        // Passing true includes inactive children, which is required because the cargo object is
        // normally switched off.
        Transform[] oAllChilds = GetComponentsInChildren<Transform>(true);

        foreach( var oChild in oAllChilds )
        {
            // The first transform, in hierarchy order, whose name contains the text "Cargo" wins;
            // if none matches, the search repeats on later ActivateCargo calls.
            if( oChild.gameObject.name.Contains( "Cargo" ) )
            {
                _oCargo         = oChild.gameObject;
                _hasFoundCargo  = true;
                return;
            }
        }
    }

    public void ActivateCargo( bool isActive )
    {
        if( !_hasFoundCargo )
        {
            // Example: Start sets DelayTimer = 5.0, so at Time.time 5.2 the check 5.0 > 4.9 is
            // true and the method returns without searching; from 5.3 onward the search runs.
            if (DelayTimer > Time.time - DelayTime)
            {
                return;
            }

            FindCargo();
        }

        // The comparison with _cargoIsActive keeps repeated calls with the same value from
        // touching SetActive or the synced flag.
        if( _hasFoundCargo && _cargoIsActive != isActive )
        {
            IsCarryingResources = isActive;
            _oCargo.SetActive( isActive );
            _cargoIsActive    = isActive;
        }
    }

    public ETraderState GetTraderState()
    {
        return _eCurrentState;
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void Start()
    {
        base.Start();
        DelayTimer = Time.time;
        // Because DelayTimer was just set to Time.time, this call falls inside the delay window
        // and returns at once; the cargo is found and set on a later call.
        ActivateCargo( false );
    }

    public override void ServerPostOwnershipInit()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call ServerPostOwnershipInit on a non-master client");
            return;
        }

        base.ServerPostOwnershipInit();
    }

    public override void ClientPostOwnershipInit()
    {
        if (WarpartyNetworkBehaviour.isClient == false)
        {
            Debug.LogWarning("Attempted to call ClientPostOwnershipInit on a non-client");
            return;
        }

        base.ClientPostOwnershipInit();
    }

    public void Update()
    {
        // The first Update after spawning stores the spawn point as the sentry position; a zero
        // vector counts as unset.
        if (vSentryPosition == Vector3.zero)
        {
            vSentryPosition = transform.position;
        }

        // The server looks for a trade post only while it is inside the DelayTime window after
        // Start and still has no home.
        if (_initialized && DelayTimer > Time.time - DelayTime && _homeBuilding == null && WarpartyNetworkBehaviour.isServer)
        {
            FindHome();
        }

        if (WarpartyNetworkBehaviour.isClient)
        {
            if (_hasFoundCargo)
            {
                // On clients the cargo is hidden while the entity is not visible and is restored
                // to the synced state when it becomes visible again, so fog of war does not reveal
                // it.
                if (!oEntity.bIsVisible)
                {
                    _oCargo.SetActive(false);
                }
                else if(_oCargo.activeSelf != _cargoIsActive)
                {
                    _oCargo.SetActive(_cargoIsActive);
                }
            }
        }

        if (WarpartyNetworkBehaviour.isServer)
        {
            RotateTowards();
        }
    }

    void RotateTowards()
    {
        // Skipped while the unit is crowd-controlled, so the cargo keeps its last state.
        if (oEntity.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_CCed) || _crowdControlState != ECrowdControl.CC_None)
        {
            return;
        }

        // Any stored crystal shows the cargo and an empty store hides it; ActivateCargo also
        // updates IsCarryingResources, which the serializer then sends.
        if (oCrystalStorage.iCurrentResource > 0)
        {
            ActivateCargo( true );
        }
        else
        {
            ActivateCargo( false );
        }
    }

    public override void AiUpdate()
    {
        // Runs before the stun check so the moving flag stays current even while stunned.
        UpdateIsMoving();

        if (_crowdControlState == ECrowdControl.CC_Stun)
        {
            return;
        }

        {
            // The head of the command queue is processed before the state dispatch, so a command
            // received this tick can switch the state before it is acted on.
            HandleTradeSequence();

            switch (_eCurrentState)
            {
                   
                case ETraderState.state_Idle:
                {                   
                    break;
                }

                case ETraderState.state_Trading:
                {                   
                     HandleStateTrade();
                     break;
                }
            }
        }
    }

    //Add command to sequence
    public override void AddToSequence(BaseEntity target, bool isAttack, bool isPatrol, bool repairCommand, Vector3 displayPosition)
    {
        // The queue holds at most 20 commands; the one that would exceed the limit only shows an
        // alert and is dropped.
        if (AttackSequenceTargets.Count() >= 20)
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.TooManySequenceCommands);
        }
        else
        {
            if (ShouldInsert())
            {
                // When the queue already ends with a settlement, a new settlement replaces that
                // last target instead of adding another entry, and other targets go in just before
                // it, so the settlement trade always stays last.
                if (target.BuildingEntityType == BuildingEntityType.ET_Settlement)
                {
                    AttackSequenceTargets.Last().Target = target;
                }
                else
                {
                    AttackSequenceTargets.Insert(InsertAtPosition(), new SequenceCommands
                    {
                        Target = target,
                        IsAttackMove = isAttack,
                        IsPatrolMove = isPatrol,
                        IsRepairCommand = repairCommand,
                        DisplayPosition = displayPosition
                    });
                }
            }
            else
            {
                // Appended entries do not receive DisplayPosition; only inserted entries get it.
                AttackSequenceTargets.Add(new SequenceCommands
                {
                    Target = target,
                    IsAttackMove = isAttack,
                    IsPatrolMove = isPatrol,
                    IsRepairCommand = repairCommand
                });
            }
        }
    }

    //Add command to sequence
    public override void AddToSequence(Vector3 pos, bool isAttack, bool isPatrol, bool repairCommand, Vector3 displayPosition)
    {
        if (AttackSequenceTargets.Count() >= 20)
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.TooManySequenceCommands);
        }
        else
        {
            // The settlement entry stays last in the queue, so waypoints are placed ahead of it as
            // well.
            if (ShouldInsert())
            {                  
                AttackSequenceTargets.Insert(InsertAtPosition(), new SequenceCommands
                {
                    Position = pos,
                    IsAttackMove = isAttack,
                    IsPatrolMove = isPatrol,
                    IsRepairCommand = repairCommand,
                    DisplayPosition = displayPosition
                });
            }
            else
            {
                AttackSequenceTargets.Add(new SequenceCommands
                {
                    Position = pos,
                    IsAttackMove = isAttack,
                    IsPatrolMove = isPatrol,
                    IsRepairCommand = repairCommand
                });
            }
        }
    }

    void HandleTradeSequence()
    {
        if (AttackSequenceTargets.Count > 0)
        {
            // Only the head command is handled on each AI tick.
            var command = AttackSequenceTargets[0];
            if (command == null)
            {
                RemoveFromSequence(0);
                return;
            }

            //Handle target position commands.
            if (command.Position != Vector3.zero && command.Target == null)
            {
                HandleWayPointCommand();
                SetState(ETraderState.state_Idle);
                return;
            }

            //Handle target attack commands.
            if (command.Target != null && command.Target.HasOwner == true && command.Target.HasRebuildableComponent == false)
            {
                // The target counts as a trade target only if it belongs to the same owner or team
                // and is a settlement or trade post; such a command is consumed at once.
                if ((command.Target.GetOwner() == GetOwner() || command.Target.GetOwner().iTeamID == GetOwner().iTeamID) &&
                    (command.Target.BuildingEntityType == BuildingEntityType.ET_Settlement || command.Target.BuildingEntityType == BuildingEntityType.ET_TradePost))
                {
                    HandleTradeCommand(command.Target);
                    RemoveFromSequence(0);
                }
                else
                {
                    // A target that is not a valid trade partner is approached but left at the
                    // head of the queue, so the move is reissued on each tick.
                    SetState( ETraderState.state_Idle );
                    HandleMoveCommand(command.Target.transform);
                }
                return;
            }

            // Any other entry, such as a target with no owner or a rebuildable one, is discarded.
            RemoveFromSequence(0);
        }
    }

    private bool ShouldInsert()
    {
        // True only when the last queued entry targets a settlement; an empty queue or a
        // position-only last entry gives false.
        return (AttackSequenceTargets.Count > 0 && AttackSequenceTargets.Last().Target != null && AttackSequenceTargets.Last().Target.BuildingEntityType == BuildingEntityType.ET_Settlement);
    }

    private int InsertAtPosition()
    {
        // Returns the index of the last entry so a new command lands just before it; for example,
        // with 3 entries it returns 2.
        if (AttackSequenceTargets.Count == 1)
        {
            return 0;
        }
        return AttackSequenceTargets.Count - 1;
    }

    protected void HandleStateTrade()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call HandleStateTrade on a non-master client");
            return;
        }

        switch (_eCurrentTradeState)
        {
            case ETraderTradeState.state_ToSettlement:
            {
                HandleStateToSettlement();                  
                break;
            }

            case ETraderTradeState.state_ToTradePost:
            {
                HandleStateToTradePost();               
                break;
            }
        }
    }

    protected void HandleStateToSettlement()
    {       
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call HandleStateToSettlement on a non-master client");
            return;
        }

        if (_settlement != null)
        {
            if (Vector3.Distance(oUnit.transform.position, _settlement.transform.position) > fInteractionRange)
            {
                // The goal lies on the settlement's rim, on the side facing the trader. Example:
                // settlement at (0,0,0) with Radius 3 and trader at (10,0,0) give a direction of
                // (1,0,0) and a goal of (3,0,0).
                var vPos     = _settlement.transform.position;
                var vDir     = (transform.position - _settlement.transform.position).normalized;
                      vDir   = vDir * _settlement.Radius;
                      vPos  += vDir;
              
                MoveBehaviourAstar.HandleMoveCommand(vPos);

                // Only time spent actually moving faster than 0.01 counts toward the payout, so
                // waiting in place earns nothing.
                if( oEntity.GetCurrentMovementSpeed() > 0.01f )
                {
                    _distance += Time.deltaTime;
                }
            }
            else
            {
                // Trade runs only once the unit's centre is within fInteractionRange of the
                // settlement's centre.
                Trade();
            }
        }
        else
        {
            // With no settlement set, for example after SetCurrentSettlementTarget(null), the unit
            // stops trading.
            SetState(ETraderState.state_Idle);
        }
    }

    protected void HandleStateToTradePost()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call HandleStateToTradePost on a non-master client");
            return;
        }

        if ( _homeBuilding != null )
        {
            if ( Vector3.Distance( oUnit.transform.position, _homeBuilding.transform.position ) > fInteractionRange )
            {
                var vPos  = _homeBuilding.transform.position;
                var vDir  = (transform.position - _homeBuilding.transform.position).normalized;
                      vDir = vDir * _homeBuilding.Radius;
                      vPos += vDir;
              
                MoveBehaviourAstar.HandleMoveCommand(vPos);
            }
            else
            {
                DropOff();
            }
        }
        else
        {
            // A missing home triggers a search; if none exists, FindHome sets the state to Idle.
            FindHome();
        }
    }

    void Trade()
    {
        if ( _homeBuilding != null )
        {
            if( _settlement != null )
            {
                // Crystals are credited only if the store is empty, so returning to the settlement
                // while still loaded adds nothing. Example: _distance 10, addition 0.01 and base
                // multiplier 1 give 1.1, and 10 × 1 × 1.1 truncates to 11 crystals.
                if( oCrystalStorage.iCurrentResource == 0 )
                {
                    float fMultiplier = _distanceMultiplier + fDistanceMultiplierAddition*_distance;
                    int   iDeltaCrystal  = (int)(_distance * fCrystalPerDistance * fMultiplier);
                    oCrystalStorage.ChangeResourceAmount(iDeltaCrystal);
                }
       
                // The trade-post leg starts even if no crystals were added.
                _eCurrentTradeState = ETraderTradeState.state_ToTradePost;
                ActivateCargo( true );
            }
            else
            {
                // Without a settlement or home this tick, the state stays ToSettlement and the
                // search result is used on the next tick.
                FindSettlement();
            }
        }
        else
        {
            FindHome();
        }
    }

    void DropOff()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call DropOff on a non-master client");
            return;
        }

        var TradePostComponent = _homeBuilding.GetComponent<EntityCrystalDropoffComponent>();
            // The drop-off component receives the unit and handles the transfer out of its
            // storage.
            TradePostComponent.Interact( oUnit );

        // Resetting here makes each trip's payout depend only on the next leg to the settlement.
        _distance              = 0f;
        _eCurrentTradeState    = ETraderTradeState.state_ToSettlement;
        ActivateCargo( false );
    }

    void FindHome()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call FindHome on a non-master client");
            return;
        }

        // A trade post chosen earlier is kept; searching happens only when none is set.
        if ( _homeBuilding == null )
        {
            EntityCrystalDropoffComponent nearestComponent = null;
            float fDistance = float.MaxValue;
            foreach (var component in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityCrystalDropoffComponent>(GetOwner()))
            {
                // The first trade post found seeds the best distance, and each later one replaces
                // it when it is within that distance; components on other building types are
                // ignored.
                if (nearestComponent == null && component.oEntity.BuildingEntityType == BuildingEntityType.ET_TradePost)
                {
                    nearestComponent = component;
                    fDistance = DistanceToEntity(nearestComponent);
                }

                else if (IsWithinDistanceOfEntity(component, fDistance) && component.oEntity.BuildingEntityType == BuildingEntityType.ET_TradePost)
                {
                    nearestComponent = component;
                    fDistance = DistanceToEntity(nearestComponent);
                }
            }

            if (nearestComponent)
            {
                _homeBuilding = nearestComponent.oEntity;
            }

            // Without any owned trade post the unit goes Idle, which also decrements the owner's
            // trader count in SetState.
            if (_homeBuilding == null)
            {
                SetState(ETraderState.state_Idle);
            }
        }
    }

    void FindSettlement()
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call FindHome on a non-master client");
            return;
        }

        if (_settlement == null)
        {    
            EntityConstructionAbilityCollectionComponent nearestComponent = null;
            float fDistance = float.MaxValue;
            // Candidates are the owner's construction-ability components on settlement buildings;
            // one replaces the current pick when it is within the best distance, which starts at
            // float.MaxValue.
            foreach (var component in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(GetOwner()))
            {
                if (component == null && component.oEntity.BuildingEntityType == BuildingEntityType.ET_Settlement)
                {
                    nearestComponent = component;
                    fDistance = DistanceToEntity(nearestComponent);
                }

                else if (IsWithinDistanceOfEntity(component, fDistance) && component.oEntity.BuildingEntityType == BuildingEntityType.ET_Settlement)
                {
                    nearestComponent = component;
                    fDistance = DistanceToEntity(nearestComponent);
                }
            }

            if (nearestComponent)
            {
                _settlement = nearestComponent.oEntity;
            }

            // If the owner has no settlement, the trader goes Idle.
            if (_settlement == null)
            {
                SetState(ETraderState.state_Idle);
            }
        }
    }

    public BaseEntity GetCurrentSettlementTarget()
    {
        return _settlement;
    }

    /// <summary>
    /// Sets the settlement without changing the state; a null value makes HandleStateToSettlement
    /// go Idle on its next call.
    /// </summary>
    public void SetCurrentSettlementTarget(BaseEntity settlement)
    {
        _settlement = settlement;        
    }

    protected void HandleTradeCommand(BaseEntity mouseOverEntity)
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call HandleTradeCommand on a non-master client");
            return;
        }

        // Buildings with zero health are rejected; both checks are independent and each one fills
        // in the missing partner building by search.
        if (mouseOverEntity.BuildingEntityType == BuildingEntityType.ET_Settlement && mouseOverEntity.GetComponent<EntityHealthComponent>().GetHealth() > 0)
        {
            _settlement = mouseOverEntity;

            if (_homeBuilding == null)
            {
                FindHome();
            }

            // The state becomes Trading even if FindHome just set Idle; HandleStateToTradePost
            // searches again later.
            SetState( ETraderState.state_Trading );
        }
        if (mouseOverEntity.BuildingEntityType == BuildingEntityType.ET_TradePost && mouseOverEntity.GetComponent<EntityHealthComponent>().GetHealth() > 0)
        {
            _homeBuilding = mouseOverEntity;

            if (_settlement == null)
            {
                FindSettlement();
            }

            SetState( ETraderState.state_Trading );
        }
    }

    void SetState(ETraderState state)
    {
        if (WarpartyNetworkBehaviour.isServer == false)
        {
            Debug.LogWarning("Attempted to call SetState on a non-master client");
            return;
        }

        // Comparing with the current state keeps the counter balanced: each Trading entry adds one
        // and each exit subtracts one, and repeated calls with the same state change nothing.
        if (_eCurrentState != state)
        {
            // The RPC is sent before _eCurrentState changes, so clients compare against their own
            // last known state.
            RpcSetState( state );

            switch( state )
            {
                case ETraderState.state_Idle:
                {
                    GetOwner().TradersGatheringCrystal--;
                    break;
                }

                case ETraderState.state_Trading:
                {
                    GetOwner().TradersGatheringCrystal++;
                    break;
                }
            }

            _eCurrentState = state;
        }
    }

    void RpcSetState( ETraderState state )
    {
        RPC("PUNRpcSetState", state);
    }

    [PunRPC]
    protected void PUNRpcSetState( ETraderState state )
    {
        // The server has already adjusted its counter in SetState, so it ignores its own RPC to
        // avoid counting twice.
        if (WarpartyNetworkBehaviour.isServer)
        {
            return;
        }

        if (WarpartyNetworkBehaviour.isClient == false)
        {
            return;
        }

        // Clients apply the same increment or decrement so their copy of TradersGatheringCrystal
        // matches the server's.
        if (_eCurrentState != state)
        {
            switch (state)
            {
                case ETraderState.state_Idle:
                    {
                        GetOwner().TradersGatheringCrystal--;
                        break;
                    }

                case ETraderState.state_Trading:
                    {
                        GetOwner().TradersGatheringCrystal++;
                        break;
                    }
            }

            _eCurrentState = state;
        }
    }

    public override void HandleWayPointClickCommand(Vector3 waypointLocation, BaseEntity mouseoverEntity, bool attackMove, bool patrolMove, bool isRepairCommand, Vector3? displayPosition = null)
    {
        Vector3 tmp;
        // A point off the navmesh is replaced by the point the check outputs.
        if (!Utility.IsPointOnNavmesh(waypointLocation, 0.0f, out tmp))
        {
            waypointLocation = tmp;
        }

        if (mouseoverEntity)
        {
            // Waypoint clicks add to the existing queue; a missing display position is sent as
            // Vector3.zero.
            AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, !displayPosition.HasValue ? Vector3.zero : displayPosition.Value);
        }
        else
        {
            AddToSequence(waypointLocation, attackMove, patrolMove, isRepairCommand, !displayPosition.HasValue ? Vector3.zero : displayPosition.Value);
        }
    }

    public override void HandleClickCommand(Vector3 hit, BaseEntity mouseoverEntity, bool attackMove, bool patrolMove, bool isRepairCommand, Vector3? displayPosition = null)
    {
        if (_crowdControlState == ECrowdControl.CC_Stun)
        {
            return;
        }

        Vector3 tmp;
        if (!Utility.IsPointOnNavmesh(hit, 0.0f, out tmp))
        {
            hit = tmp;
        }

        // A plain click clears the queue first, so the new command replaces everything queued,
        // unlike a waypoint click.
        ClearSequence();

        if (mouseoverEntity)
        {
            AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, !displayPosition.HasValue ? Vector3.zero : displayPosition.Value);
        }
        else
        {
            AddToSequence(hit, attackMove, patrolMove, isRepairCommand, !displayPosition.HasValue ? Vector3.zero : displayPosition.Value);
        }
    }
}
