/*
 * Drives a networked villager unit that switches between fighting, gathering food, berries or
 * crystal, and constructing or repairing buildings. The master client makes every decision:
 * AiUpdate resets the per-tick sequence flag, lets HandleAttackSequence turn the head of
 * AttackSequenceTargets into a villager state, then runs the gathering or builder sub-state
 * machine, which moves the unit and calls PlayInteraction. Construction-queue events from the
 * entity's ability collection feed build orders into the same sequence on the master and on
 * clients. Villager state, animation id and gather type reach other clients through
 * OnPhotonSerializeView. Update and RotateTowards run on every instance to pick the animation, the
 * hammer prop and the facing.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AI;
using UnityEngine.Events;

/// <summary>
/// Extends the warparty unit behaviour; most server-side methods here return early with a warning
/// when called off the master client, so clients get state changes only through serialization and
/// targeted RPCs.
/// </summary>
public class EntityAIBehaviourVillager : EntityAiBehaviourWarparty
{
    /// <summary>
    /// Top-level mode of the villager. It is byte-backed because it is written straight into the
    /// Photon stream on every serialization pass; VS_FreshSpawnIdle covers the first
    /// SpawnToIdleTime seconds after spawn.
    /// </summary>
    public enum VillagerState : byte
    {
        VS_Attacking,
        VS_Working,
        VS_Idle,
        VS_FreshSpawnIdle
    }
    /// <summary>
    /// Sub-state used while the villager works in GBS_Building mode; HandleBuilderState dispatches
    /// on it on each server tick.
    /// </summary>
    public enum BuilderState
    {
        BS_None,
        BS_Follow,
        BS_Repair,
        BS_Build,
        BS_AwaitNextBuildCommand
    }
    /// <summary>
    /// Gather loop: GS_Gather works the node, GS_Return carries the load to a dropoff, and GS_Wait
    /// retries the node search and falls back to idle after fWaitStateTime.
    /// </summary>
    public enum GatheringState
    {
        GS_None,
        GS_Gather,
        GS_Return,
        GS_Wait
    }
    /// <summary>
    /// Chooses which sub-machine AiUpdate runs while the villager is in VS_Working, and so which
    /// animation id is sent to clients.
    /// </summary>
    public enum GatherBuilderState
    {
        GBS_Gathering,
        GBS_Building
    }

    /// <summary>
    /// Also byte-backed and streamed. GTS_Food and GTS_Berry both fill the food storage and both
    /// count toward the owner's food gatherer total.
    /// </summary>
    public enum GatherTypeState : byte
    {
        GTS_None,   //Defaults to where the biggest storage is filled
        GTS_Food,
        GTS_Berry,
        GTS_Crystal
    }

    /// <summary>
    /// Starts in the fresh-spawn state, so AiUpdate holds the villager for SpawnToIdleTime before
    /// it reacts to anything.
    /// </summary>
    protected VillagerState eCurrentVillagerState = VillagerState.VS_FreshSpawnIdle;
    protected bool _wasBuildingFarm;
    protected bool _wasBuildingStorage;
    /// <summary>
    /// Set in Start and compared against Time.time by AiUpdate and GetCurrentVillagerState.
    /// </summary>
    protected float _spawnTime;
    protected const float SpawnToIdleTime = 0.5f;

    public float TimeUntilBuildingClear;
    protected GatherBuilderState eCurrentGatherBuilderState;

    [Header("General Settings")]
    public byte iGatheringAnimationID;
    public byte iBuildingAnimationID = 1;
    public float MinimumDistanceToUpdateMove = 2;
    /// <summary>
    /// Animation id sent to clients. AiUpdate overwrites it with iGatheringAnimationID or
    /// iBuildingAnimationID, and RotateTowards shows the hammer only when it equals
    /// iBuildingAnimationID.
    /// </summary>
    protected byte _currentAnimationId = 10;
    /// <summary>
    /// Reach for building and repairing; HandleBuilderConstructionState compares it against the
    /// distance to the site minus the building radius.
    /// </summary>
    public float Range = 1.5f;

    /// <summary>
    /// Current dropoff. FindDropoff replaces it with the nearest matching owned dropoff and clears
    /// it when its kind no longer fits the gather type.
    /// </summary>
    protected EntityDropOffComponent m_ResourceDropOffpoint;

    protected EntityGatherComponent m_ResourceGathernode;
    protected EntityFoodStorageComponent m_oFoodStorageComponent;
    protected EntityCrystalStorageComponent m_oCrystalStorageComponent;
    protected GatherTypeState eCurrentGatherTypeState;
    protected GatheringState eCurrentGatheringState;
    /// <summary>
    /// Slot claimed on a farm. Vector3.zero means no slot is held, and in that case
    /// HandleGathererFoodState does nothing.
    /// </summary>
    protected Vector3 vCurrentFarmGatherLocation = Vector3.zero;
    /// <summary>
    /// Set only when the player clicks an own dropoff; the approach points for berry bushes and
    /// crystal are placed on the side of the node that faces it.
    /// </summary>
    protected Vector3 _lastDropoffPosition = Vector3.zero;
    /// <summary>
    /// Updated whenever a node is assigned, so the return trip approaches the dropoff from the
    /// node's side.
    /// </summary>
    protected Vector3 _lastResourceNodePosition = Vector3.zero;

    [Header("Gather Settings")]
    public float CrystalGatherSpeed = 1.0f;
    public float FoodGatherSpeed = 1.0f;
    public float fMaximumGatherNodeSearchDistance = 50.0f;
    /// <summary>
    /// Working radius for the first node candidate; reset to the maximum on server init and on
    /// every gather or dropoff click.
    /// </summary>
    protected float fGatherNodeSearchDistance;

    protected BuilderState eCurrentBuilderState;

    [Header("Builder Settings")]
    public float fAttemptToBuildInterval = 0.5f;
    /// <summary>
    /// Health restored by each building-animation hit during a repair, paid for with
    /// FoodReductionPerRepairTick food from the owner.
    /// </summary>
    public float RepairHealthPerHit = 30.0f;
    public int FoodReductionPerRepairTick = 5;
    /// <summary>
    /// True while this villager is registered as a builder with ActionTarget's rebuildable
    /// component. Every path that drops the target checks it, so RemoveBuilder is called once per
    /// registration.
    /// </summary>
    protected bool m_bUnitAddedToHelpers = false;
    /// <summary>
    /// Another villager whose build target this one takes over; HandleBuilderFollowState reads it
    /// once and clears it.
    /// </summary>
    protected BaseEntity oFollowTarget;
    protected GameObject oHammer;
    private bool searchedForHammer;

    /// <summary>
    /// Starts true, so the first ActivateHammer(false) goes on to the hammer search and hides the
    /// prop.
    /// </summary>
    protected bool hammerIsActive = true;
    /// <summary>
    /// Set to the time of Start; ActivateHammer waits DelayTime seconds after it before scanning
    /// the children for the hammer.
    /// </summary>
    protected float DelayTimer;
    protected float DelayTime = 0.3f;
    /// <summary>
    /// While this is set, Update counts IsMovingDelayTimer down by the frame time and clears the
    /// flag when the timer reaches zero or less.
    /// </summary>
    public bool HasDelayTimer;
    public float IsMovingDelayTimer = 0.5f;

    /// <summary>
    /// Reset at the start of each AiUpdate, so the head of the sequence is evaluated only once per
    /// tick.
    /// </summary>
    protected bool _checkedThisUpdate;
    /// <summary>
    /// Marks that a settlement or dropoff order was taken while carrying resources, so
    /// HandleVillagerSequence can resume gathering once the load is gone.
    /// </summary>
    protected bool _wasCarryingResources;
    /// <summary>
    /// Seconds spent at the node since the last Interact call.
    /// </summary>
    protected float _gatherTimer;

    /// <summary>
    /// Time.time of the last placement attempt. With fAttemptToBuildInterval 0.5, an attempt at
    /// 10.0 blocks the next one until after 10.5.
    /// </summary>
    protected float fLastBuildAttemptTimestamp;


    public EntityAIBehaviourVillager()
    {

    }

    /// <summary>
    /// Writes and reads the same three values in the same order, after the base fields. A new field
    /// must be added to both branches at the same position, or every value after it is read out of
    /// step.
    /// </summary>
    override public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        if (stream.IsWriting)
        {
            stream.SendNext(eCurrentVillagerState);
            stream.SendNext(_currentAnimationId);
            stream.SendNext(eCurrentGatherTypeState);
        }
        if (stream.IsReading)
        {
            eCurrentVillagerState = (VillagerState)stream.ReceiveNext();
            _currentAnimationId = (byte)stream.ReceiveNext();
            eCurrentGatherTypeState = (GatherTypeState)stream.ReceiveNext();
        }
    }

    public GatherBuilderState GetCurrentGatherBuilderState()
    {
        return eCurrentGatherBuilderState;
    }

    /// <summary>
    /// Reports VS_FreshSpawnIdle for an idle villager younger than SpawnToIdleTime. For a spawn at
    /// 10.0, an idle villager reads as fresh at 10.3 and as idle from 10.5 on.
    /// </summary>
    public VillagerState GetCurrentVillagerState()
    {
        if (eCurrentVillagerState == VillagerState.VS_Idle && Time.time - _spawnTime < SpawnToIdleTime)
        {
            return VillagerState.VS_FreshSpawnIdle;
        }
        else
        {
            return eCurrentVillagerState;
        }
    }

    /// <summary>
    /// Public setter without the master-client check that SetVillagerState has, so it changes the
    /// local state on any instance.
    /// </summary>
    public void SetCurrentVillagerState(VillagerState state)
    {
        if (eCurrentVillagerState != state)
        {
            eCurrentVillagerState = state;
        }
    }

    /// <summary>
    /// Also unchecked; unlike SetGatherBuilderState, it writes on any instance.
    /// </summary>
    public void SetCurrentState(GatherBuilderState state)
    {
        eCurrentGatherBuilderState = state;
    }

    protected override void Initialize()
    {
        base.Initialize();
    }
    public EntityDropOffComponent GetResourceDropOffPoint()
    {
        return m_ResourceDropOffpoint;
    }

    /// <summary>
    /// Assigning a node keeps interactor counts and farm slots in step. The old node gets its farm
    /// slot released and this interactor removed; the new node gets the interactor added and, for a
    /// farm, a slot claimed.
    /// </summary>
    public EntityGatherComponent ResourceGatherNode
    {
        get { return m_ResourceGathernode; }
        protected set
        {
            if (m_ResourceGathernode != value)
            {
                if (m_ResourceGathernode != null)
                {
                    var farmCheck = m_ResourceGathernode.GetComponent<EntityFoodGatherComponent>();
                    if (farmCheck && farmCheck.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm)
                    {
                        // Frees the slot this villager held on the farm it is leaving.
                        farmCheck.SetLocation(vCurrentFarmGatherLocation, false);
                    }
                    m_ResourceGathernode.RemoveInteractor(oEntity);
                }
                if (value)
                {
                    value.AddInteractor(oEntity);
                    var farmCheck = value.GetComponent<EntityFoodGatherComponent>();
                    if (farmCheck && farmCheck.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm)
                    {
                        // Claims a free slot on the new farm; Vector3.zero signals that none is
                        // left.
                        vCurrentFarmGatherLocation = farmCheck.GetValidLocation();
                        if (vCurrentFarmGatherLocation == Vector3.zero)
                        {
                            // Returns early with the node null, and the interactor added to
                            // value above is removed again.
                            value.RemoveInteractor(oEntity);
                            m_ResourceGathernode = null;
                            return;
                        }
                    }
                    _lastResourceNodePosition = value.transform.position;
                }
                else
                {
                    // Clearing the node also clears the slot, so a later farm assignment starts
                    // without one.
                    vCurrentFarmGatherLocation = Vector3.zero;
                }

                m_ResourceGathernode = value;
            }
        }
    }

    /// <summary>
    /// Looks the component up on first use and caches it; the crystal storage below works the same
    /// way.
    /// </summary>
    public EntityFoodStorageComponent oFoodStorageComponent
    {
        get
        {
            if (m_oFoodStorageComponent == null)
            {
                m_oFoodStorageComponent = GetComponent<EntityFoodStorageComponent>();
            }
            return m_oFoodStorageComponent;
        }
    }
    public EntityCrystalStorageComponent oCrystalStorageComponent
    {
        get
        {
            if (m_oCrystalStorageComponent == null)
            {
                m_oCrystalStorageComponent = GetComponent<EntityCrystalStorageComponent>();
            }
            return m_oCrystalStorageComponent;
        }
    }

    public GatherTypeState GetCurrentGatherTypeState()
    {
        return eCurrentGatherTypeState;
    }

    /// <summary>
    /// Storage that the current gather type fills. With no type set, it falls back to whichever
    /// storage holds more.
    /// </summary>
    public EntityStorageComponent oCurrentActiveStorageComponent
    {
        get
        {
            switch (eCurrentGatherTypeState)
            {
                case GatherTypeState.GTS_Food:
                    return oFoodStorageComponent;
                case GatherTypeState.GTS_Berry:
                    return oFoodStorageComponent;
                case GatherTypeState.GTS_Crystal:
                    return oCrystalStorageComponent;
                default:
                    return GetMostResourcesComp();
            }
        }
    }

    /// <summary>
    /// Ties go to food: with 5 food and 5 crystal, the food storage is returned.
    /// </summary>
    protected EntityStorageComponent GetMostResourcesComp()
    {
        if (oFoodStorageComponent.GetCurrentResource() >= oCrystalStorageComponent.GetCurrentResource())
        {
            return oFoodStorageComponent;
        }
        else
        {
            return oCrystalStorageComponent;
        }
    }

    /// <summary>
    /// True if either storage holds anything, whatever the current gather type.
    /// </summary>
    public bool HasResources()
    {
        return ((oFoodStorageComponent.GetCurrentResource() > 0)
            || (oCrystalStorageComponent.GetCurrentResource() > 0));
    }

    public BuilderState GetCurrentBuilderState()
    {
        return eCurrentBuilderState;
    }

    public bool bUnitAddedToHelpers
    {
        get { return m_bUnitAddedToHelpers; }
    }

    /// <summary>
    /// Start sets the reference time for both the spawn-idle delay and the hammer search delay.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        DelayTimer = Time.time;
        _spawnTime = Time.time;
    }

    /// <summary>
    /// Scans every child transform, inactive ones included, for the first whose name contains
    /// "hammer" in any letter case. The search runs at most once, so a miss leaves oHammer null for
    /// good.
    /// </summary>
    protected void FindHammer()
    {
        if (searchedForHammer)
        {
            return;
        }
        searchedForHammer = true;
        var transforms = transform.GetComponentsInChildren<Transform>(true);
        for (int i = 0, l = transforms.Length; i < l; ++i)
        {
            Transform t = transforms[i];
            if (t.gameObject.name.ToLower().Contains("hammer"))
            {
                oHammer = t.gameObject;
                break;
            }
        }
    }

    /// <summary>
    /// Toggles the hammer prop only on a real change. Before the search has run, it waits until
    /// DelayTime has passed since Start: for Start at 5.0, calls before 5.3 return without
    /// searching. Once the search has found nothing, every later call returns at once.
    /// </summary>
    public void ActivateHammer(bool isActive)
    {
        if (hammerIsActive == isActive)
        {
            return;
        }
        if (searchedForHammer && oHammer == null)
        {
            return;
        }
        if (oHammer == null && !searchedForHammer)
        {
            if (DelayTimer > Time.time - DelayTime)
            {
                return;
            }
            FindHammer();
        }
        if (oHammer != null && hammerIsActive != isActive)
        {
            oHammer.SetActive(isActive);
            hammerIsActive = isActive;
        }
    }

    /// <summary>
    /// Master-client setup: the full node search radius, the stand-ground stance and the listener
    /// for the server construction-queue event.
    /// </summary>
    public override void ServerPostOwnershipInit()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call ServerPostOwnershipInit on a non-master client");
            return;
        }
        base.ServerPostOwnershipInit();
        fGatherNodeSearchDistance = fMaximumGatherNodeSearchDistance;

        SetAttackState(UnitAttackState.StandGround);

        oEntity.AbilityCollection.oEventOnConstructionQueueChangedServer.AddListener(OnConstructionQueueChangedServer);
    }

    /// <summary>
    /// Client setup wires only the client queue listener; the server handler also calls that
    /// handler directly.
    /// </summary>
    public override void ClientPostOwnershipInit()
    {
        if (!isClient)
        {
            Debug.LogWarning("Attempted to call ClientPostOwnershipInit on a non-client");
            return;
        }
        base.ClientPostOwnershipInit();
        oEntity.AbilityCollection.oEventOnConstructionQueueChangedClient.AddListener(OnConstructionQueueChangedClient);
    }

    /// <summary>
    /// Mirrors queued construction items into the local sequence on non-master clients, so the
    /// queue display matches. On the master, the server handler has already done this, so only the
    /// render refresh runs there.
    /// </summary>
    protected void OnConstructionQueueChangedClient(EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem, QueueChangeType Qchange, bool bAddToQueue)
    {
        if (!isServer)
        {
            // An order that is not queued replaces whatever was pending.
            if (!bAddToQueue)
            {
                ClearSequence();
            }
            //Order is part of a sequence, so add to sequence
            if (Qchange == QueueChangeType.QCT_Added)
            {
                // Same placement rule as AddToSequence: a trailing gather node stays at the end.
                bool shouldInsert = ShouldInsert();

                if (shouldInsert)
                {
                    AttackSequenceTargets.Insert(InsertAtPosition(), new SequenceCommands()
                    {
                        QueueAbility = queueItem
                    });
                }
                else
                {
                    AttackSequenceTargets.Add(new SequenceCommands()
                    {
                        QueueAbility = queueItem
                    });
                }
            }
        }

        // Redraws the build queue only for the owning player or a spectator.
        if (GetOwner().isLocalPlayer || WarpartyPlayer.Local.viewType == HumanPlayer.ViewType.OBSERVER_SPECTATOR)
        {
            WarpartyPlayer.Local.RefreshBuildQueueRender();
        }
    }

    /// <summary>
    /// Picks the gather type from the node's kind, searches near pos with it, then sets the type
    /// back to GTS_None. SetGatherTypeState moves the owner counters at each step, so they end up
    /// matching the final GTS_None, while the node and dropoff that were found stay assigned.
    /// </summary>
    public void SpawnAndSearchForNodes(Vector3 pos, EntityGatherComponent gatherComp)
    {
        var comp = gatherComp.GetComponent<EntityFoodGatherComponent>();
        if (comp)
        {
            if (gatherComp.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm)
            {
                SetGatherTypeState(GatherTypeState.GTS_Food);
            }
            else
            {
                SetGatherTypeState(GatherTypeState.GTS_Berry);
            }
        }
        else
        {
            SetGatherTypeState(GatherTypeState.GTS_Crystal);
        }
        FindGatherNode(pos, true);
        SetGatherTypeState(GatherTypeState.GTS_None);
    }

    /// <summary>
    /// Goes through the ResourceGatherNode setter, so the interactor and any farm slot are
    /// released.
    /// </summary>
    public void ClearGatherNodes()
    {
        ResourceGatherNode = null;
    }

    /// <summary>
    /// Server handler for construction-queue changes. A fresh building order that is not queued
    /// switches the villager to building at once when it is the only building item, and it leaves
    /// any rebuildable it was helping with.
    /// </summary>
    protected void OnConstructionQueueChangedServer(EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem, QueueChangeType Qchange, bool bAddToQueue)
    {
        if (!bAddToQueue && Qchange == QueueChangeType.QCT_Added && queueItem.oConstrucionAbilityTarget.GetAbilityType() == PlayerConstructionAbilityManagerComponent.AbilityType.AT_BuildingConstruction)
        {
            // Counts building items only: with one fresh building order and two other kinds of
            // order queued, the count is 1 and the switch happens.
            if (oEntity.AbilityCollection.aConstructionqueue.Count(e => { return e.oConstrucionAbilityTarget.GetAbilityType() == PlayerConstructionAbilityManagerComponent.AbilityType.AT_BuildingConstruction; }) <= 1)
            {
                eCurrentBuilderState = BuilderState.BS_Build;
                SetGatherBuilderState(GatherBuilderState.GBS_Building);
                if (ActionTarget != null && ActionTarget.RebuildableComponent != null)
                {
                    ActionTarget.RebuildableComponent.RemoveBuilder(this);
                }
                m_bUnitAddedToHelpers = false;
                ActionTarget = null;
            }
        }
        //Order is part of a sequence, so add to sequence
        if (Qchange == QueueChangeType.QCT_Added)
        {
            // Adds the item to the sequence with the same rule as the client handler. The client
            // handler called below skips this part on the master, so the item is added only once.
            bool shouldInsert = ShouldInsert();

            if (shouldInsert)
            {
                AttackSequenceTargets.Insert(InsertAtPosition(), new SequenceCommands()
                {
                    QueueAbility = queueItem
                });
            }
            else
            {
                AttackSequenceTargets.Add(new SequenceCommands()
                {
                    QueueAbility = queueItem
                });
            }
        }


        // The local owner's selection panels pick up the new queue on their next refresh.
        if (GetOwner() == WarpartyPlayer.Local)
        {
            SelectionInfoUI.ShouldRefreshSelection = true;
            ActionButtonPanelUI.ShouldRefreshSelection = true;
        }
        // Reuses the client handler for the queue render refresh.
        OnConstructionQueueChangedClient(queueItem, Qchange, bAddToQueue);
    }

    /// <summary>
    /// Visual side, run every frame on all instances: chooses the animation, the hammer and the
    /// facing from movement and ActionTargetObject. Under crowd control, the animator is left
    /// alone.
    /// </summary>
    protected void RotateTowards()
    {
        if (oEntity.AnimatorHandler.IsAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_CCed) || _crowdControlState != ECrowdControl.CC_None)
        {
            return;
        }
        // While walking, the unit always shows the neutral animation with the hammer hidden.
        if (IsMoving)
        {
            ActivateHammer(false);
            oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
        }
        else if (ActionTargetObject != null)
        {
            // Caches the entity of the target object the first time it is needed.
            if (ActionTargetBaseEntity == null)
            {
                ActionTargetBaseEntity = ActionTargetObject.GetComponent<BaseEntity>();
            }
            var distance = ActionTargetBaseEntity.DistanceToEntity(this);
            // Own buildings and resource nodes get the interacting animation with the streamed
            // animation id.
            if (ActionTargetBaseEntity.GetOwner() == GetOwner() ||
                ActionTargetBaseEntity.BuildingEntityType == BuildingEntityType.ET_Crystal ||
                ActionTargetBaseEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush)
            {
                // The master animates only when its move goal lies within
                // MinimumDistanceToUpdateMove of the unit and the target is closer than 2. Other
                // clients animate whenever the unit is still, relying on the streamed state.
                if ((isServer && Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, transform.position) < MinimumDistanceToUpdateMove
                        && distance < 2) ||//Rotation should be lerped faster if near node
                    (isClient && !isServer))
                {
                    ActivateHammer(_currentAnimationId == iBuildingAnimationID);
                    oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Interacting, _currentAnimationId);
                    if (isServer)
                    {
                        Vector3 targetPosition = ActionTargetObject.transform.position - transform.position;
                        Quaternion targetRotation = Quaternion.LookRotation(targetPosition, Vector3.up);
                        // Only the master rotates the unit, easing towards the target at
                        // LOOKAT_ROTATION_SPEED scaled by frame time.
                        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, LOOKAT_ROTATION_SPEED * Time.deltaTime);
                    }
                }
            }
            else if (ActionTargetBaseEntity.GetOwner() != GetOwner())
            {
                // For hostile targets, the master waits until it is within 0.5 of its move goal.
                if ((isServer && Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, transform.position) < 0.5f) ||//Rotation should be lerped faster if near node
                    (isClient && !isServer))
                {
                    // Out of weapon reach, the unit shows the neutral animation. In reach, it
                    // shows the attack animation with the hammer and snaps to face the target.
                    if (oUnit.DistanceToEntity(ActionTargetBaseEntity) > oUnit.WeaponComponent.MaximumRange)
                    {
                        ActivateHammer(false);
                        oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
                    }
                    else
                    {
                        // A weapon range of zero or less means no attack animation at all.
                        if (oUnit.WeaponComponent.MaximumRange <= 0)
                        {
                            return;
                        }
                        ActivateHammer(true);
                        oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Attacking);
                        transform.LookAt(ActionTargetObject.transform);
                    }
                }
            }
        }
        else
        {
            ActivateHammer(false);
            oEntity.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
        }
    }

    /// <summary>
    /// Runs on every instance. A dead villager leaves the builder list of its target each frame and
    /// does nothing else.
    /// </summary>
    public void Update()
    {
        if (oEntity.AnimatorHandler.IsDead || oUnit.HealthComponent.GetHealth() <= 0)
        {
            if (ActionTarget != null)
            {
                EntityRebuildableComponent rebuildable = ActionTarget.RebuildableComponent;
                if (rebuildable != null)
                {
                    rebuildable.RemoveBuilder(this);
                }
            }
            return;
        }
        // Zero means unset, so the first living frame anchors the sentry point at the spawn spot.
        if (vSentryPosition == Vector3.zero)
        {
            vSentryPosition = transform.position;
        }
        if (HasDelayTimer)
        {
            IsMovingDelayTimer -= Time.deltaTime;
            if (IsMovingDelayTimer <= 0)
            {
                HasDelayTimer = false;
            }
        }

        RotateTowards();
    }

    /// <summary>
    /// Stop requests go to the master through PUNCmdStopCommand, which tells all clients through
    /// RpcStopCommand and then stops locally.
    /// </summary>
    public override void CmdStopCommand()
    {
        Command("PUNCmdStopCommand");
    }

    [PunRPC]
    public override void PUNCmdStopCommand()
    {
        RpcStopCommand();
        StopCommand();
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

    /// <summary>
    /// Villagers keep the StandGround stance whatever state is requested, and the current spot is
    /// recorded as _lastDefensiveMovePosition.
    /// </summary>
    public override void SetAttackState(UnitAttackState state)
    {
        _lastDefensiveMovePosition = transform.position;
        _attackState = UnitAttackState.StandGround;
    }

    /// <summary>
    /// The master drops queued construction and goes idle. Every instance leaves the builder list
    /// before the base stop runs.
    /// </summary>
    public override void StopCommand()
    {
        if (isServer)
        {
            oEntity.AbilityCollection.ClearConstructionQueue();
        }
        if (m_bUnitAddedToHelpers)
        {
            m_bUnitAddedToHelpers = false;
            if (ActionTarget != null && ActionTarget.RebuildableComponent != null)
            {
                ActionTarget.RebuildableComponent.RemoveBuilder(this);
            }
        }
        if (isServer)
        {
            SetVillagerState(VillagerState.VS_Idle);
        }
        base.StopCommand();
    }

    /// <summary>
    /// Queues a target order, capped at 20 entries with an alert. When the last entry targets a
    /// finished farm, crystal or berry bush, a new resource target that is not a repair only swaps
    /// that last target, and any other order goes in before it, so gathering stays the final step.
    /// </summary>
    public override void AddToSequence(BaseEntity target, bool isAttack, bool isPatrol, bool repairCommand, Vector3 displayPosition)
    {
        if (AttackSequenceTargets.Count() >= 20)
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.TooManySequenceCommands);
        }
        else
        {
            if (ShouldInsert())
            {
                // Example: the sequence [move, crystal A] plus a click on berry bush B gives
                // [move, berry bush B].
                if (target.BuildingEntityType == BuildingEntityType.ET_Farm ||
                    target.BuildingEntityType == BuildingEntityType.ET_Crystal ||
                    target.BuildingEntityType == BuildingEntityType.ET_BerryBush)
                {
                    if (!repairCommand)
                    {
                        AttackSequenceTargets.Last().Target = target;
                        return;
                    }
                }
                // Example: [move, crystal] plus an attack order gives [move, attack, crystal].
                AttackSequenceTargets.Insert(InsertAtPosition(), new SequenceCommands()
                {
                    Target = target,
                    IsRepairCommand = repairCommand,
                    IsAttackMove = isAttack,
                    IsPatrolMove = isPatrol
                });
            }
            else
            {
                AttackSequenceTargets.Add(new SequenceCommands()
                {
                    Target = target,
                    IsRepairCommand = repairCommand,
                    IsAttackMove = isAttack,
                    IsPatrolMove = isPatrol
                });
            }
        }
    }

    /// <summary>
    /// Position orders follow the same cap and placement rule; patrol orders carry their point as
    /// the first patrol position.
    /// </summary>
    public override void AddToSequence(Vector3 pos, bool isAttack, bool isPatrol, bool repairCommand, Vector3 displayPosition)
    {
        if (AttackSequenceTargets.Count() >= 20)
        {
            AlertManager.Instance.ShowAlert(AlertManager.AlertType.TooManySequenceCommands);
        }
        else
        {
            if (ShouldInsert())
            {
                AttackSequenceTargets.Insert(InsertAtPosition(), new SequenceCommands()
                {
                    Position = pos,
                    PatrolPositions = new List<Vector3>() { pos },
                    IsRepairCommand = repairCommand,
                    IsAttackMove = isAttack,
                    IsPatrolMove = isPatrol,
                    DisplayPosition = displayPosition
                });
            }
            else if (isPatrol)
            {
                AttackSequenceTargets.Add(new SequenceCommands()
                {
                    Position = pos,
                    PatrolPositions = new List<Vector3>() { pos },
                    IsRepairCommand = repairCommand,
                    IsAttackMove = isAttack,
                    IsPatrolMove = isPatrol,
                    DisplayPosition = displayPosition
                });
            }
            else
            {
                AttackSequenceTargets.Add(new SequenceCommands()
                {
                    Position = pos,
                    IsRepairCommand = repairCommand,
                    IsAttackMove = isAttack,
                    IsPatrolMove = isPatrol,
                    DisplayPosition = displayPosition
                });
            }
        }
    }

    /// <summary>
    /// Called when a move completes: drops the head order and makes the arrival spot the new sentry
    /// point.
    /// </summary>
    public override void ClearedMoveCommand()
    {
        if (AttackSequenceTargets.Count > 0)
        {
            RemoveFromSequence(0);
        }
        vSentryPosition = transform.position;
    }

    /// <summary>
    /// Runs the villager checks at most once per AiUpdate; later calls in the same tick go to the
    /// base behaviour. Combat-like heads are handled first, then villager work.
    /// </summary>
    public override void HandleAttackSequence()
    {
        if (_checkedThisUpdate)
        {
            base.HandleAttackSequence();
            return;
        }
        _checkedThisUpdate = true;
        if (AttackSequenceTargets.Count > 0)
        {
            SequenceCommands current = AttackSequenceTargets[0];
            if (HandleWarpartySquence(ref current))
            {
                return;
            }
            if (HandleVillagerSequence(ref current))
            {
                return;
            }
        }
        else if (eCurrentVillagerState == VillagerState.VS_Attacking)
        {
            ActionTarget = null;
            SetVillagerState(VillagerState.VS_Idle);
        }
    }

    /// <summary>
    /// Returns true when the head order is combat. That means an enemy unit or building that is not
    /// a resource node, a position, patrol or attack-move order, or an order with no target while
    /// ActionTarget is hostile. Orders whose target is dead are dropped.
    /// </summary>
    protected bool HandleWarpartySquence(ref SequenceCommands current)
    {
        if (current.Target != null && current.Target.BuildingEntityType != BuildingEntityType.ET_Crystal && current.Target.BuildingEntityType != BuildingEntityType.ET_BerryBush && !IsAllied(current.Target))
        {
            if (current.Target.HasAnimatorHandler && current.Target.AnimatorHandler.IsDead)
            {
                RemoveFromSequence(0);
                return true;
            }
            SetVillagerState(VillagerState.VS_Attacking);
            return true;
        }
        else if (current.Target == null && (current.Position != Vector3.zero || current.IsPatrolMove || current.IsAttackMove || (ActionTarget != null && ActionTarget.BuildingEntityType != BuildingEntityType.ET_Crystal && ActionTarget.BuildingEntityType != BuildingEntityType.ET_BerryBush && !IsAllied(ActionTarget))))
        {
            //Is an attack move/patrol order
            if (m_bUnitAddedToHelpers)
            {
                m_bUnitAddedToHelpers = false;
                if (ActionTarget != null && ActionTarget.RebuildableComponent != null)
                {
                    ActionTarget.RebuildableComponent.RemoveBuilder(this);
                }
            }
            // A positional or hostile order also pulls the villager off any rebuildable it was
            // helping with, above.
            SetVillagerState(VillagerState.VS_Attacking);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Turns a head order that has a target into work: following a unit, building or repairing,
    /// delivering to a settlement or dropoff, gathering from a node, or walking to a full-health
    /// building. Returns true when the sequence handling for this tick is finished.
    /// </summary>
    protected bool HandleVillagerSequence(ref SequenceCommands current)
    {
        if (current.Target != null)
        {
            var isCenter = current.Target.BuildingEntityType == BuildingEntityType.ET_Settlement;
            var isDropoff = current.Target.BuildingEntityType == BuildingEntityType.ET_GatherHut;
            var hasRebuildable = current.Target.HasRebuildableComponent;
            var hasBuilding = current.Target.HasBuildingComponent;
            var hasHealth = current.Target.HasHealthComponent;
            var isHealthMax = false;
            if (hasHealth)
            {
                // Full health matters later: a repair order on a full building falls through to
                // the move case.
                isHealthMax = current.Target.HealthComponent.GetHealth() >= current.Target.HealthComponent.MaxHealth;
            }
            // Anything with AI behaviour is followed, and the move is reissued only when the
            // target has moved.
            if (current.Target.HasAIBehaviour)
            {
                if (current.Target.HasAnimatorHandler && current.Target.AnimatorHandler.IsDead)
                {
                    RemoveFromSequence(0);
                    return true;
                }
                //Follow target
                if (_lastTargetPosition != current.Target.transform.position)
                {
                    _lastTargetPosition = current.Target.transform.position;
                    HandleMoveCommand(current.Target.transform.position, true);
                }
                SetVillagerState(VillagerState.VS_Attacking);
            }
            else if (ActionTarget != current.Target)
            {
                // The branches below run only while the head target is not already ActionTarget,
                // so an order in progress is not restarted every tick.
                SetVillagerState(VillagerState.VS_Working);
                if (!isHealthMax)
                {
                    // A repair applies only to a damaged building with an explicit repair order.
                    if (hasBuilding && current.IsRepairCommand)
                    {
                        if (ActionTarget != current.Target)
                        {
                            HandleBuildCommand(current.Target);
                        }
                        return true;
                    }
                }
                // Unfinished buildings are always built, whether or not the repair flag is set.
                if (hasRebuildable)
                {
                    if (ActionTarget != current.Target)
                    {
                        HandleBuildCommand(current.Target);
                    }
                    return true;
                }
                if (isCenter || isDropoff)
                {
                    // Delivery case: the villager is carrying something now, or has just delivered
                    // a load for this order.
                    if (_wasCarryingResources || oCrystalStorageComponent.iCurrentResource > 0 || oFoodStorageComponent.iCurrentResource > 0)
                    {
                        //go back to gathering
                        if (_wasCarryingResources && oCrystalStorageComponent.iCurrentResource <= 0 && oFoodStorageComponent.iCurrentResource <= 0)
                        {
                            // The load is gone after an earlier delivery, so gathering resumes at
                            // the known node or at the node nearest this building, and the order
                            // is dropped.
                            _wasCarryingResources = false;
                            if (ResourceGatherNode == null)
                            {
                                FindClosestGatherNode(current.Target.transform.position);
                            }
                            if (ResourceGatherNode != null)
                            {
                                HandleGathererClick(ResourceGatherNode.transform.position, ResourceGatherNode.oEntity);
                            }
                            RemoveFromSequence(0);
                        }
                        // Last order: deliver here if still carrying; otherwise walk up and hand
                        // over once within 3.
                        if (AttackSequenceTargets.Count == 1)
                        {
                            //Go dropoff the resources first (fastest way to dropping off and getting back, imagine needing to cross the map to drop off, then cross the map to the crystal)
                            if (oCrystalStorageComponent.iCurrentResource > 0 || oFoodStorageComponent.iCurrentResource > 0)
                            {
                                _wasCarryingResources = true;
                                HandleGathererClick(current.Target.transform.position, current.Target);
                            }
                            //Just move to the location
                            if (!_wasCarryingResources)
                            {
                                HandleMoveCommand(current.Target.transform.position, true);
                                if (IsWithinDistanceOfEntity(current.Target, 3))
                                {
                                    HandleGathererClick(current.Target.transform.position, current.Target);
                                    RemoveFromSequence(0);
                                }
                            }
                        }
                        else
                        {
                            // More orders follow, so the villager just walks to the building and
                            // drops the order once within 3.
                            HandleMoveCommand(current.Target.transform.position, true);
                            if (IsWithinDistanceOfEntity(current.Target, 3))
                            {
                                RemoveFromSequence(0);
                            }
                        }
                        return true;
                    }
                }
                // Empty-handed with a settlement or dropoff as the last order: the villager heads
                // for the nearest gather node around it.
                if ((isCenter || isDropoff) && AttackSequenceTargets.Count == 1)
                {
                    //No more commands in sequence, go to closest gather node
                    FindClosestGatherNode(current.Target.transform.position);
                    if (ResourceGatherNode != null)
                    {
                        HandleGathererClick(ResourceGatherNode.transform.position, ResourceGatherNode.oEntity);
                    }
                    RemoveFromSequence(0);
                }
                else if (current.Target.HasGatherComponent)
                {
                    // Gather nodes go to the gather logic, and the order is used up.
                    HandleGathererClick(current.Target.transform.position, current.Target);
                    RemoveFromSequence(0);
                    return true;
                }
                if (!current.IsRepairCommand)
                {
                    if (hasBuilding)
                    {
                        // A finished, full-health building that is not a node becomes a plain move
                        // to its edge on the unit's side, and the next tick treats the target-free
                        // order as a move. Example: a building at the origin with radius 3 and the
                        // unit at (10,0,0) gives (3,0,0).
                        if (isHealthMax && !current.Target.HasGatherComponent)
                        {
                            Vector3 destPosition = current.Target.transform.position;
                            Vector3 directionToUnitFromDest = (transform.position - current.Target.transform.position).normalized;
                            Vector3 relativePosition = ((directionToUnitFromDest * (current.Target.Radius)));
                            Vector3 finalPosition = relativePosition + destPosition;
                            current.Position = finalPosition;
                            current.Target = null;
                            return true;
                        }
                    }
                }
                // Anything else switches to attacking and walks to the target's position as a
                // waypoint.
                SetVillagerState(VillagerState.VS_Attacking);
                ActionTarget = null;
                _lastTargetPosition = current.Target.transform.position;
                current.Position = current.Target.transform.position;

                HandleWayPointCommand();
                return true;
            }
            return true;
        }
        //No target set
        else
        {
            //Build structure?
            if (current.QueueAbility != null && current.Target == null && current.Position == Vector3.zero)
            {
                // A pending construction item with no target and no position puts the villager in
                // the build-queue state, which walks to the site and places the building.
                SetVillagerState(VillagerState.VS_Working);
                eCurrentBuilderState = BuilderState.BS_AwaitNextBuildCommand;
                eCurrentGatherBuilderState = GatherBuilderState.GBS_Building;
                SetGatherTypeState(GatherTypeState.GTS_None);
                return true;
            }
            else
            {
                // Orders with nothing to act on are discarded.
                RemoveFromSequence(0);
            }
        }

        return false;
    }

    /// <summary>
    /// Master-client tick. The order matters: update the moving flag, reset the per-tick sequence
    /// flag, clean up on death or defeat, stop under stun, evaluate the sequence, then run the
    /// state machines.
    /// </summary>
    public override void AiUpdate()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call AiUpdate on a non-master client");
            return;
        }
        UpdateIsMoving();
        _checkedThisUpdate = false;
        // Dead or no longer playing: release the node, the queue and the builder slot, then stop.
        if (oEntity.AnimatorHandler.IsDead || GetOwner().eCurrentVictoryState != WarpartyPlayer.VictoryState.VS_Playing)
        {
            ResourceGatherNode = null;
            oEntity.AbilityCollection.ClearConstructionQueue();
            if (ActionTarget != null)
            {
                EntityRebuildableComponent rebuildable = ActionTarget.RebuildableComponent;
                if (rebuildable != null)
                {
                    rebuildable.RemoveBuilder(this);
                }
            }
            return;
        }
        if (_crowdControlState == ECrowdControl.CC_Stun)
        {
            return;
        }

        HandleAttackSequence();

        // Villagers not on the player team stop after the sequence handling.
        if (oEntity.eTeamSetting != BaseEntity.EentityTeams.TEAM_Player)
        {
            return;
        }

        switch (eCurrentVillagerState)
        {
            // Attacking and idle hand over to the base unit logic and drop any gather type, so the
            // owner counters stay right.
            case VillagerState.VS_Attacking:
                MoveBehaviourAstar.SetVillagerGathering(false);
                SetGatherTypeState(GatherTypeState.GTS_None);
                base.AiUpdate();
                return;
            case VillagerState.VS_Working:
                //Just break, we still check for build work
                break;
            case VillagerState.VS_Idle:
                base.AiUpdate();
                MoveBehaviourAstar.SetVillagerGathering(false);
                SetGatherTypeState(GatherTypeState.GTS_None);
                return;
            case VillagerState.VS_FreshSpawnIdle:
                //Just spawned, wait a bit to make sure all attached entities can spawn properly and seek correct targets
                if (Time.time - _spawnTime >= SpawnToIdleTime)
                {
                    SetVillagerState(VillagerState.VS_Idle);
                }
                return;
            default:
                break;
        }

        // Reached only in VS_Working; the animation id chosen here reaches clients through
        // serialization.
        switch (eCurrentGatherBuilderState)
        {
            case GatherBuilderState.GBS_Gathering:
                HandleGathererState();
                _currentAnimationId = iGatheringAnimationID;
                break;
            case GatherBuilderState.GBS_Building:
                MoveBehaviourAstar.SetVillagerGathering(false);
                HandleBuilderState();
                _currentAnimationId = iBuildingAnimationID;
                break;
        }
    }

    /// <summary>
    /// After the base waypoint handling, a head order with no target abandons gathering and
    /// building; either way the villager ends in VS_Idle.
    /// </summary>
    protected override void HandleWayPointCommand()
    {
        base.HandleWayPointCommand();
        if (AttackSequenceTargets.Count > 0 && AttackSequenceTargets[0].Target == null)
        {
            ActionTarget = null;
            ResourceGatherNode = null;
            GoToGatherState(GatheringState.GS_Wait);
            eCurrentBuilderState = BuilderState.BS_None;
            SetVillagerState(VillagerState.VS_Idle);
        }
        else
        {
            SetVillagerState(VillagerState.VS_Idle);
        }
    }

    /// <summary>
    /// Vision range, scaled by VisionReductionForAttackMove during attack moves and cached in
    /// MaxRange.
    /// </summary>
    public override float CalculateMaximumDetectionRange()
    {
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

    /// <summary>
    /// Working villagers skip enemy detection, so gathering and building are not interrupted.
    /// Tourist mode, when cheats are allowed, forces the neutral animation.
    /// </summary>
    public override void HandleDetection(bool force = false)
    {
        if (Data.allowCheating && WarpartyPlayer.Local && WarpartyPlayer.Local.TouristMode)
        {
            oUnit.AnimatorHandler.SetAnimatorState(EntityAnimatorEventHandler.EAnimatorState.EAS_Neutral);
            return;
        }
        if (eCurrentVillagerState != VillagerState.VS_Working)
        {
            base.HandleDetection(force);
        }
    }

    /// <summary>
    /// Master-only state setters; on other instances the write is refused with a warning.
    /// </summary>
    protected void SetVillagerState(VillagerState state)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetVillagerState on a non-master client");
            return;
        }
        if (eCurrentVillagerState != state)
        {
            eCurrentVillagerState = state;
        }
    }

    protected void SetGatherBuilderState(GatherBuilderState state)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetGatherBuilderState on a non-master client");
            return;
        }
        if (eCurrentGatherBuilderState != state)
        {
            eCurrentGatherBuilderState = state;
        }
    }

    /// <summary>
    /// Keeps the owner's VillagersGatheringFood and VillagersGatheringCrystal counts in step by
    /// subtracting the old type and adding the new one, with berries counting as food. Crystal to
    /// berry gives crystal -1 and food +1; GTS_None adds and subtracts nothing. A human owner gets
    /// the new type through a targeted RPC, so its counters match.
    /// </summary>
    protected void SetGatherTypeState(GatherTypeState state)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call SetGatherTypeState on a non-master client");
            return;
        }
        if (eCurrentGatherTypeState != state)
        {
            switch (eCurrentGatherTypeState)
            {
                case GatherTypeState.GTS_Food:
                    GetOwner().VillagersGatheringFood--;
                    break;
                case GatherTypeState.GTS_Berry:
                    GetOwner().VillagersGatheringFood--;
                    break;
                case GatherTypeState.GTS_Crystal:
                    GetOwner().VillagersGatheringCrystal--;
                    break;
            }
            eCurrentGatherTypeState = state;
            switch (eCurrentGatherTypeState)
            {
                case GatherTypeState.GTS_Food:
                    GetOwner().VillagersGatheringFood++;
                    break;
                case GatherTypeState.GTS_Berry:
                    GetOwner().VillagersGatheringFood++;
                    break;
                case GatherTypeState.GTS_Crystal:
                    GetOwner().VillagersGatheringCrystal++;
                    break;
            }

            if (GetOwner().GetComponent<HumanPlayer>())
            {
                TargetSetGatherTypeState(GetOwner().connectionToClient, state);
            }
        }
    }

    /// <summary>
    /// Sends the new type only to the owning player's client.
    /// </summary>
    protected void TargetSetGatherTypeState(WarpartyPlayer targetPlayer, GatherTypeState state)
    {
        TargetRPC("PUNTargetSetGatherTypeState", targetPlayer, state);
    }

    /// <summary>
    /// Runs on the receiving client and repeats the same counter bookkeeping against the type held
    /// there.
    /// </summary>
    [PunRPC]
    protected void PUNTargetSetGatherTypeState(GatherTypeState state)
    {
        switch (eCurrentGatherTypeState)
        {
            case GatherTypeState.GTS_Food:
                GetOwner().VillagersGatheringFood -= 1;
                break;
            case GatherTypeState.GTS_Berry:
                GetOwner().VillagersGatheringFood -= 1;
                break;
            case GatherTypeState.GTS_Crystal:
                GetOwner().VillagersGatheringCrystal--;
                break;
        }
        eCurrentGatherTypeState = state;
        switch (eCurrentGatherTypeState)
        {
            case GatherTypeState.GTS_Food:
                GetOwner().VillagersGatheringFood += 1;
                break;
            case GatherTypeState.GTS_Berry:
                GetOwner().VillagersGatheringFood += 1;
                break;
            case GatherTypeState.GTS_Crystal:
                GetOwner().VillagersGatheringCrystal++;
                break;
        }
    }

    /// <summary>
    /// Animation hit events. Clients play the base attack effects only while the building animation
    /// runs; the master applies what the hit does.
    /// </summary>
    override public void OnAnimationActionNotify(EntityAnimatorEventHandler.AnimatorEventNotifyType type, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler source)
    {
        //Client just handles attack functions (particle effects and sounds)
        if (isClient && _currentAnimationId == iBuildingAnimationID)
        {
            base.OnAnimationActionNotify(type, currentState, source);
        }
        //Server is in full control
        if (isServer)
        {
            switch (eCurrentVillagerState)
            {
                case VillagerState.VS_Working:
                    switch (eCurrentGatherBuilderState)
                    {
                        case GatherBuilderState.GBS_Building:

                            switch (eCurrentBuilderState)
                            {
                                // Each hit restores RepairHealthPerHit for
                                // FoodReductionPerRepairTick food. With 30 and 5, a building at
                                // 100 of 200 health needs four hits and 20 food to reach full.
                                case BuilderState.BS_Repair:
                                    var targetHealthComponent = ActionTarget.HealthComponent;
                                    if (targetHealthComponent != null && targetHealthComponent.GetHealth() < targetHealthComponent.GetMaxHealth() && GetOwner().oPlayerResources.iCurrentFood >= FoodReductionPerRepairTick)
                                    {
                                        targetHealthComponent.SetHealth(targetHealthComponent.GetHealth() + RepairHealthPerHit);
                                        GetOwner().oPlayerResources.ChangeFoodAmount(-FoodReductionPerRepairTick);
                                    }
                                    else
                                    {
                                        // Full health, not enough food or no health component: the
                                        // order is dropped. If more orders remain they take over;
                                        // otherwise the villager goes idle.
                                        if (AttackSequenceTargets.Count > 0)
                                        {
                                            RemoveFromSequence(0);
                                            if (AttackSequenceTargets.Count > 0)
                                            {
                                                return;
                                            }
                                        }
                                        ActionTarget = null;
                                        eCurrentBuilderState = BuilderState.BS_None;
                                        SetVillagerState(VillagerState.VS_Idle);
                                    }
                                    break;
                            }
                            break;
                    }
                    break;
                // Outside work, a hit acts on ActionTarget only within weapon range.
                default:
                    if (ActionTarget != null)
                    {
                        if (oUnit.DistanceToEntity(ActionTarget) <= oUnit.WeaponComponent.MaximumRange)
                        {
                            PerformAction();
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Gathering Handling.
    /// </summary>

    protected void GoToGatherState(GatheringState newstate)
    {
        // Enters the requested gather state when its condition holds. Gathering needs a node,
        // which is searched for from the current position if missing; returning needs a dropoff,
        // which is searched for otherwise. A repeat request for the current state is ignored.
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call GoToGatherState on a non-master client");
            return;
        }
        if (newstate == eCurrentGatheringState)
        {
            return;
        }
        switch (newstate)
        {
            case GatheringState.GS_Gather:
                if (ResourceGatherNode == null)
                {
                    FindGatherNode(transform.position, true);
                }
                // With no node within range, the villager waits.
                eCurrentGatheringState = ResourceGatherNode ? GatheringState.GS_Gather : GatheringState.GS_Wait;
                break;

            case GatheringState.GS_Return:
                if (m_ResourceDropOffpoint)
                {
                    eCurrentGatheringState = GatheringState.GS_Return;
                }
                else
                {
                    eCurrentGatheringState = GatheringState.GS_Wait;
                    FindDropoff(eCurrentGatherTypeState, true);
                }
                break;

            case GatheringState.GS_Wait:
                break;
            default: break;
        }
    }

    /// <summary>
    /// Picks the nearest owned dropoff for the gather type; crystal needs one whose eDropOffBy is
    /// ET_Villager. The current dropoff seeds the search with a distance of float.MaxValue, so the
    /// first listed dropoff within that distance replaces it and each closer one after it takes
    /// over.
    /// </summary>
    protected void FindDropoff(GatherTypeState gatherState, bool force = false)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call FindDropoff on a non-master client");
            return;
        }

        EntityDropOffComponent closestPoint = m_ResourceDropOffpoint;
        float fClosestDistance = float.MaxValue;

        switch (gatherState)
        {
            case GatherTypeState.GTS_Food:
                foreach (EntityFoodDropoffComponent e in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityFoodDropoffComponent>(GetOwner()))
                {
                    if (closestPoint == null)
                    {
                        closestPoint = e;
                        fClosestDistance = DistanceToEntity(closestPoint);
                    }
                    else if (IsWithinDistanceOfEntity(e, fClosestDistance))
                    {
                        closestPoint = e;
                        fClosestDistance = DistanceToEntity(closestPoint);
                    }
                }
                break;
            case GatherTypeState.GTS_Berry:
                foreach (EntityFoodDropoffComponent e in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityFoodDropoffComponent>(GetOwner()))
                {
                    if (closestPoint == null)
                    {
                        closestPoint = e;
                        fClosestDistance = DistanceToEntity(closestPoint);
                    }
                    else if (IsWithinDistanceOfEntity(e, fClosestDistance))
                    {
                        closestPoint = e;
                        fClosestDistance = DistanceToEntity(closestPoint);
                    }
                }
                break;
            case GatherTypeState.GTS_Crystal:
                foreach (EntityCrystalDropoffComponent e in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityCrystalDropoffComponent>(GetOwner()))
                {
                    if (closestPoint == null && e.eDropOffBy == UnitEntityType.ET_Villager)
                    {
                        closestPoint = e;
                        fClosestDistance = DistanceToEntity(closestPoint);
                    }
                    else if (IsWithinDistanceOfEntity(e, fClosestDistance) && e.eDropOffBy == UnitEntityType.ET_Villager)
                    {
                        closestPoint = e;
                        fClosestDistance = DistanceToEntity(closestPoint);
                    }
                }
                break;
        }

        // Checked against the current gather type, not the parameter: a dropoff of the wrong kind
        // is discarded, and so is the candidate if it is that same dropoff.
        switch (eCurrentGatherTypeState)
        {
            case GatherTypeState.GTS_Food:
                if ((m_ResourceDropOffpoint as EntityFoodDropoffComponent) == null)
                {
                    if (closestPoint == m_ResourceDropOffpoint)
                    {
                        closestPoint = null;
                    }
                    m_ResourceDropOffpoint = null;
                }
                break;
            case GatherTypeState.GTS_Berry:
                if ((m_ResourceDropOffpoint as EntityFoodDropoffComponent) == null)
                {
                    if (closestPoint == m_ResourceDropOffpoint)
                    {
                        closestPoint = null;
                    }
                    m_ResourceDropOffpoint = null;
                }
                break;
            case GatherTypeState.GTS_Crystal:
                if ((m_ResourceDropOffpoint as EntityCrystalDropoffComponent) == null)
                {
                    if (closestPoint == m_ResourceDropOffpoint)
                    {
                        closestPoint = null;
                    }
                    m_ResourceDropOffpoint = null;
                }
                break;
            default:
                m_ResourceDropOffpoint = null;
                break;
        }
        if (closestPoint)
        {
            m_ResourceDropOffpoint = closestPoint;
        }
        // With no dropoff at all, the gather loop is sent to waiting.
        if (m_ResourceDropOffpoint == null)
        {
            GoToGatherState(GatheringState.GS_Wait);
        }
    }

    /// <summary>
    /// Finds the nearest node of the current gather type around position, where zero means the
    /// unit's own position. The first candidate must lie within fGatherNodeSearchDistance; later
    /// ones only need to be closer, which keeps them inside the radius as well.
    /// </summary>
    protected void FindGatherNode(Vector3 position, bool force = false)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call FindGatherNode on a non-master client");
            return;
        }
        Vector3 vFinalPosition = (position != Vector3.zero ? position : transform.position);
        EntityGatherComponent closestNode = null;
        GatherTypeState eCheckState = eCurrentGatherTypeState;
        switch (eCheckState)
        {
            // Farms: only own, finished ones with a free interactor slot.
            case GatherTypeState.GTS_Food:
                foreach (EntityFoodGatherComponent e in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityFoodGatherComponent>(GetOwner()))
                {
                    if (e.oEntity.RebuildableComponent != null)
                    {
                        continue;
                    }
                    if (closestNode == null && e.GetCurrentInteractorNumber() < e.iMaxInteractors &&
                        e.DistanceToPoint(vFinalPosition) < fGatherNodeSearchDistance)
                    {
                        closestNode = e;
                    }
                    else if (closestNode != null && e.GetCurrentInteractorNumber() < e.iMaxInteractors &&
                        e.DistanceToPoint(vFinalPosition) < closestNode.DistanceToPoint(vFinalPosition))
                    {
                        closestNode = e;
                    }
                }
                break;
            // Berry bushes: any not owned by this player, with no interactor limit.
            case GatherTypeState.GTS_Berry:
                foreach (EntityFoodGatherComponent e in LevelCollectionManager.Instance.GetAllComponentsNotOwnedBy<EntityFoodGatherComponent>(GetOwner()))
                {
                    if (e.oEntity.BuildingEntityType != BuildingEntityType.ET_BerryBush)
                    {
                        continue;
                    }
                    if (closestNode == null && e.DistanceToPoint(vFinalPosition) < fGatherNodeSearchDistance)
                    {
                        closestNode = e;
                    }
                    else if (closestNode != null && e.DistanceToPoint(vFinalPosition) < closestNode.DistanceToPoint(vFinalPosition))
                    {
                        closestNode = e;
                    }
                }
                break;
            case GatherTypeState.GTS_Crystal:
                // Crystal: every node on the map.
                foreach (EntityCrystalGatherComponent e in LevelCollectionManager.Instance.GetAllComponents<EntityCrystalGatherComponent>())
                {
                    if (closestNode == null && e.DistanceToPoint(vFinalPosition) < fGatherNodeSearchDistance)
                    {
                        closestNode = e;
                    }
                    else if (closestNode != null && e.DistanceToPoint(vFinalPosition) < closestNode.DistanceToPoint(vFinalPosition))
                    {
                        closestNode = e;
                    }
                }
                break;
        }

        if (closestNode != null)
        {
            // Prefers the food gather component on the same object when there is one.
            var hasFoodGath = closestNode.GetComponent<EntityFoodGatherComponent>();
            ResourceGatherNode = hasFoodGath ? hasFoodGath : closestNode;
        }
        else
        {
            // Nothing found: go idle and release the old node.
            SetVillagerState(VillagerState.VS_Idle);
            ResourceGatherNode = null;
        }

        // Makes sure a dropoff exists for the chosen type.
        if (m_ResourceDropOffpoint == null)
        {
            FindDropoff(eCurrentGatherTypeState, true);
        }
    }

    /// <summary>
    /// Like FindGatherNode, but across both kinds at once: usable food nodes and all crystal nodes
    /// compete on distance, and the winner decides the gather type. Example: a berry bush at 12 and
    /// a crystal at 8 give crystal.
    /// </summary>
    protected void FindClosestGatherNode(Vector3 position, bool force = false)
    {
        Vector3 vFinalPosition = (position != Vector3.zero ? position : transform.position);
        EntityGatherComponent closestNode = null;
        foreach (EntityFoodGatherComponent e in LevelCollectionManager.Instance.GetAllComponents<EntityFoodGatherComponent>())
        {
            // Skips food nodes still under construction and other players' farms.
            if (e.oEntity.HasRebuildableComponent || (e.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm && e.GetOwner() != GetOwner()))
            {
                continue;
            }
            if (closestNode == null && e.GetCurrentInteractorNumber() < e.iMaxInteractors &&
                e.DistanceToPoint(vFinalPosition) < fGatherNodeSearchDistance)
            {
                closestNode = e;
            }
            else if (closestNode != null && e.GetCurrentInteractorNumber() < e.iMaxInteractors &&
                e.DistanceToPoint(vFinalPosition) < closestNode.DistanceToPoint(vFinalPosition))
            {
                closestNode = e;
            }
        }
        foreach (EntityCrystalGatherComponent e in LevelCollectionManager.Instance.GetAllComponents<EntityCrystalGatherComponent>())
        {
            if (closestNode == null && e.DistanceToPoint(vFinalPosition) < fGatherNodeSearchDistance)
            {
                closestNode = e;
            }
            else if (closestNode != null && e.DistanceToPoint(vFinalPosition) < closestNode.DistanceToPoint(vFinalPosition))
            {
                closestNode = e;
            }
        }

        if (closestNode != null)
        {
            var hasFoodComp = closestNode.GetComponent<EntityFoodGatherComponent>();
            if (hasFoodComp)
            {
                ResourceGatherNode = hasFoodComp;
                SetGatherTypeState(hasFoodComp.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm ? GatherTypeState.GTS_Food : GatherTypeState.GTS_Berry);
            }
            else
            {
                ResourceGatherNode = closestNode;
                SetGatherTypeState(GatherTypeState.GTS_Crystal);
            }
        }
        else
        {
            SetVillagerState(VillagerState.VS_Idle);
            ResourceGatherNode = null;
        }

        if (m_ResourceDropOffpoint == null)
        {
            FindDropoff(eCurrentGatherTypeState, true);
        }
    }

    /// <summary>
    /// Builder functions.
    /// </summary>

    protected virtual void HandleBuilderState()
    {
        // Builder dispatch. Clearing the gather node on each tick releases any interactor or farm
        // slot while building.
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleBuilderState on a non-master client");
            return;
        }
        ResourceGatherNode = null;

        switch (eCurrentBuilderState)
        {
            case BuilderState.BS_None:
                SetVillagerState(VillagerState.VS_Idle);
                break;
            case BuilderState.BS_Follow:
                HandleBuilderFollowState();
                break;
            case BuilderState.BS_Repair:
                HandleBuilderRepairState();
                break;
            case BuilderState.BS_Build:
                HandleBuilderBuildState();
                break;
            case BuilderState.BS_AwaitNextBuildCommand:
                HandleBuilderConstructionState();
                break;
        }
    }

    /// <summary>
    /// Copies the build target of the followed villager and hands over to BS_Build. The follow link
    /// is cleared either way, so with no target the next tick finds none and falls to BS_None.
    /// </summary>
    protected void HandleBuilderFollowState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleBuilderFollowState on a non-master client");
            return;
        }
        if (oFollowTarget == null)
        {
            eCurrentBuilderState = BuilderState.BS_None;
            return;
        }

        EntityAIBehaviourVillager foundVillagerUnit = oFollowTarget.GetComponent<EntityAIBehaviourVillager>();
        BaseEntity buildTarget = foundVillagerUnit.ActionTarget;
        if (buildTarget != null)
        {
            ActionTarget = buildTarget;
            eCurrentBuilderState = BuilderState.BS_Build;
        }

        oFollowTarget = null;
    }

    /// <summary>
    /// Repairs ActionTarget. It finishes the order when the target is gone or at full health, and
    /// otherwise closes in and plays the interaction; the healing itself comes from
    /// OnAnimationActionNotify.
    /// </summary>
    protected void HandleBuilderRepairState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleBuilderRepairState on a non-master client");
            return;
        }
        if (ActionTarget == null)
        {
            if (AttackSequenceTargets.Count > 0)
            {
                RemoveFromSequence(0);
                if (AttackSequenceTargets.Count > 0)
                {
                    return;
                }
            }
            eCurrentBuilderState = BuilderState.BS_None;
            SetVillagerState(VillagerState.VS_Idle);
            return;
        }

        EntityHealthComponent buildTargetHealthComponent = ActionTarget.HealthComponent;
        if (buildTargetHealthComponent.GetHealth() >= buildTargetHealthComponent.GetMaxHealth())
        {
            if (AttackSequenceTargets.Count > 0)
            {
                RemoveFromSequence(0);
                if (AttackSequenceTargets.Count > 0)
                {
                    return;
                }
            }
            // A repaired gather node or dropoff is reissued as a plain click, so gathering resumes
            // there.
            if (ActionTarget.GetComponent<EntityGatherComponent>() != null || ActionTarget.GetComponent<EntityDropOffComponent>() != null)
            {
                HandleClickCommand(ActionTarget.transform.position, ActionTarget, false, false, false);
                return;
            }
            ActionTarget = null;
            eCurrentBuilderState = BuilderState.BS_None;
            SetVillagerState(VillagerState.VS_Idle);
            return;
        }

        // Approach: steps towards the target by the sum of both radii, measured from the unit's
        // own position. With the unit at the origin, the target at (10,0,0) and radii 0.5 and 3,
        // the goal is (3.5,0,0).
        if (!oUnit.IsWithinDistanceOfEntity(ActionTarget, this.Range))
        {
            Vector3 sourcePosition = this.transform.position;
            Vector3 directionToDestFromUnit = (ActionTarget.transform.position - this.transform.position).normalized;
            Vector3 pos = ((directionToDestFromUnit * (Radius + ActionTarget.Radius)));
            Vector3 finalPosition = pos + sourcePosition;
            // Reissues the move only when the goal shifts by more than
            // MinimumDistanceToUpdateMove, which avoids repathing on every tick.
            if (Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, finalPosition) > MinimumDistanceToUpdateMove)
            {
                HandleMoveCommand(finalPosition, false);
            }
            return;
        }
        else
        {
            PlayInteraction();
        }
    }

    /// <summary>
    /// Builds ActionTarget, or decides what comes next once it is null or destroyed.
    /// </summary>
    protected virtual void HandleBuilderBuildState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleBuilderBuildState on a non-master client");
            return;
        }

        // If the followed villager has died, this villager takes over its target.
        if (oFollowTarget && oFollowTarget.AnimatorHandler.IsDead)
        {
            BaseEntity newComp = oFollowTarget.GetComponent<EntityAIBehaviourVillager>().ActionTarget;
            if (newComp != ActionTarget)
            {
                eCurrentBuilderState = BuilderState.BS_Follow;
                ActionTarget = newComp;
            }
        }

        // The target is finished or gone.
        if (Utility.IsNullOrDestroyed(ActionTarget))
        {
            // The followed villager still has queued items, so this villager follows it again.
            if (oFollowTarget && oFollowTarget.GetComponent<EntityAIBehaviourVillager>().oEntity.AbilityCollection.aConstructionqueue.Count > 0)
            {
                eCurrentBuilderState = BuilderState.BS_Follow;
                if (AttackSequenceTargets.Count == 0)
                {
                    SetGatherBuilderState(GatherBuilderState.GBS_Building);
                }
                else
                {
                    SetVillagerState(VillagerState.VS_Idle);
                    return;
                }
            }
            else
            {
                if (_wasBuildingFarm && oEntity.AbilityCollection.aConstructionqueue.Count <= 0)
                {
                }
                else if (_wasBuildingStorage && oEntity.AbilityCollection.aConstructionqueue.Count <= 0)
                {
                    // After a settlement or gather hut, the villager goes gathering.
                    // FindClosestGatherNode is tried up to three times, with crystal, berry and
                    // then food set as the gather type before each try, stopping at the first try
                    // that finds a node.
                    SetGatherBuilderState(GatherBuilderState.GBS_Gathering);
                    SetGatherTypeState(GatherTypeState.GTS_Crystal);
                    FindClosestGatherNode(transform.position, true);
                    if (ResourceGatherNode)
                    {
                        HandleGatherCommand(ResourceGatherNode);
                    }
                    else
                    {
                        SetGatherTypeState(GatherTypeState.GTS_Berry);
                        FindClosestGatherNode(transform.position, true);
                        if (ResourceGatherNode)
                        {
                            HandleGatherCommand(ResourceGatherNode);
                        }
                        else
                        {
                            SetGatherTypeState(GatherTypeState.GTS_Food);
                            FindClosestGatherNode(transform.position, true);
                            if (ResourceGatherNode)
                            {
                                HandleGatherCommand(ResourceGatherNode);
                            }
                        }
                    }
                    GoToGatherState(GatheringState.GS_Gather);
                    eCurrentBuilderState = BuilderState.BS_None;
                    HandleGatherCommand(ResourceGatherNode);
                    _wasBuildingStorage = false;
                }
                else
                {
                    // Otherwise the villager waits for the next queued construction item.
                    eCurrentBuilderState = BuilderState.BS_AwaitNextBuildCommand;
                }
            }
            m_bUnitAddedToHelpers = false;
            return;
        }

        // Remembered so the finished-target branch knows what kind of building was just built.
        if (ActionTarget.BuildingEntityType == BuildingEntityType.ET_Farm)
        {
            _wasBuildingFarm = true;
        }
        else
        {
            _wasBuildingFarm = false;
        }
        if (ActionTarget.BuildingEntityType == BuildingEntityType.ET_GatherHut || ActionTarget.BuildingEntityType == BuildingEntityType.ET_Settlement)
        {
            _wasBuildingStorage = true;
        }
        else
        {
            _wasBuildingStorage = false;
        }

        // In range of an own unfinished building: interact, and register as a builder once.
        if (IsWithinDistanceOfEntity(ActionTarget, Range))
        {
            if (ActionTarget.GetOwner() == GetOwner() && ActionTarget != null && ActionTarget.HasRebuildableComponent)
            {
                PlayInteraction();
                if (!m_bUnitAddedToHelpers)
                {
                    ActionTarget.RebuildableComponent.AddBuilder(this);
                    m_bUnitAddedToHelpers = true;
                }
            }
        }
        else
        {
            // Out of range: leave the builder list and approach the edge facing the unit. For a
            // building at the origin with radius 3 and a unit of radius 0.5 at (10,0,0), the goal
            // is (3.5,0,0).
            if ((ActionTarget != null && ActionTarget.HasRebuildableComponent) || ActionTarget.HasBuildingComponent)
            {
                float fBuildingRadius = ActionTarget.CalculateRadius();
                Vector3 destPosition = ActionTarget.transform.position;
                Vector3 directionToUnitFromDest = (transform.position - ActionTarget.transform.position).normalized;
                Vector3 pos = ((directionToUnitFromDest * (Radius + fBuildingRadius)));
                Vector3 finalPosition = pos + destPosition;
                if (m_bUnitAddedToHelpers && ActionTarget.RebuildableComponent != null)
                {
                    ActionTarget.RebuildableComponent.RemoveBuilder(this);
                    m_bUnitAddedToHelpers = false;
                }
                if (Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, finalPosition) > MinimumDistanceToUpdateMove)
                {
                    HandleMoveCommand(finalPosition, true);
                }
            }
        }
    }

    /// <summary>
    /// Turns another villager's pending queue entry into a direct build order on a placed building.
    /// The sequence entry with the same RandomAssignedId gets the building as its target, and the
    /// matching construction item is removed and announced as removed.
    /// </summary>
    virtual public void ReplaceQueuedItemWithObject(EntityConstructionAbilityCollectionComponent.ConstructionQueueItem queueItem, BaseEntity buildingTarget)
    {
        for (int i = 0; i < AttackSequenceTargets.Count; i++)
        {
            if (AttackSequenceTargets[i].QueueAbility != null && AttackSequenceTargets[i].QueueAbility.RandomAssignedId == queueItem.RandomAssignedId)
            {
                AttackSequenceTargets[i].Target = buildingTarget;
                AttackSequenceTargets[i].QueueAbility = null;
                break;
            }
        }
        for (int i = 0; i < oEntity.AbilityCollection.aConstructionqueue.Count; i++)
        {
            if (oEntity.AbilityCollection.aConstructionqueue[i].RandomAssignedId == queueItem.RandomAssignedId)
            {
                oEntity.AbilityCollection.RemoveFromConstructionQueue(i, false);
                // Announced with bAddToQueue true, so the listeners refresh the UI without
                // clearing the sequence.
                oEntity.AbilityCollection.oEventOnConstructionQueueChangedServer.Invoke(queueItem, QueueChangeType.QCT_Removed, true);
                break;
            }
        }
    }

    /// <summary>
    /// Places the first building item in the construction queue. The villager walks to its site,
    /// then tries to place it at most once per fAttemptToBuildInterval. A blocked site pushes own
    /// units aside or drops the item, and a placed building becomes this villager's build target.
    /// </summary>
    virtual protected void HandleBuilderConstructionState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleBuilderConstructionState on a non-master client");
            return;
        }
        if (oEntity.AbilityCollection.aConstructionqueue.Count > 0)
        {
            // Null if the queue holds no building item.
            var queueItem = oEntity.AbilityCollection.aConstructionqueue.FirstOrDefault((a) => { return a.oConstrucionAbilityTarget as ConstructionAbility_Building != null; });

            if (!Utility.IsNullOrDestroyed(queueItem))
            {
                var buildingAbility = queueItem.oConstrucionAbilityTarget as ConstructionAbility_Building;

                float fDistance = DistanceToPoint(queueItem.vTargetLocation);
                float fBuildingRadius = buildingAbility.BuildingToConstruct.oEntity.CalculateRadius();

                // Reach is measured to the footprint edge: standing 5 from a site of radius 3
                // leaves 2, which is beyond a Range of 1.5, so the unit moves.
                if (fDistance - fBuildingRadius > Range)
                {
                    float fRadius = buildingAbility.BuildingToConstruct.oEntity.CalculateRadius();
                    Vector3 destPosition = queueItem.vTargetLocation;
                    Vector3 directionToUnitFromDest = (transform.position - queueItem.vTargetLocation).normalized;
                    Vector3 pos = ((directionToUnitFromDest * (Radius + fRadius)));
                    Vector3 finalPosition = pos + destPosition;
                    //Make sure we are close to the destination, but not at the destination, that would possibly cause the builder to run into buildings already constructed
                    if (Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, finalPosition) > MinimumDistanceToUpdateMove)
                    {
                        HandleMoveCommand(finalPosition, true);
                    }
                }
                else
                {
                    if (fLastBuildAttemptTimestamp + fAttemptToBuildInterval < Time.time)
                    {
                        List<BaseEntity> temp = new List<BaseEntity>();
                        fLastBuildAttemptTimestamp = Time.time;
                        // temp collects whatever blocks the footprint.
                        if (Utility.HasRoomBetweenEntities(queueItem.vTargetLocation, buildingAbility.BuildingToConstruct.oEntity.CalculateRadius(), ref temp))
                        {
                            bool reachedMax;
                            // Placement is no longer allowed, so the item is dropped; the second
                            // argument is true only when no other own villager holds the same
                            // item.
                            if (!buildingAbility.CanStillConstruct(GetOwner(), oEntity, out reachedMax))
                            {
                                foreach (var item in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(GetOwner()))
                                {
                                    if (item == this)
                                    {
                                        continue;
                                    }
                                    foreach (var otherQueueItem in item.oEntity.AbilityCollection.aConstructionqueue)
                                    {
                                        if (otherQueueItem.RandomAssignedId == oEntity.AbilityCollection.aConstructionqueue[0].RandomAssignedId)
                                        {
                                            oEntity.AbilityCollection.RemoveFromConstructionQueue(0, false);
                                            return;
                                        }
                                    }
                                }
                                oEntity.AbilityCollection.RemoveFromConstructionQueue(0, true);
                                return;
                            }
                            else
                            {
                                // Creates the building at the queued spot and copies the
                                // owner-adjusted time and costs into its rebuildable component.
                                var newEntity = Utility.CreateEntity<BaseEntity>(queueItem.vTargetLocation, queueItem.vTargetRotation, buildingAbility.BuildingToConstruct.oEntity, GetOwner(), null, true, true);
                                if (newEntity.RebuildableComponent)
                                {
                                    newEntity.RebuildableComponent.fTimeTillConstruct = buildingAbility.GetActualConstructionTime(GetOwner());
                                    newEntity.RebuildableComponent.fFoodCost = buildingAbility.ActualFoodCost(GetOwner(), newEntity);
                                    newEntity.RebuildableComponent.fCrystalCost = buildingAbility.ActualCrystalCost(GetOwner(), newEntity);
                                    newEntity.RebuildableComponent.fPowerCost = buildingAbility.ActualPowerCost(GetOwner());
                                }
                                // Other villagers queued on the same item are pointed at the new
                                // building, so they help build it instead of placing another.
                                if (AttackSequenceTargets.Count > 0)
                                {
                                    //Move any other shift orders up to this unit
                                    foreach (var item in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(GetOwner()))
                                    {
                                        if (item == this)
                                        {
                                            continue;
                                        }
                                        item.ReplaceQueuedItemWithObject(oEntity.AbilityCollection.aConstructionqueue[0], newEntity);
                                    }
                                }
                                oEntity.AbilityCollection.RemoveFromConstructionQueue(0, false);
                                HandleBuildCommand(newEntity);
                                // The head entry now targets the placed building.
                                if (AttackSequenceTargets.Count > 0)
                                {
                                    AttackSequenceTargets[0].Target = ActionTarget;
                                    AttackSequenceTargets[0].QueueAbility = null;
                                }
                                ActionTarget.RebuildableComponent.AddBuilder(this);
                                PlayInteraction();
                                m_bUnitAddedToHelpers = true;
                            }
                        }
                        else
                        {
                            // Blocked by entities: this villager's own movement stops unless it is
                            // itself one of the blockers.
                            if (temp.Count > 0)
                            {
                                if (!temp.Contains(oEntity))
                                {
                                    MoveBehaviourAstar.ClearMoveCommands(true);
                                }
                                // Something foreign or without AI blocks the site and cannot be
                                // moved, so the item is dropped.
                                if (temp.Any(e => e.GetOwner() != GetOwner() || e.AIBehaviour == null))
                                {
                                    foreach (var item in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(GetOwner()))
                                    {
                                        if (item == this)
                                        {
                                            continue;
                                        }
                                        foreach (var otherQueueItem in item.oEntity.AbilityCollection.aConstructionqueue)
                                        {
                                            if (otherQueueItem.RandomAssignedId == oEntity.AbilityCollection.aConstructionqueue[0].RandomAssignedId)
                                            {
                                                oEntity.AbilityCollection.RemoveFromConstructionQueue(0, false);
                                                return;
                                            }
                                        }
                                    }
                                    oEntity.AbilityCollection.RemoveFromConstructionQueue(0, true);
                                    return;
                                }
                                // Only own units remain, so each is pushed outward along the line
                                // from the site through it. With Radius 0.5, a building radius of
                                // 3 and Range 1.5, the push distance is 6.5 plus three times the
                                // minimum spacing between buildings.
                                foreach (BaseEntity e in temp)
                                {
                                    Vector3 destPosition = e.transform.position;
                                    Vector3 directionToUnitFromDest = (e.transform.position - queueItem.vTargetLocation).normalized;
                                    float fTotalRadius = (Radius + buildingAbility.BuildingToConstruct.oEntity.CalculateRadius() + Range * 2) + (WarpartySettings.fMinimumDistanceBetweenBuildings * 3);
                                    Vector3 pos = ((directionToUnitFromDest * (fTotalRadius)));
                                    Vector3 finalPosition = pos + destPosition;
                                    if (Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, finalPosition) > MinimumDistanceToUpdateMove)
                                    {
                                        e.AIBehaviour.HandleMoveCommand(finalPosition, true);
                                    }
                                }
                            }
                            else
                            {
                                // Blocked with no reported blocker: the item is dropped.
                                foreach (var item in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(GetOwner()))
                                {
                                    if (item == this)
                                    {
                                        continue;
                                    }
                                    foreach (var otherQueueItem in item.oEntity.AbilityCollection.aConstructionqueue)
                                    {
                                        if (otherQueueItem.RandomAssignedId == oEntity.AbilityCollection.aConstructionqueue[0].RandomAssignedId)
                                        {
                                            oEntity.AbilityCollection.RemoveFromConstructionQueue(0, false);
                                            return;
                                        }
                                    }
                                }
                                oEntity.AbilityCollection.RemoveFromConstructionQueue(0, true);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Empty queue: idle.
            SetVillagerState(VillagerState.VS_Idle);
        }
    }

    /// <summary>
    /// Rebuildable targets are built and damaged finished buildings are repaired; anything else
    /// cancels building and makes the villager idle.
    /// </summary>
    protected void HandleBuildCommand(BaseEntity mouseoverEntity)
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleBuildCommand on a non-master client");
            return;
        }

        EntityHealthComponent mouseoverEntityHealthComponent = mouseoverEntity.HealthComponent;
        if (mouseoverEntity.HasRebuildableComponent)
        {
            ActionTarget = mouseoverEntity;
            SetGatherBuilderState(GatherBuilderState.GBS_Building);
            eCurrentBuilderState = BuilderState.BS_Build;
        }
        else if (mouseoverEntity.HasBuildingComponent &&
                 mouseoverEntityHealthComponent != null &&
                 mouseoverEntityHealthComponent.GetHealth() < mouseoverEntityHealthComponent.GetMaxHealth())
        {
            ActionTarget = mouseoverEntity;
            SetGatherBuilderState(GatherBuilderState.GBS_Building);
            eCurrentBuilderState = BuilderState.BS_Repair;
        }
        else
        {
            SetVillagerState(VillagerState.VS_Idle);
            eCurrentBuilderState = BuilderState.BS_None;
            ActionTarget = null;
        }
    }

    /// <summary>
    /// Gatherer Handling.
    /// </summary>

    protected void HandleGathererState()
    {
        // Runs the gather loop. Gathering and returning flag the mover as gathering; waiting for
        // longer than fWaitStateTime, 2 seconds, gives up to idle.
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleGathererState on a non-master client");
            return;
        }
        switch (eCurrentGatheringState)
        {
            case GatheringState.GS_Gather:
                MoveBehaviourAstar.SetVillagerGathering(true);
                HandleGathererGatherState();
                fWaitStateTimer = 0.0f;
                break;
            case GatheringState.GS_Return:
                MoveBehaviourAstar.SetVillagerGathering(true);
                HandleGathererReturnState();
                fWaitStateTimer = 0.0f;
                break;
            case GatheringState.GS_Wait:
                fWaitStateTimer += Time.deltaTime;
                HandleGathererWaitState();
                if (fWaitStateTimer > fWaitStateTime)
                {
                    SetVillagerState(VillagerState.VS_Idle);
                    fWaitStateTimer = 0.0f;
                }
                break;
        }
    }

    /// <summary>
    /// Without a node, the villager switches to returning, or to waiting when no dropoff exists.
    /// Otherwise it sets ActionTarget to the node and works it by type.
    /// </summary>
    virtual protected void HandleGathererGatherState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleGathererGatherState on a non-master client");
            return;
        }
        if (ResourceGatherNode == null)
        {
            GoToGatherState(GatheringState.GS_Return);
            return;
        }

        ActionTarget = ResourceGatherNode.oEntity;
        switch (eCurrentGatherTypeState)
        {
            case GatherTypeState.GTS_Food:
                HandleGathererFoodState();
                break;
            case GatherTypeState.GTS_Berry:
                HandleGathererBerryState();
                break;
            case GatherTypeState.GTS_Crystal:
                HandleGathererCrystalState();
                break;
        }
    }

    /// <summary>
    /// Delivers the carried resources. FindDropoff runs on every tick, so a nearer dropoff built in
    /// the meantime is taken.
    /// </summary>
    protected void HandleGathererReturnState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleGathererReturnState on a non-master client");
            return;
        }

        FindDropoff(eCurrentGatherTypeState);

        if (m_ResourceDropOffpoint != null)
        {
            ActionTarget = null;
            // Within range, each carried resource is handed to the matching dropoff component on
            // this dropoff, if it has one.
            if (IsWithinDistanceOfEntity(m_ResourceDropOffpoint, m_ResourceDropOffpoint.fInteractionRange))
            {
                var crystalCheck = m_ResourceDropOffpoint.GetComponent<EntityCrystalDropoffComponent>();
                if (oCrystalStorageComponent.GetCurrentResource() > 0 && crystalCheck)
                {
                    crystalCheck.Interact(oEntity);
                }
                var foodCheck = m_ResourceDropOffpoint.GetComponent<EntityFoodDropoffComponent>();
                if (oFoodStorageComponent.GetCurrentResource() > 0 && foodCheck)
                {
                    foodCheck.Interact(oEntity);
                }

                //return to mining
                if (!HasResources())
                {
                    // Once empty, the villager goes back to the known node, or searches for a new
                    // one first.
                    if (ResourceGatherNode == null && oCurrentActiveStorageComponent != null)
                    {
                        FindGatherNode(transform.position, true);
                        GoToGatherState(ResourceGatherNode == null ? GatheringState.GS_Wait : GatheringState.GS_Gather);
                    }
                    else
                    {
                        GoToGatherState(GatheringState.GS_Gather);
                    }
                    return;
                }
            }
            else
            {
                // Approaches the edge of the dropoff that faces the last node. For a dropoff at
                // the origin with radius 4 and the last node at (0,0,20), the goal is (0,0,4).
                Vector3 destPosition = m_ResourceDropOffpoint.transform.position;
                Vector3 directionToUnitFromDest = (_lastResourceNodePosition - m_ResourceDropOffpoint.transform.position).normalized;
                Vector3 pos = ((directionToUnitFromDest * (m_ResourceDropOffpoint.oEntity.Radius)));
                Vector3 finalPosition = pos + destPosition;

                if (Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, finalPosition) > MinimumDistanceToUpdateMove)
                {
                    HandleMoveCommand(finalPosition, true);
                }
            }
        }
        else
        {
            // No dropoff: search again, and go idle if none exists.
            FindDropoff(eCurrentGatherTypeState, true);
            if (!m_ResourceDropOffpoint)
            {
                SetVillagerState(VillagerState.VS_Idle);
            }
        }
        // A node lost while returning empty-handed is searched for again.
        if (ResourceGatherNode == null && m_ResourceDropOffpoint != null && !HasResources())
        {
            GoToGatherState(GatheringState.GS_Gather);
        }
    }
    /// <summary>
    /// Seconds of waiting before the gather loop gives up to idle.
    /// </summary>
    protected const float fWaitStateTime = 2.0f;
    protected float fWaitStateTimer;
    /// <summary>
    /// Counts up to fWaitUntilCheckingForNodeTime between node searches while waiting.
    /// </summary>
    public float fWaitUntilCheckingForNodeTimer;
    public float fWaitUntilCheckingForNodeTime = 1.0f;

    /// <summary>
    /// Retries the node search once per fWaitUntilCheckingForNodeTime, 1 second by default, and
    /// resumes gathering when a node turns up.
    /// </summary>
    protected void HandleGathererWaitState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleGathererWaitState on a non-master client");
            return;
        }
        if (fWaitUntilCheckingForNodeTime > fWaitUntilCheckingForNodeTimer)
        {
            fWaitUntilCheckingForNodeTimer += Time.deltaTime;
        }
        else
        {
            fWaitUntilCheckingForNodeTimer = 0.0f;
            if (!ResourceGatherNode)
            {
                FindGatherNode(transform.position, true);
            }
            if (ResourceGatherNode)
            {
                GoToGatherState(GatheringState.GS_Gather);
            }
        }
    }

    /// <summary>
    /// Farms are worked from the claimed slot, and the interaction range is measured from that
    /// slot.
    /// </summary>
    virtual protected void HandleGathererFoodState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleGathererFoodState on a non-master client");
            return;
        }
        if (vCurrentFarmGatherLocation != Vector3.zero)
        {
            if (Vector3.Distance(vCurrentFarmGatherLocation, transform.position) > ResourceGatherNode.fInteractionRange)
            {
                if (Vector3.Distance(MoveBehaviourAstar.CurrentMovingToLocation, vCurrentFarmGatherLocation) > MinimumDistanceToUpdateMove)
                {
                    HandleMoveCommand(vCurrentFarmGatherLocation, true);
                }
            }
            else
            {
                PlayInteraction();
            }
        }
    }

    /// <summary>
    /// Berry bush: squared distances avoid a square root. The approach point sits on the bush edge
    /// facing the last clicked dropoff, which shortens the trip back.
    /// </summary>
    protected void HandleGathererBerryState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleGathererBerryState on a non-master client");
            return;
        }
        Vector3 distanceToBush = oUnit.transform.position - ResourceGatherNode.transform.position;
        if (distanceToBush.sqrMagnitude > ResourceGatherNode.fInteractionRange * ResourceGatherNode.fInteractionRange)
        {
            Vector3 destPosition = ResourceGatherNode.transform.position;
            Vector3 directionToUnitFromDest = (_lastDropoffPosition - ResourceGatherNode.transform.position).normalized;
            Vector3 pos = ((directionToUnitFromDest * (ResourceGatherNode.oEntity.Radius)));
            Vector3 vFinalPosition = pos + destPosition;

            if ((MoveBehaviourAstar.CurrentMovingToLocation - vFinalPosition).sqrMagnitude > MinimumDistanceToUpdateMove * MinimumDistanceToUpdateMove)
            {
                HandleMoveCommand(vFinalPosition, true);
            }
        }
        else
        {
            PlayInteraction();
        }
    }

    /// <summary>
    /// Crystal works like berries: approach the edge facing the last dropoff, then interact.
    /// </summary>
    protected void HandleGathererCrystalState()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call HandleGathererCrystalState on a non-master client");
            return;
        }
        Vector3 distanceToCrystal = oUnit.transform.position - ResourceGatherNode.transform.position;
        if (distanceToCrystal.sqrMagnitude > ResourceGatherNode.fInteractionRange * ResourceGatherNode.fInteractionRange)
        {
            Vector3 destPosition = ResourceGatherNode.transform.position;
            Vector3 directionToUnitFromDest = (_lastDropoffPosition - ResourceGatherNode.transform.position).normalized;
            Vector3 pos = ((directionToUnitFromDest * (ResourceGatherNode.oEntity.Radius)));
            Vector3 vFinalPosition = pos + destPosition;
            if ((MoveBehaviourAstar.CurrentMovingToLocation - vFinalPosition).sqrMagnitude > MinimumDistanceToUpdateMove * MinimumDistanceToUpdateMove)
            {
                HandleMoveCommand(vFinalPosition, true);
            }
        }
        else
        {
            PlayInteraction();
        }
    }

    /// <summary>
    /// Does the work at the current target. A unit that is still moving is stopped first and does
    /// no work on that tick.
    /// </summary>
    protected void PlayInteraction()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call PlayInteraction on a non-master client");
            return;
        }
        if (IsMoving)
        {
            MoveBehaviourAstar.ClearMoveCommands(true);
            return;
        }
        else
        {
            if (eCurrentGatherBuilderState == GatherBuilderState.GBS_Gathering)
            {
                // The node is used once the timer exceeds the speed times fEfficiency, or at once
                // when the matching storage is full. FoodGatherSpeed 1 and fEfficiency 0.8 give
                // one interaction every 0.8 seconds.
                _gatherTimer += Time.deltaTime;
                if ((CrystalGatherSpeed * ResourceGatherNode.fEfficiency < _gatherTimer && eCurrentGatherTypeState == GatherTypeState.GTS_Crystal)
                   || (FoodGatherSpeed * ResourceGatherNode.fEfficiency < _gatherTimer && eCurrentGatherTypeState == GatherTypeState.GTS_Food)
                   || (FoodGatherSpeed * ResourceGatherNode.fEfficiency < _gatherTimer && eCurrentGatherTypeState == GatherTypeState.GTS_Berry)
                   || ((oFoodStorageComponent.IsFull() && (eCurrentGatherTypeState == GatherTypeState.GTS_Food || eCurrentGatherTypeState == GatherTypeState.GTS_Berry))
                   || (oCrystalStorageComponent.IsFull() && eCurrentGatherTypeState == GatherTypeState.GTS_Crystal)))
                {
                    _gatherTimer = 0.0f;
                    // A full storage or a refused interaction ends the gather trip and sends the
                    // villager back.
                    if (oCurrentActiveStorageComponent.GetCurrentResource() >= oCurrentActiveStorageComponent.GetMaxResource() ||
                        !ResourceGatherNode.Interact(oCurrentActiveStorageComponent))
                    {
                        GoToGatherState(GatheringState.GS_Return);
                        return;
                    }
                }
            }
        }

        // The work spot becomes the sentry point.
        vSentryPosition = transform.position;
    }

    /// <summary>
    /// Queued order: moves the point onto the navmesh when it is off it, then appends the order to
    /// the sequence by target or by position.
    /// </summary>
    public override void HandleWayPointClickCommand(Vector3 waypointLocation, BaseEntity mouseoverEntity, bool attackMove, bool patrolMove, bool isRepairCommand, Vector3? displayPosition = null)
    {
        Vector3 correctPosition;
        if (!Utility.IsPointOnNavmesh(waypointLocation, 0, out correctPosition))
        {
            waypointLocation = correctPosition;
        }

        if (mouseoverEntity)
        {
            if (displayPosition == null)
            {
                AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, Vector3.zero);
            }
            else
            {
                AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, displayPosition.Value);
            }
        }
        else
        {
            if (displayPosition == null)
            {
                AddToSequence(waypointLocation, attackMove, patrolMove, isRepairCommand, Vector3.zero);
            }
            else
            {
                AddToSequence(waypointLocation, attackMove, patrolMove, isRepairCommand, displayPosition.Value);
            }
        }
    }
    /// <summary>
    /// Direct order that replaces everything. It is ignored under stun; otherwise it clears the
    /// sequence, the follow link, the builder slot and pending building items, then queues the new
    /// order. A position order also drops gathering and building.
    /// </summary>
    public override void HandleClickCommand(Vector3 hit, BaseEntity mouseoverEntity, bool attackMove, bool patrolMove, bool isRepairCommand, Vector3? displayPosition = null)
    {
        if (_crowdControlState == ECrowdControl.CC_Stun)
        {
            return;
        }

        ClearSequence();

        Vector3 correctPosition;
        if (!Utility.IsPointOnNavmesh(hit, 0, out correctPosition))
        {
            hit = correctPosition;
        }

        oFollowTarget = null;
        if (m_bUnitAddedToHelpers)
        {
            m_bUnitAddedToHelpers = false;
            if (ActionTarget != null && ActionTarget.RebuildableComponent != null)
            {
                ActionTarget.RebuildableComponent.RemoveBuilder(this);
            }
        }
        oEntity.AbilityCollection.ClearConstructionQueue(PlayerConstructionAbilityManagerComponent.AbilityType.AT_BuildingConstruction);
        if (mouseoverEntity != null)
        {
            if (displayPosition == null)
            {
                AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, Vector3.zero);
            }
            else
            {
                AddToSequence(mouseoverEntity, attackMove, patrolMove, isRepairCommand, displayPosition.Value);
            }
        }
        else
        {
            ActionTarget = null;

            ResourceGatherNode = null;
            GoToGatherState(GatheringState.GS_Wait);

            eCurrentBuilderState = BuilderState.BS_None;
            SetVillagerState(VillagerState.VS_Idle);
            if (displayPosition == null)
            {
                AddToSequence(hit, attackMove, patrolMove, isRepairCommand, Vector3.zero);
            }
            else
            {
                AddToSequence(hit, attackMove, patrolMove, isRepairCommand, displayPosition.Value);
            }
        }
    }

    /// <summary>
    /// Sends the villager to gather from the node, as a click on it would; no node does nothing.
    /// </summary>
    public void HandleGatherCommand(EntityGatherComponent node)
    {
        if (node != null && node.oEntity != null)
            HandleGathererClick(node.transform.position, node.oEntity);
    }

    /// <summary>
    /// Routes a click on a resource or dropoff. An own dropoff starts a return trip; crystal nodes,
    /// and food nodes not picked up by walking over them, start gathering; anything else is
    /// ignored.
    /// </summary>
    public void HandleGathererClick(Vector3 hit, BaseEntity mouseoverEntity, bool forceOverride = false)
    {
        EntityDropOffComponent foundDropOff = mouseoverEntity.GetComponent<EntityDropOffComponent>();
        EntityFoodGatherComponent foundFoodComp = mouseoverEntity.GetComponent<EntityFoodGatherComponent>();
        EntityCrystalGatherComponent foundCrystalComp = mouseoverEntity.GetComponent<EntityCrystalGatherComponent>();
        // Foreign food nodes and crystal release the current node first, so the setter frees its
        // interactor.
        if ((foundFoodComp && foundFoodComp.oEntity.GetOwner() != GetOwner()) || foundCrystalComp)
        {
            ResourceGatherNode = null;
        }
        if (foundDropOff && mouseoverEntity.GetOwner() == GetOwner())
        {
            fGatherNodeSearchDistance = fMaximumGatherNodeSearchDistance;
            m_ResourceDropOffpoint = foundDropOff;
            _lastDropoffPosition = m_ResourceDropOffpoint.transform.position;
            if (m_ResourceDropOffpoint)
            {
                GoToGatherState(GatheringState.GS_Return);
                SetGatherBuilderState(GatherBuilderState.GBS_Gathering);
                eCurrentBuilderState = BuilderState.BS_None;
            }
            return;
        }
        // Walk-over pickups and entities that are not resources end the call here.
        if (!foundCrystalComp && (!foundFoodComp || foundFoodComp.bPickupOnWalkover))
        {
            return;
        }

        fGatherNodeSearchDistance = fMaximumGatherNodeSearchDistance;
        if (foundFoodComp)
        {
            if (foundFoodComp.oEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush)
            {
                SetGatherTypeState(GatherTypeState.GTS_Berry);
            }
            else
            {
                SetGatherTypeState(GatherTypeState.GTS_Food);
            }

            // Clicking the node already being worked changes nothing more.
            if (foundFoodComp == ResourceGatherNode)
            {
                return;
            }
            // Looks for a farm slot: if the villager already holds one of this farm's slots the
            // call ends, otherwise the first unoccupied slot is taken.
            int interactorSlot = -1;
            if (foundFoodComp.GetCurrentInteractorNumber() < foundFoodComp.iMaxInteractors)
            {
                for (int i = 0, l = foundFoodComp.lFarmLocations.Count; i < l; ++i)
                {
                    if (vCurrentFarmGatherLocation == foundFoodComp.lFarmLocations[i].vValidLocation)
                    {
                        interactorSlot = i;
                        return;
                    }
                    if (!foundFoodComp.lFarmLocations[i].bIsOccupied)
                    {
                        interactorSlot = i;
                        break;
                    }
                }
            }
            // Without a free slot, the nearest other node around the click is searched for, unless
            // forceOverride assigns this node anyway.
            if (interactorSlot >= 0 || forceOverride)
            {
                ResourceGatherNode = foundFoodComp;
            }
            else
            {
                FindGatherNode(hit, true);
            }
        }
        else if (foundCrystalComp)
        {
            SetGatherTypeState(GatherTypeState.GTS_Crystal);
            ResourceGatherNode = foundCrystalComp;
        }
        else
        {
            SetGatherTypeState(GatherTypeState.GTS_None);
        }

        // With a node set, gathering starts.
        if (ResourceGatherNode)
        {
            ActionTarget = ResourceGatherNode.oEntity;
            GoToGatherState(GatheringState.GS_Gather);
            SetGatherBuilderState(GatherBuilderState.GBS_Gathering);
            eCurrentBuilderState = BuilderState.BS_None;
        }
        else
        {
            ActionTarget = null;
        }
    }

    /// <summary>
    /// True when the last order targets a finished farm, crystal or berry bush, so that new orders
    /// go in before it.
    /// </summary>
    protected bool ShouldInsert()
    {
        return AttackSequenceTargets.Count > 0 && AttackSequenceTargets.Last().Target != null
            && AttackSequenceTargets.Last().Target.RebuildableComponent == null && (AttackSequenceTargets.Last().Target.BuildingEntityType == BuildingEntityType.ET_Farm
                || AttackSequenceTargets.Last().Target.BuildingEntityType == BuildingEntityType.ET_Crystal || AttackSequenceTargets.Last().Target.BuildingEntityType == BuildingEntityType.ET_BerryBush);
    }

    /// <summary>
    /// Index just before the last entry: with one entry that is 0, with four it is 3.
    /// </summary>
    protected int InsertAtPosition()
    {
        if (AttackSequenceTargets.Count == 1)
        {
            return 0;
        }
        return AttackSequenceTargets.Count - 1;
    }
}
