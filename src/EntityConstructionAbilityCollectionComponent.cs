using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Photon.Pun;

//! The ability component which will hold a collection of entity abilities and a collection of abilities for creating something.
public class EntityConstructionAbilityCollectionComponent : BaseEntityComponent
{
    [Tooltip("How efficient is this builder")]
    [Header("Stats")]
    public EfficiencyStatList oBaseEfficiencyStats;

    //! The texture to use from the Resources folder to render the minimum building area
    public Texture2D oMinimumBuildingRangeTexture;
    //! The texture to use from the Resources folder to render the maximum building area
    public Texture2D oMaxBuildingRangeTexture;

    [BitMask(typeof(UnitEntityType))]
    //! The definition of what the Rallypoint can target
    public UnitEntityType validRallyUnitTargets;
    //! Is this builder allowed to set the rallypoint on friendly rebuildables
    public bool IsAllowedRallypointOnRebuildables = false;

    //! The transform of where the rallypoint is
    [HideInInspector] public Transform vRallyPointtransform;
    
    //! If this builder has military units
    public bool CanCreateMilitaryUnits = false;
    //! The backing transform for oRallyPointTransform
    private Transform m_oRallyPointTransform;

    //Will force redraw of the action buttons
    [HideInInspector] public bool Redraw = false;

    //! Whether or not this component will report verbose construction logs
    protected bool bVerboseConstruction = false;
    //! If the current construction queue is stunned and is frozen in time
    [HideInInspector] public bool IsStunned = false;

    [Header("Ability descriptions")]
    //! The list of descriptions of activities this entity can produce
    public List<BaseConstructionAbility> aAbilityDescriptions = new List<BaseConstructionAbility>();

    [Header("Spawner settings")]
    //! How far outside of the rallypoint will the spawner start to produce the entity
    public float fAdditionalDistanceToSpawn = 0.5f;

    [Header("Construction settings")]
    //! The minimum distance villagers can build this structure from
    public float fMinConstructionRange = 3.0f;
    //! The colour of the minimum construction range
    public Color cMinimumBuildingRangeMarkerColor = Color.blue;
    //! The maximum distance villagers can build this structure from
    public float fMaxConstructionRange = 15.0f;
    //! The colour of the maximum construction range
    public Color cMaxBuildingRangeMarkerColor = Color.blue;

    //! THe maximum number of construction orders this entity will accept
    public int MaxConstructionQueue = 5;

    [Header("RallyPoint settings")]
    //! Dictates whether or not the component will allow rallypoint creation
    public bool CanPlaceRallyPoint = true;
    [BitMask(typeof(BuildingEntityType))]
    //! What buildings will be able to be targeted for resource gathering by this componenent
    public BuildingEntityType validRallyBuildingTargets = BuildingEntityType.Everything;
    //! Whether or not the customers that use this component cant place a rallypoint on an entity that they can't harm
    public bool CanOnlyTargetEnemies = true;
    [HideInInspector] public List<RallyPointPositions> RallyPointPositionList = new List<RallyPointPositions>();

    public EntityAiBehaviour.UnitAttackState UnitAttackState = EntityAiBehaviour.UnitAttackState.Aggressive;

    //! The original Spawn position of the flag for this component
    private Vector3 vOriginalRallyPointPosition = Vector3.zero;

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            stream.SendNext(UnitAttackState);
        }
        if (stream.IsReading)
        {
            UnitAttackState = (EntityAiBehaviour.UnitAttackState)stream.ReceiveNext();
        }
    }



    //! Backing transform for the rally point location
    public Transform oRallyPointTransform
    {
        get
        {
            if (m_oRallyPointTransform == null)
            {
                m_oRallyPointTransform = new GameObject(this.name + "_rallypointTarget").transform;

                if(CanPlaceRallyPoint)
                {
                    if (RallyPointPositionList.Count > 0)
                    {
                        m_oRallyPointTransform.position = RallyPointPositionList[RallyPointPositionList.Count - 1].Position;
                        if (RallyPointPositionList[RallyPointPositionList.Count - 1].Target)
                            m_oRallyPointTransform.parent = RallyPointPositionList[RallyPointPositionList.Count - 1].Target.transform;
                    }
                }
            }
            return m_oRallyPointTransform;
        }
    }

    private float GetMinimumRallyPointRange()
    {
        return oEntity.Radius * 1.5f;
    }

    //! Does this entity have any creation of entities in their ability collection
    public bool bProducesUnits
    {
        get
        {
            var entity = oEntity;
            if(entity.HasRebuildableComponent)
                entity = entity.RebuildableComponent.oBuildingToConstruct.GetComponent<BaseEntity>();

            if (!entity || !entity.HasAbilityCollection)
                return false;

            //Loop through the construction abilities to see if there is any kind of unit that can be created
            foreach (var ability in entity.AbilityCollection.aAbilityDescriptions)
            {
                if (ability.UnitEntityType != UnitEntityType.ET_None) return true;
            }

            return false;
        }
    }

    //! Backing dictionary for the construction abilities
    public Dictionary<string, BaseConstructionAbility> dicConstructionAbilities { get; private set; }

    public override void ClientPostOwnershipInit()
    {
        base.ClientPostOwnershipInit();

		if (WarpartyPlayer.Local)
		{
			EffectSoundManager.AddSoundData(Data.SoundData.AddQueueAudioClip, UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_AddToQueue, DinoType.DT_None, PowerType.PT_None, WarpartyPlayer.Local.GetFactionType(), 4, 0.1f);
			EffectSoundManager.AddSoundData(Data.SoundData.CancelQueueAdioClip, UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_CancelQueue, DinoType.DT_None, PowerType.PT_None, WarpartyPlayer.Local.GetFactionType(), 4, 0.1f);
		}

		dicConstructionAbilities = new Dictionary<string, BaseConstructionAbility>();
        foreach (BaseConstructionAbility description in aAbilityDescriptions)
        {
            if(description)
                dicConstructionAbilities[description.sName] = description;
        }
    }

    public void UpdateConstruction()
    {
        dicConstructionAbilities = new Dictionary<string, BaseConstructionAbility>();
        foreach (BaseConstructionAbility description in aAbilityDescriptions)
        {
            dicConstructionAbilities[description.sName] = description;
        }

        Redraw = true;
    }

    public override void ServerPostOwnershipInit()
    {
        base.ServerPostOwnershipInit();

        dicConstructionAbilities = new Dictionary<string, BaseConstructionAbility>();
        foreach (BaseConstructionAbility description in aAbilityDescriptions)
        {
            dicConstructionAbilities[description.sName] = description;
        }

        oEntity.EventOnDespawn.AddListener(OnEntityDespawn);
        CalculateFlagLocation();
    }

    public void CalculateFlagLocation()
    {
        if (!CanPlaceRallyPoint)
            return;

        if (vOriginalRallyPointPosition == Vector3.zero)
        {
            //Find the Team base positions, so we can choose the direction to place the rally point
            var level = LevelGameState.Instance.oTerrain;

            var terrainPos = level.transform.position;
            var teamBase = terrainPos + new Vector3(level.terrainData.size.x / 2, 0, level.terrainData.size.z / 2);
            var fwdVector = (teamBase - transform.position);
            fwdVector.y = 0;

            float magnitude = fwdVector.magnitude;
            fwdVector /= magnitude;

            //Ok, let's start from a new position
            vOriginalRallyPointPosition = transform.position + fwdVector * (GetMinimumRallyPointRange());
            Vector3 navPosition;
            Utility.IsPointOnNavmesh(vOriginalRallyPointPosition, out navPosition);
            vOriginalRallyPointPosition = navPosition;
            RallyPointPositionList.Add(new RallyPointPositions { Position = vOriginalRallyPointPosition });

        }

        if (WarpartyNetworkBehaviour.isServer)
            TargetSetFlagLocation(vOriginalRallyPointPosition, false);
    }

    #region Rallypoints

    public void SetFlagLocation(Vector3 position, bool isShift = false)
    {
        if (!CanPlaceRallyPoint)
            return;

        if (Vector3.Distance(position, transform.position) > GetMinimumRallyPointRange())
        {
            TargetSetFlagLocation(position, isShift);
        }
    }

    private void HandleSetFlagPosition(Vector3 position, bool isShift)
    {
        if (!isShift)
            RallyPointPositionList.Clear();

        if (RallyPointPositionList.Count > 3)
            return;

        RallyPointPositionList.Add(new RallyPointPositions { Position = position });

        //If this is ours display the create message
        if (WarpartyPlayer.Local)
        {
            WarpartyPlayer.Local.PlaceRallyPointForBuilding();
        }
    }

    private void TargetSetFlagLocation(Vector3 position, bool isShift)
    {
        //Alright, set our current position cos we might need it
        HandleSetFlagPosition(position, isShift);

        if (!GetOwner().isLocalPlayer && !GetOwner().GetComponent<AIPlayer>())
        {
            TargetRPC("PUNTargetSetFlagLocation", GetOwner(), position, isShift);
        }
    }
    [PunRPC]
    protected void PUNTargetSetFlagLocation(Vector3 position, bool isShift)
    {
        HandleSetFlagPosition(position, isShift);
    }

    private void TargetSetFlagTarget(GameObject target, bool isShift)
    {
        if (target != this.gameObject)
        {
            HandleSetTargetFlag(target, isShift);

            if (!GetOwner().isLocalPlayer && !GetOwner().GetComponent<AIPlayer>())
            {
                TargetRPC("PUNTargetSetFlagTarget", GetOwner(), target, isShift);
            }
        }
    }

    private void HandleSetTargetFlag(GameObject target, bool isShift)
    {
        if (!isShift)
            RallyPointPositionList.Clear();

        if (RallyPointPositionList.Count > 3)
            return;

        RallyPointPositionList.Add
            (new RallyPointPositions { Position = target.transform.position, Target = target.GetComponent<BaseEntity>() });
    }

    [PunRPC]
    protected void PUNTargetSetFlagTarget(GameObject target, bool isShift)
    {
       HandleSetTargetFlag(target, isShift);
    }

    private void TargetSendFullList(Vector3[] posList, GameObject[] goList)
    {
        UpdateFullRallyList(posList, goList);

        if (!GetOwner().GetComponent<AIPlayer>() && !GetOwner().isLocalPlayer)
        {
            TargetRPC("PUNTargetSendFullList", GetOwner(), posList, goList);
        }
    }

    [PunRPC]
    protected void PUNTargetSendFullList(Vector3[] posList, GameObject[] goList)
    {
        UpdateFullRallyList(posList, goList);
    }

    private void UpdateFullRallyList(Vector3[] posList, GameObject[] goList)
    {
        RallyPointPositionList.Clear();

        for (int i = 0; i < posList.Length; ++i)
        {
            if (goList[i] != null)
            {
                RallyPointPositionList.Add
                (new RallyPointPositions { Position = posList[i], Target = goList[i].GetComponent<BaseEntity>() });
            }
            else
            {
                RallyPointPositionList.Add
                (new RallyPointPositions { Position = posList[i] });
            }
        }
    }

    #region RallyPoint - Resource targeting

    public void SetTargetToNearbyCrystal(int locationInList, BaseEntity destroyingCrystal)
    {
        List<GameObject> goList = new List<GameObject>();
        List<Vector3> posList = new List<Vector3>();

        for (int i = 0; i < RallyPointPositionList.Count; ++i)
        {
            if (locationInList == i)
            {
                EntityCrystalGatherComponent nearestCrystalComponent = null;
                float minDistance = _maxDistanceFromPreviousNode;

                foreach (var crystal in LevelCollectionManager.Instance.GetAllComponents<EntityCrystalGatherComponent>())
                {
                    if (crystal.oEntity == destroyingCrystal)
                        continue;

                    float newDistance = Vector3.Distance(crystal.transform.position, RallyPointPositionList[i].Position);
                    if (newDistance < minDistance)
                    {
                        minDistance = newDistance;
                        nearestCrystalComponent = crystal;
                    }
                }
                if (nearestCrystalComponent)
                {
                    goList.Add(nearestCrystalComponent.gameObject);
                    posList.Add(nearestCrystalComponent.transform.position);
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (RallyPointPositionList[i].Target)
                    goList.Add(RallyPointPositionList[i].Target.gameObject);
                else
                    goList.Add(null);
                posList.Add(RallyPointPositionList[i].Position);
            }
        }

        TargetSendFullList(posList.ToArray(), goList.ToArray());
    }
    public void SetTargetToNearbyBerry(int locationInList, BaseEntity destroyingBerry)
    {
        List<GameObject> goList = new List<GameObject>();
        List<Vector3> posList = new List<Vector3>();

        for(int i = 0; i < RallyPointPositionList.Count; ++i)
        {
            if(locationInList == i)
            {
                float minDistance = _maxDistanceFromPreviousNode;
                EntityFoodGatherComponent nearestFoodComponent = null;

                foreach (var nearbyFood in LevelCollectionManager.Instance.GetAllComponents<EntityFoodGatherComponent>())
                {
                    if (nearbyFood.oEntity == destroyingBerry)
                        continue;

                    if (nearbyFood.oEntity.BuildingEntityType == BuildingEntityType.ET_BerryBush)
                    {
                        var newDistance = Vector3.Distance(nearbyFood.transform.position, RallyPointPositionList[i].Position);
                        if(newDistance < minDistance)
                        {
                            minDistance = newDistance;
                            nearestFoodComponent = nearbyFood;
                        }
                    }
                }
                
                if(nearestFoodComponent)
                {
                    goList.Add(nearestFoodComponent.gameObject);
                    posList.Add(nearestFoodComponent.transform.position);
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (RallyPointPositionList[i].Target)
                    goList.Add(RallyPointPositionList[i].Target.gameObject);
                else
                    goList.Add(null);
                posList.Add(RallyPointPositionList[i].Position);
            }
        }

        TargetSendFullList(posList.ToArray(), goList.ToArray());
    }

    #endregion

    public void SetFlagTarget(BaseEntity target, bool isShift = false)
    {
        if (target == null)
        {
            CalculateFlagLocation();
            return;
        }

        //Do not target our own units or buildings
        if (CanOnlyTargetEnemies)
        {
            if ((target.GetOwner() != this.GetOwner() && Utility.CompareSourceToBitmask(target.UnitEntityType, validRallyUnitTargets)) 
                || Utility.CompareSourceToBitmask(target.BuildingEntityType, validRallyBuildingTargets))
            {
                //Can't do this on clients, go through the network
                if (WarpartyNetworkBehaviour.isServer)
                    TargetSetFlagTarget(target.gameObject, isShift);
            }
            else
            {
                Vector3 navPosition;
                if (!Utility.IsPointOnNavmesh(target.transform.position, 0.0f, out navPosition))
                    SetFlagLocation(navPosition, isShift);
                else
                    SetFlagLocation(target.transform.position, isShift);
            }
        }
        else if(IsAllowedRallypointOnRebuildables && target.HasRebuildableComponent && target.GetOwner() == GetOwner())
        {
            //Can't do this on clients, go through the network
            if (WarpartyNetworkBehaviour.isServer)
                TargetSetFlagTarget(target.gameObject, isShift);
        }
        else
        {
            if (Utility.CompareSourceToBitmask(target.UnitEntityType, validRallyUnitTargets)
                || Utility.CompareSourceToBitmask(target.BuildingEntityType, validRallyBuildingTargets))
            {
                //Can't do this on clients, go through the network
                if (WarpartyNetworkBehaviour.isServer)
                    TargetSetFlagTarget(target.gameObject, isShift);
            }
            else
            {
                //Force it back to the ground
                Vector3 navPosition;
                if (!Utility.IsPointOnNavmesh(target.transform.position, 0.0f, out navPosition))
                    SetFlagLocation(navPosition, isShift);
                else
                    SetFlagLocation(target.transform.position, isShift);
            }
        }
    }
    #endregion
    public void SetUnitAttackState(EntityAiBehaviour.UnitAttackState state)
    {
        if (WarpartyNetworkBehaviour.isServer)
            RpcSetUnitAttackState(state);
    }
    public void CmdSetUnitAttackState(EntityAiBehaviour.UnitAttackState state)
    {
        Command("PUNCmdSetUnitAttackState", state);
    }
    [PunRPC]
    public void PUNCmdSetUnitAttackState(EntityAiBehaviour.UnitAttackState state)
    {
        SetUnitAttackState(state);
    }
    private void RpcSetUnitAttackState(EntityAiBehaviour.UnitAttackState state)
    {
        RPC("PUNRpcSetUnitAttackState", state);
    }
    [PunRPC]
    protected void PUNRpcSetUnitAttackState(EntityAiBehaviour.UnitAttackState state)
    {
        this.UnitAttackState = state;
    }


    //!Representative class for representing an item in the construction queue
    public class ConstructionQueueItem
    {
        public BaseConstructionAbility oConstrucionAbilityTarget;
        public float fTimeRemaining;
        public float fBaseConstructionTime;
        public Vector3 vTargetLocation;
        public Quaternion vTargetRotation;
        public bool PopulationUsed = false;
        public int RandomAssignedId = 0;

        public ConstructionQueueItem(BaseConstructionAbility oConstrucionAbilityTarget, float constructionTime, Vector3 targetLocation, Quaternion vTargetRotation, int value, float diminishedRemainTime = -1.0f)
        {
            this.vTargetRotation = vTargetRotation;
            this.vTargetLocation = targetLocation;
            this.oConstrucionAbilityTarget = oConstrucionAbilityTarget;
            fTimeRemaining = diminishedRemainTime < 0.0f ? constructionTime : diminishedRemainTime;
            fBaseConstructionTime = constructionTime;
            this.RandomAssignedId = value;
        }
    }

    //!A single rallypoint, either a position or a targeted entity
    public class RallyPointPositions
    {
        public Vector3 Position;
        public BaseEntity Target;
    }

    //! The queue of buildings to build; Do not modify - always use Add/Remove methods
    public List<ConstructionQueueItem> aConstructionqueue = new List<ConstructionQueueItem>();
    //! Event representing when the construction queue changes on the client, params are the item that has anything done to it and whether it was added, removed etc
    public EventOnConstructionQueueChanged oEventOnConstructionQueueChangedClient = new EventOnConstructionQueueChanged();
    //! Event representing when the construction queue changes on the server, params are the item that has anything done to it and whether it was added, removed etc
    public EventOnConstructionQueueChanged oEventOnConstructionQueueChangedServer = new EventOnConstructionQueueChanged();
    
    //! The percent the production speed has been increased buy
    public float ProductionSpeedIncrease = 1f;
    //Distance from the previous node you're allowed to pick new point to place flag
    private float _maxDistanceFromPreviousNode = 15;


    #region Construction queue interactin

    protected override void ClientSideUpdate()
    {
        //If we are the server we're not interested in this, allow it to happen server side only
        //Also if entity is stunned, pause construction queue
        //Also don't update this client side for building, we dont need it as its done server side only
        if (WarpartyNetworkBehaviour.isServer || IsStunned || oEntity.HasRebuildableComponent)
            return;

        base.ClientSideUpdate();

        //Only do this on the client
        if (aConstructionqueue.Count > 0 && aConstructionqueue[0] != null)
        {
            var queueItem = aConstructionqueue[0];

            var abilityCA = queueItem.oConstrucionAbilityTarget as ConstructionAbility_Unit;
            var buildingCA = queueItem.oConstrucionAbilityTarget as ConstructionAbility_Building;
            if (buildingCA != null)
            {
                return;
            }

            var player = GetOwner();
            if (!player)
                return;

            bool usingTroopLimit = player.oPopManager != null;

            //Since we're caching locally, no point in busy waiting
            if (!player.bGodmode && abilityCA != null)
            {
                if (usingTroopLimit && !player.oPopManager.HasRoomInPopulation(abilityCA.oUnitToConstruct.iUnitcost))
                    return;
            }

            //Update time left
            if (queueItem.fTimeRemaining > 0.0f)
            {
                float efficiencyIncrease = 1.0f;
                if (abilityCA)
                {
                    foreach (var efficiency in player.ProductionEfficiencyBoostList)
                    {
                        if ((Utility.CompareSourceToBitmask(efficiency.UnitType, abilityCA.oUnitToConstruct.UnitEntityType) || efficiency.UnitType == UnitEntityType.ET_None) &&
                            (Utility.CompareSourceToBitmask(efficiency.BuildingType, abilityCA.oUnitToConstruct.BuildingEntityType) || efficiency.BuildingType == BuildingEntityType.ET_None))
                        {
                            efficiencyIncrease = efficiency.Efficiency;
                            break;
                        }
                    }
                }

                if (player.bGodmode)
                    queueItem.fTimeRemaining -= Time.deltaTime * 30;
                else
                    queueItem.fTimeRemaining -= Time.deltaTime * (player.ProductionEfficiency * ProductionSpeedIncrease); // the boost already shortened the time (GetActualConstructionTime)

                //Ok, we actually have constructed it so lets call whatever we need to call
                if (queueItem.fTimeRemaining <= 0.0f)
                {
                    //Just for prettyness sake
                    queueItem.fTimeRemaining = 0.01f;
                }
                aConstructionqueue[0] = queueItem;
            }

            //Change the population
            if (usingTroopLimit && !aConstructionqueue[0].PopulationUsed)
            {
                player.oPopManager.RecalculatePopulation();
                aConstructionqueue[0].PopulationUsed = true;
            }
        }
    }

    protected override void ServerSideUpdate()
    {
        var player = GetOwner();

        //Also if entity is stunned, pause construction queue, or we are incomplete buildings
        if (IsStunned || oEntity.HasRebuildableComponent || player == null)
            return;

        base.ServerSideUpdate();

        if (aConstructionqueue.Count > 0)
        {
            var queueItem = aConstructionqueue[0];

            var buildingCA = queueItem.oConstrucionAbilityTarget as ConstructionAbility_Building;
            if(buildingCA != null)
            {
                return;
            }

            var abilityCA = queueItem.oConstrucionAbilityTarget as ConstructionAbility_Unit;

            //Cant build if we're not allowed to create them yet - population limit etc
            if (abilityCA != null && !player.oPopManager.HasRoomInPopulation(abilityCA.oUnitToConstruct.iUnitcost) && !player.bGodmode)
            {
                return;
            }

            //Don't have to keep checking this, once we've handled population once then nothing to worry about until the unit dies, is factored by the unit itself in ServerPostDeath
            if (!aConstructionqueue[0].PopulationUsed)
            {
                player.oPopManager.RecalculatePopulation();
                aConstructionqueue[0].PopulationUsed = true;
            }

            //Update time left
            if (queueItem.fTimeRemaining > 0.0f)
            {
                float efficiencyIncrease = 1.0f;
                if (abilityCA)
                {
                    foreach (var efficiency in player.ProductionEfficiencyBoostList)
                    {
                        if ((efficiency.UnitType == UnitEntityType.ET_None || Utility.CompareSourceToBitmask(efficiency.UnitType, abilityCA.oUnitToConstruct.UnitEntityType)) &&
                            (efficiency.BuildingType == BuildingEntityType.ET_None || Utility.CompareSourceToBitmask(efficiency.BuildingType, abilityCA.oUnitToConstruct.BuildingEntityType)))
                        {
                            efficiencyIncrease = efficiency.Efficiency;
                            break;
                        }
                    }
                }

                if (player.bGodmode)
                    queueItem.fTimeRemaining -= Time.deltaTime * 30;
                else
                    queueItem.fTimeRemaining -= Time.deltaTime * (player.ProductionEfficiency * ProductionSpeedIncrease); // the boost already shortened the time (GetActualConstructionTime)

                bool valid = true;
                if(abilityCA != null)
                {
                    valid = player.oPopManager.HasRoomInPopulation(abilityCA.oUnitToConstruct.iUnitcost);
                }

                //Ok, we actually have constructed it so lets call whatever we need to call
                if (queueItem.fTimeRemaining <= 0.0f && valid && queueItem.oConstrucionAbilityTarget.ServerEndConstruct(player, oEntity))
                {
                    TargetFinishConstructionAbility(0);

                    //Once we've finished this task, remove it from our queue
                    RemoveFromConstructionQueue(0, false);
                    //Once we've made it, register it as a research option that can be researched
                    if (WarpartyNetworkBehaviour.isClient && queueItem.oConstrucionAbilityTarget.ActionTypeResearch != ActionTypeResearch.AT_None)
                    {
                        RegisterResearch(player, queueItem.oConstrucionAbilityTarget.ActionTypeResearch, queueItem.oConstrucionAbilityTarget.ActionTypeResearchGroup);
                    }
                }
                else
                {
                    //Just for prettyness sake
                    if (queueItem.fTimeRemaining <= 0.0f)
                        queueItem.fTimeRemaining = 0.01f;
                    aConstructionqueue[0] = queueItem;
                }
            }
        }
    }
    public void TargetFinishConstructionAbility(int index)
    {
        TargetObserverRPC("PUNTargetFinishConstructionAbility", GetOwner(), index);
    }
    [PunRPC]
    public void PUNTargetFinishConstructionAbility(int index)
    {
        if (WarpartyNetworkBehaviour.isServer)
            return;

        if (bVerboseConstruction)
            Debug.Log("Client: Finishing ability" + aConstructionqueue[index].oConstrucionAbilityTarget.sName + " for " + this.FullNetworkedName);

        if(aConstructionqueue != null && aConstructionqueue.Count > index && aConstructionqueue[index] != null)
        {
            //Finish this construction
            aConstructionqueue[index].oConstrucionAbilityTarget.ClientEndConstruct(GetOwner(), oEntity);
            //Once we've made it, register it as a research option that can be researched
            if (WarpartyNetworkBehaviour.isClient && aConstructionqueue[index].oConstrucionAbilityTarget.ActionTypeResearch != ActionTypeResearch.AT_None)
            {
                RegisterResearch(GetOwner(), aConstructionqueue[index].oConstrucionAbilityTarget.ActionTypeResearch, aConstructionqueue[index].oConstrucionAbilityTarget.ActionTypeResearchGroup);
            }
        }
        
        //Handle available options on ActionButtonPanel
        Redraw = true;
    }

    private void RegisterResearch(WarpartyPlayer source, ActionTypeResearch research, ActionTypeResearchGroup group)
    {
        FactionType faction = FactionType.FT_None;
        switch (source.GetPlayerFactionType())
        {
            case ChooseFactionType.FactionType_FactionMika:
                faction = FactionType.FT_Mika;
                break;
            case ChooseFactionType.FactionType_FactionChar:
                faction = FactionType.FT_Char;
                break;
            case ChooseFactionType.FactionType_FactionSuzn:
                faction = FactionType.FT_Sage;
                break;
        }

        source.RegisterBuildOrderEntry(UnitEntityType.ET_None, BuildingEntityType.ET_None, faction, 0, research, group);
    }
    public void TargetInstantFinishConstructionAbility(string identifier)
    {
        TargetObserverRPC("PUNTargetInstantFinishConstructionAbility", GetOwner(), identifier);
    }
    [PunRPC]
    public void PUNTargetInstantFinishConstructionAbility(string identifier)
    {
        //Ignore if we're running as server
        if (WarpartyNetworkBehaviour.isServer)
            return;

        var ability = dicConstructionAbilities[identifier];

        //Do the local magic to start it off
        if (bVerboseConstruction)
            Debug.Log("Client: Finishing ability instantly " + ability.sName + " for " + this.FullNetworkedName);

        //Finish this construction
        ability.ClientEndConstruct(GetOwner(), oEntity);

        //Handle available options on ActionButtonPanel
        Redraw = true;
    }

    public void AddToConstructionQueue(BaseConstructionAbility constructionAbility, Vector3 vWorldspacePosition, Quaternion rWorldRotation, bool bAddToQueue = true, int randomAssignedVal = 0, EntityAIBehaviourVillager[] villagers = null, bool shouldConsumeResources = true, float setConstructionTime = -1f)
    {
        //If we are the master client, forward us to right place/times, if not recieve and call the command
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call AddToConstructionQueue on a non-master client");
            return;
        }

        bool _incompleteQueue = false;
        if (!constructionAbility.CanStartConstruction(GetOwner(), oEntity, out _incompleteQueue))
        {
            return;
        }

        //Make sure our queue hasnt been fulfilled
        if (oEntity.UnitEntityType != UnitEntityType.ET_Villager && constructionAbility.GetType() != typeof(ConstructionAbility_TradeResources))
        {
            if (bAddToQueue && aConstructionqueue.Count >= MaxConstructionQueue)
                return;
        }

        if (bVerboseConstruction)
            Debug.Log("Server: Starting ability" + constructionAbility.sName + " for " + this.FullNetworkedName);

        //Set the actual resources on the villager or what have your            
        if (shouldConsumeResources)
        {
            constructionAbility.ConsumeResources(GetOwner(), oEntity);
        }

        //Start constructing the thing we want
        var constructionTime = constructionAbility.ServerStartConstruct(GetOwner(), oEntity);

        //If we have a construction time, lets add it to our queue and update our client component
        if (constructionTime > 0.0f)
        {
            if(bVerboseConstruction)
                Debug.Log("Server: Adding construction ability" + constructionAbility.sName + " to queue " + this.FullNetworkedName);

            //We've sent along a set of villagers, assign this queueItem to all of their components instead
            if (villagers != null)
            {
                var villagerNames = new List<GameObject>();
                var constructionQueueItem = new ConstructionQueueItem(constructionAbility, constructionTime, vWorldspacePosition, rWorldRotation, randomAssignedVal, setConstructionTime);
                foreach (var villager in villagers)
                {
                    //If we're not queuing, forcibly cancel the entire queue
                    if (!bAddToQueue)
                    {
                        villager.oEntity.AbilityCollection.ClearConstructionQueue();
                        villager.ClearSequence();
                    }
                    villager.oEntity.AbilityCollection.aConstructionqueue.Add(constructionQueueItem);
                    villagerNames.Add(villager.gameObject);
                    villager.oEntity.AbilityCollection.oEventOnConstructionQueueChangedServer.Invoke(constructionQueueItem, QueueChangeType.QCT_Added, bAddToQueue);
                }
                TargetAddToConstructionQueue(constructionAbility.sName, constructionTime, vWorldspacePosition, rWorldRotation, villagerNames.ToArray(), randomAssignedVal);
            }
            else
            {
                if (!bAddToQueue)
                {
                    ClearConstructionQueue();
                    GetComponent<EntityAIBehaviourVillager>().ClearSequence();
                }
                var constructionQueueItem = new ConstructionQueueItem(constructionAbility, constructionTime, vWorldspacePosition, rWorldRotation, randomAssignedVal, setConstructionTime);
                aConstructionqueue.Add(constructionQueueItem);
                TargetAddToConstructionQueue(constructionAbility.sName, constructionTime, vWorldspacePosition, rWorldRotation, null, randomAssignedVal);
                oEventOnConstructionQueueChangedServer.Invoke(constructionQueueItem, QueueChangeType.QCT_Added, bAddToQueue);
                if (GetOwner().isLocalPlayer)
                {
                    oEventOnConstructionQueueChangedClient.Invoke(constructionQueueItem, QueueChangeType.QCT_Added, bAddToQueue);
                }
            }
        }
        else
        {
            //Do the local magic to start it off
            if (bVerboseConstruction)
                Debug.Log("Server: Instant finishing ability" + constructionAbility.sName + " for " + this.FullNetworkedName);
            //Finish this construction
            constructionAbility.ServerEndConstruct(GetOwner(), oEntity);
            TargetInstantFinishConstructionAbility(constructionAbility.sName);
        }
    }


    public void TargetAddToConstructionQueue(string identifier, float constructiontime, Vector3 vWorldspacePosition, Quaternion rWorldRotation, GameObject[] villagers, int randomAssignedVal)
    {
        TargetObserverRPC("PUNTargetAddToConstructionQueue", GetOwner(), identifier, constructiontime, vWorldspacePosition, rWorldRotation, villagers, randomAssignedVal);
    }

    [PunRPC]
    public void PUNTargetAddToConstructionQueue(string identifier, float constructiontime, Vector3 vWorldspacePosition, Quaternion rWorldRotation, GameObject[] villagers, int randomAssignedVal)
    {
        if (oEntity.HasBuildingComponent && GetOwner().isLocalPlayer)
        {
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_AddToQueue, DinoType.DT_None, PowerType.PT_None, this.oEntity.FactionType, false, Vector3.zero, false, false, 1.0f, 1.0f, false);
        }

        if (WarpartyNetworkBehaviour.isServer || dicConstructionAbilities == null)
            return;

        if (dicConstructionAbilities.Keys.Contains(identifier))
        {
            var ability = dicConstructionAbilities[identifier];
            ability.ClientStartConstruct(GetOwner(), oEntity);

            if(bVerboseConstruction)
                Debug.Log("Client: Starting ability" + ability.sName + " for " + this.FullNetworkedName);

            if (constructiontime != 0)
            {
                if(bVerboseConstruction)
                    Debug.Log("Client: Adding construction ability" + ability.sName + " to queue " + this.FullNetworkedName);

                if (villagers != null && villagers.Length > 0)
                {
                    var _newQueueItem = new ConstructionQueueItem(ability, constructiontime, vWorldspacePosition, rWorldRotation, randomAssignedVal != -1 ? randomAssignedVal : UnityEngine.Random.Range(0, int.MaxValue), -1);
                    foreach (var villager in villagers)
                    {
                        var villagerCmp = villager.GetComponent<EntityAIBehaviourVillager>();
                        villagerCmp.oEntity.AbilityCollection.aConstructionqueue.Add(_newQueueItem);
                        villagerCmp.oEntity.AbilityCollection.oEventOnConstructionQueueChangedClient.Invoke(_newQueueItem, QueueChangeType.QCT_Added, true);
                    }
                }
                else
                {
                    var _newQueueItem = new ConstructionQueueItem(ability, constructiontime, vWorldspacePosition, rWorldRotation, randomAssignedVal != -1 ? randomAssignedVal : UnityEngine.Random.Range(0, int.MaxValue), -1);
                    aConstructionqueue.Add(_newQueueItem);
                    oEventOnConstructionQueueChangedClient.Invoke(_newQueueItem, QueueChangeType.QCT_Added, true);
                }
            }
        }
        else
        {
            Debug.LogWarning("Attempted to start construction on an ability that wasn't found on the client");
        }

        Redraw = true; 
        SelectionInfoUI.ShouldRefreshSelection = true;
        ActionButtonPanelUI.ShouldRefreshSelection = true;
    }

    public void ClearConstructionQueue(PlayerConstructionAbilityManagerComponent.AbilityType type)
    {
        //If we are the master client, forward us to right place/times, if not recieve and call the command
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call ClearConstructionQueue on a non-master client");
            return;
        }

        //Backwards for removal
        for (int i = aConstructionqueue.Count - 1; i >= 0; --i)
        {
            int amount = 0;
            if (oEntity.FactionType == FactionType.FT_Sage)
            {
                foreach (var wisp in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAiBehaviourWisp>(GetOwner()))
                {
                    foreach (var item in wisp.oEntity.AbilityCollection.aConstructionqueue)
                    {
                        if (item.RandomAssignedId == aConstructionqueue[i].RandomAssignedId)
                            amount++;
                    }
                }
            }
            else
            {
                foreach (var vill in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(GetOwner()))
                {
                    foreach (var item in vill.oEntity.AbilityCollection.aConstructionqueue)
                    {
                        if(item.RandomAssignedId == aConstructionqueue[i].RandomAssignedId)
                            amount++;
                    }
                }
            }
            RemoveFromConstructionQueue(i, (amount == 1));
        }
    }

    public void ClearConstructionQueue()
    {
        //If we are the master client, forward us to right place/times, if not recieve and call the command
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call ClearConstructionQueue on a non-master client");
            return;
        }

        while(aConstructionqueue.Count > 0)
        {
            bool found = false;
            foreach (var vill in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(GetOwner()))
            {
                //Because i dont want this villager being checked but we do want the villager target checked
                if (vill.oEntity == oEntity)
                    continue;

                foreach (var item in vill.oEntity.AbilityCollection.aConstructionqueue)
                {
                    if (item.RandomAssignedId == aConstructionqueue[0].RandomAssignedId)
                    {
                        found = true;
                        break;
                    }
                }
            }

            RemoveFromConstructionQueue(0, (found == false));
        }
    }
    public void RemoveFromConstructionQueue(int index, bool bRefund)
    {
        //If we are the master client, forward us to right place/times, if not recieve and call the command
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call RemoveFromConstructionQueue on a non-master client");
            return;
        }


        if (index < aConstructionqueue.Count)
        {
            //If we're not complete then refund here, if we've already done stuff up to construction then do in fourier
            if (bRefund)
            {
                aConstructionqueue[index].oConstrucionAbilityTarget.RefundResources(GetOwner(), oEntity);
            }

            TargetRemoveConstructionQueue(index, aConstructionqueue.Count, bRefund);
            
            GetOwner().oPopManager.RecalculatePopulation();
            aConstructionqueue.RemoveAt(index);
            oEventOnConstructionQueueChangedServer.Invoke(null, QueueChangeType.QCT_Removed, true);
            if (GetOwner().isLocalPlayer)
            {
                oEventOnConstructionQueueChangedClient.Invoke(null, QueueChangeType.QCT_Removed, true);
            }
        }

        //Handle available options on ActionButtonPanel
        Redraw = true;
    }
    public void TargetRemoveConstructionQueue(int index, int count, bool refund)
    {
        TargetObserverRPC("PUNTargetRemoveConstructionQueue", GetOwner(), index, count, refund);
    }
    [PunRPC]
    public void PUNTargetRemoveConstructionQueue(int index, int count, bool refund)
    {
        if (refund && GetOwner().isLocalPlayer)
        {
            EffectSoundManager.PlaySound(UnitEntityType.ET_None, BuildingEntityType.ET_None, SoundDataCollection.SoundType.ST_CancelQueue, DinoType.DT_None, PowerType.PT_None, WarpartyPlayer.Local.GetFactionType(), false
                , Vector3.zero, false, false, 1.0f, 1.0f, false);
        }

        //Ignore if server
        if (WarpartyNetworkBehaviour.isServer || count != aConstructionqueue.Count)
            return;

        if (bVerboseConstruction)
            Debug.Log("Client: Attempting to remove item: " + index + " From construction Queue for " + this.FullNetworkedName);
        
        var toRemove = aConstructionqueue[index];

        aConstructionqueue.RemoveAt(index);
        oEventOnConstructionQueueChangedClient.Invoke(null, QueueChangeType.QCT_Removed, true);

        if (GetOwner() == WarpartyPlayer.Local)
        {
            //Refresh local choices
            SelectionInfoUI.ShouldRefreshSelection = true;
            ActionButtonPanelUI.ShouldRefreshSelection = true;
        }

        //Handle available options on ActionButtonPanel
        Redraw = true;

        if(GetOwner() != null && GetOwner().oPopManager != null) {
            GetOwner().oPopManager.RecalculatePopulation();
        }
    }
    #endregion

    #region Runtime methods
    public BaseConstructionAbility ReceiveConstructionCommand(string identifier)
    {
        if (!WarpartyNetworkBehaviour.isServer)
        {
            Debug.LogWarning("Attempted to call ReceiveConstructionCommand on a non-master client");
            return null;
        }

        if (dicConstructionAbilities.Keys.Contains(identifier))
        {
            BaseConstructionAbility toConstruct = dicConstructionAbilities[identifier];
            return toConstruct;
        }
        else
        {
            Debug.LogError("Attempting to construct " + identifier + " but no such identifier has been found");
            return null;
        }
    }

    public Vector3 GetRandomSpawnLocation(float toSpawnRadius)
    {
        var originPos = transform.position;

        if (RallyPointPositionList.Count < 1)
            CalculateFlagLocation();

        Vector3 directionFromRallyPoint = (RallyPointPositionList[0].Position - transform.position).normalized;
        var fwdVector = directionFromRallyPoint * (Radius + toSpawnRadius + fAdditionalDistanceToSpawn);

        var possibleMovement = UnityEngine.Random.insideUnitCircle;
        fwdVector.x += possibleMovement.x; 
        fwdVector.z += possibleMovement.y;

        return fwdVector + originPos;
    }

    public void OnEntityDespawn()
    {
    }

    #endregion

    #region Cancelling
    public void CmdCancelBuilding(ConstructionQueueItem item)
    {
        int index = aConstructionqueue.IndexOf(item);
        if(index >= 0)
            Command("PUNCmdCancelBuildingAtIndex", (byte)index);
    }

    [PunRPC]
    public void PUNCmdCancelBuildingAtIndex(byte i)
    {
        RemoveFromConstructionQueue(i, false);
    }

    public void CmdCancelLastUnitFromQueue()
    {
        Command("PUNCmdCancelLastUnitFromQueue");
    }

    [PunRPC]
    public void PUNCmdCancelLastUnitFromQueue()
    {
        if (aConstructionqueue.Count > 0)
        {
            RemoveFromConstructionQueue(aConstructionqueue.Count - 1, true);
        }
    }
    #endregion
}
