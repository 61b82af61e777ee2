using System.Collections.Generic;
using UnityEngine;

public class AI_EconomyManager
{
    public bool SpendingFreeze;
    
    /// <summary>
    /// Nothing in this class adds entries here; they are only read as candidate crystal gather
    /// spots by NearestCrystalNode and HandleBuildingNearResource, and Initialize empties the list.
    /// </summary>
    public List<EntityCrystalGatherComponent> ClearedCrystalPatches = new List<EntityCrystalGatherComponent>();
    /// <summary>
    /// Berry spots read by NearestFarmNode and HandleBuildingNearResource; NearestFarmNode also
    /// removes entries whose objects no longer exist, which the crystal list never does.
    /// </summary>
    public List<EntityFoodGatherComponent> ClearedBerryPatches = new List<EntityFoodGatherComponent>();

    public float MinAmountOfBerriesBeforeBuildingFarms = 12f;

    protected AIPlayer _player;
    protected AI_Expansion_Build _buildings;
    protected AI_Expansion_CreateUnits _units;
    protected AI_PlayerManager.AISettings _settings;

    /// <summary>
    /// Worker buckets are rebuilt from scratch on each HandleVillagers call. A villager lands in at
    /// most one of them, and a villager that is busy in any other way lands in none.
    /// </summary>
    protected List<EntityAIBehaviourVillager> _idleVillagers = new List<EntityAIBehaviourVillager>();
    protected List<EntityAIBehaviourVillager> _foodWorkers = new List<EntityAIBehaviourVillager>();
    protected List<EntityAIBehaviourVillager> _berryWorkers = new List<EntityAIBehaviourVillager>();
    protected List<EntityAIBehaviourVillager> _crystalWorkers = new List<EntityAIBehaviourVillager>();
    protected List<EntityAIBehaviourVillager> _currentBuilders = new List<EntityAIBehaviourVillager>();

    /// <summary>
    /// These two scores steer where a new settlement or gather hut goes. A failed farm search
    /// raises the food score and zeroes the crystal one, and a failed crystal search does the
    /// reverse. HandleBuildingNearResource uses crystal patches only when the crystal score is
    /// strictly greater, so a tie (including 0 and 0) picks berry patches.
    /// </summary>
    protected int _storageNearFoodValue;
    protected int _storageNearCrystalValue;

    /// <summary>
    /// Stock snapshot taken during worker collection and used by ReassignWorkers, so both balance
    /// tests in one call see the same numbers.
    /// </summary>
    protected int _currentFoodAmount;
    protected int _currentCrystalAmount;

    /// <summary>
    /// Fraction of the population cap in use at which HandleVillagers starts adding house and
    /// settlement utility.
    /// </summary>
    protected float _popCapRatioAlert = 0.9f;

    /// <summary>
    /// Must run before Update, because every other method dereferences the stored player, builder,
    /// unit and settings objects. The patch lists are emptied so a reused manager does not keep
    /// spots from an earlier game.
    /// </summary>
    public virtual void Initialize (AIPlayer player, AI_PlayerManager.AISettings settings, AI_Expansion_Build buildings, AI_Expansion_CreateUnits units)
    {
        _player = player;
        _buildings = buildings;
        _units = units;
        _settings = settings;
        
        ClearedCrystalPatches.Clear();
        ClearedBerryPatches.Clear();
    }

    /// <summary>
    /// PlaceBuildingSomewhereElse runs before HandleVillagers, so it works on the builder and idle
    /// lists from the previous call. On the very first call those lists are still empty and it does
    /// nothing.
    /// </summary>
    public virtual void Update()
    {
        PlaceBuildingSomewhereElse();
        HandleVillagers();
    }
    /// <summary>
    /// Order matters: the buckets must be rebuilt before assignment, reassignment and building
    /// requests read them. Caravans, population pressure and surplus idle villagers are handled
    /// after that.
    /// </summary>
    protected virtual void HandleVillagers()
    {
        CollectAllWorkersAndTheirOccupation();
        AssignWorkers();

        // Rebalancing between food and crystal is optional per AI setting. Without it, only idle
        // villagers ever get gather jobs.
        if(_settings.EconomySettings.CanReassignWorkers)
            ReassignWorkers();

        AssignCaravans();

        // The non-zero cap test comes first so the ratio is never computed with a zero divisor.
        // The last test stops the bonuses once the cap has reached its maximum.
        if(_player.oPopManager.currentPopulationCap != 0 && (_player.oPopManager.CurrentPopulationCost / _player.oPopManager.currentPopulationCap) >= _popCapRatioAlert && _player.oPopManager.currentPopulationCap != _player.oPopManager.MaxPopulationCap)
        {
            // Adds 50 each call while the alert holds and there are at most 12 houses. Repeated
            // calls therefore keep stacking the bonus.
            if (_buildings.GetHouses().Count <= 12)
            {
                _buildings.AddAdditionalHouseUtilityValue += 50;
            }

            // The settlement bonus is added only while the settlement count is below the
            // configured maximum.
            if (_buildings.GetSettlements().Count < _settings.EconomySettings.MaxAmountOfSettlements)
            {
                _buildings.AddAdditionalSettlementUtilityValue += 25;
            }
        }

        // With six or more idle villagers a settlement is requested. ActionCreateBuilding may
        // still swap that for a farm or gather hut, or a gather hut when stock is low.
        if (_idleVillagers.Count > 5)
        {
            ActionCreateBuilding(ActionTypeBuilding.AT_Settlement);
        }
    }

    protected virtual void CollectAllWorkersAndTheirOccupation()
    {
        // Every bucket is cleared first, so villagers that died or changed job since the last call
        // drop out.
        _idleVillagers.Clear();
        _foodWorkers.Clear();
        _berryWorkers.Clear();
        _crystalWorkers.Clear();
        _currentBuilders.Clear();

        // The stock is read once here and reused by ReassignWorkers for this whole pass.
        _currentFoodAmount = _player.oPlayerResources.iCurrentFood;
        _currentCrystalAmount = _player.oPlayerResources.iCurrentCrystal;

        foreach (var bVillager in _units.GetVillagers())
        {
            EntityAIBehaviourVillager villagerBehaviour = bVillager.VillagerAiBehavior;

            // The idle test comes first, so an idle villager is never also counted as a builder or
            // gatherer. Building is checked before gathering for the same reason.
            if (villagerBehaviour.GetCurrentVillagerState() == EntityAIBehaviourVillager.VillagerState.VS_Idle)
            {
                _idleVillagers.Add(villagerBehaviour);
                continue;
            }
            else if (villagerBehaviour.GetCurrentGatherBuilderState() ==  EntityAIBehaviourVillager.GatherBuilderState.GBS_Building)
            {
                _currentBuilders.Add(villagerBehaviour);
                continue;
            }
            else if(villagerBehaviour.GetCurrentGatherBuilderState() == EntityAIBehaviourVillager.GatherBuilderState.GBS_Gathering)
            {
                // GatherTypeState holds one value, so at most one of these three ifs adds the
                // villager. Any other gather type is left out of every bucket.
                if(villagerBehaviour.GetCurrentGatherTypeState() == EntityAIBehaviourVillager.GatherTypeState.GTS_Food)
                {
                    _foodWorkers.Add(villagerBehaviour);
                }
                if (villagerBehaviour.GetCurrentGatherTypeState() == EntityAIBehaviourVillager.GatherTypeState.GTS_Berry)
                {
                    _berryWorkers.Add(villagerBehaviour);
                }
                if (villagerBehaviour.GetCurrentGatherTypeState() == EntityAIBehaviourVillager.GatherTypeState.GTS_Crystal)
                {
                    _crystalWorkers.Add(villagerBehaviour);
                }
                continue;
            }
            
        }
    }

    protected virtual void AssignCaravans()
    {
        // Only caravans whose trader state is idle get a new destination. Busy ones keep their
        // current trip.
        var carvans = _units.GetCaravan();

        for (int i = carvans.Count - 1; i >= 0; i--)
        {
            if(carvans[i].GetComponent<EntityAIBehaviourTrader>().GetTraderState() == EntityAIBehaviourTrader.ETraderState.state_Idle)
            {
                AssignToFurthestSettlement(carvans[i]);
            }
        }
    }

    /// <summary>
    /// Picks the settlement farthest from the caravan, skipping settlements that carry a
    /// rebuildable component. Example: eligible settlements at 30, 80 and 50 give the one at 80. If
    /// none are eligible, no command is issued.
    /// </summary>
    protected virtual void AssignToFurthestSettlement(BaseEntity caravan)
    {
        float furthestDistance = 0f;
        BaseEntity target = null;
        foreach (var settlement in _buildings.GetSettlements())
        {
            if (settlement.oEntity.HasRebuildableComponent)
                continue;

            // The first eligible settlement seeds both target and distance. Later ones replace it
            // only when strictly farther, so a tie keeps the earlier one.
            if (target == null)
            {
                target = settlement.oEntity;
                furthestDistance = caravan.DistanceToEntity(settlement);
            }

            float distance = caravan.DistanceToEntity(settlement);

            if (distance > furthestDistance)
            {
                furthestDistance = distance;
                target = settlement.oEntity;
            }
        }

        // Unity's implicit bool is false for both a null and a destroyed object, so the command is
        // sent only to a live settlement.
        if(target)
        {
            caravan.AIBehaviour.HandleClickCommand(target.transform.position, target, false, false, false, null);
        }
    }

    /// <summary>
    /// Idle villagers are walked from last to first. While any rebuildable exists, the first
    /// villager handled (the last in the list) goes to the first rebuildable and the method
    /// returns. The other idle villagers then wait for later calls.
    /// </summary>
    protected virtual void AssignWorkers()
    {
        for (int i = _idleVillagers.Count - 1; i >= 0; i--)
        {
            if (_settings.BuildExpansionSettings.GetAllRebuildables().Count > 0)
            {
                foreach (var Rebuildable in _settings.BuildExpansionSettings.GetAllRebuildables())
                {
                    _idleVillagers[i].HandleClickCommand(Rebuildable.transform.position, Rebuildable.oEntity, false, false, false, null);
                    break;
                }
                return;
            }

            // Unity's integer Random.Range excludes its upper bound and returns 0 or 1. Each idle
            // villager therefore has an even chance of being sent to food or to crystal.
            bool ranbool = (Random.Range(0, 2) == 0) ? true : false; 

            if (ranbool)
            {
                AssignToNearestFarm(_idleVillagers[i]);
            }
            else
            {
                AssignToNearestCrystal(_idleVillagers[i]);
            }
                
        }
    }

    /// <summary>
    /// A villager moves only when both the stockpile and the worker split are off the configured
    /// food-to-crystal ratio, or when nobody gathers crystal at all.
    /// </summary>
    protected virtual void ReassignWorkers()
    {
        // The tolerance is a fraction of total stock. Example: 600 food and 200 crystal with a
        // fraction of 0.1 gives 80.
        float allowedDifference = (_currentFoodAmount + _currentCrystalAmount) * _settings.EconomySettings.AllowForReassignDifferenceValue;

        // The food stock is scaled down by the ratio before comparing with crystal. Example with
        // ratio 2: |600/2 − 200| = 100, which exceeds 80, so the stock test passes.
        bool differenceTooBig = Mathf.Abs(_currentFoodAmount / _settings.EconomySettings.FoodToCrystalRatio - _currentCrystalAmount) > allowedDifference;

        // The same test on head counts, with tolerance equal to the fraction of all gatherers.
        // Example: 6 food and berry workers, 1 crystal worker, ratio 2 and fraction 0.1 give |3 −
        // 1| = 2 > 0.7, so this test passes.
        bool amountNotEvenClose = Mathf.Abs((_foodWorkers.Count + _berryWorkers.Count) / _settings.EconomySettings.FoodToCrystalRatio - _crystalWorkers.Count) > (_foodWorkers.Count + _berryWorkers.Count + _crystalWorkers.Count) * _settings.EconomySettings.AllowForReassignDifferenceValue;

        // Having no crystal gatherers forces the branch below regardless of the two balance tests.
        bool cantGatherCrystalWithCurrentAmount = _crystalWorkers.Count == 0;
                                                   

        if ((differenceTooBig && amountNotEvenClose) || cantGatherCrystalWithCurrentAmount)
        {
            // Food ahead of crystal (after scaling) moves a food gatherer to crystal, but only
            // while there are fewer than 5 caravans. Otherwise a crystal gatherer moves to food.
            // If there are no crystal workers, that branch moves nobody.
            bool foodGreaterThanCrystal = _currentFoodAmount / _settings.EconomySettings.FoodToCrystalRatio > _currentCrystalAmount;


            if(foodGreaterThanCrystal && _settings.UnitExpansionSettings.GetCaravan().Count < 5)
            {
                // Each loop body returns on its first pass, so at most one worker moves per call.
                // Food workers are taken before berry workers.
                for (int i = 0; i < _foodWorkers.Count; i++)
                {
                    AssignToNearestCrystal(_foodWorkers[i]);
                    // Removing the worker keeps the bucket consistent with its new job until the
                    // next collection.
                    _foodWorkers.RemoveAt(i);
                    return;
                }

                for (int i = 0; i < _berryWorkers.Count; i++)
                {
                    AssignToNearestCrystal(_berryWorkers[i]);
                    _berryWorkers.RemoveAt(i);
                    return;
                }
            }
            else
            {
                for (int i = 0; i < _crystalWorkers.Count; i++)
                {
                    AssignToNearestFarm(_crystalWorkers[i]);
                    _crystalWorkers.RemoveAt(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sends the worker to the best farm or berry spot if one is in range. Otherwise it tries, in
    /// order: a farm a builder is heading to, a farm still queued (stop and wait), a rebuildable
    /// farm, and any existing farm with a free slot. Failing all of those, it raises demand for
    /// storage and farms.
    /// </summary>
    protected virtual void AssignToNearestFarm(EntityAIBehaviourVillager worker)
    {
        EntityFoodGatherComponent _NearestFarm = NearestFarmNode();
        if (_NearestFarm)
        {
            _player.EndGameStatsManager.AddAction();
            worker.HandleClickCommand(_NearestFarm.transform.position, _NearestFarm.oEntity, false, false, false, null);
        }
        else
        {
            //check if queued by farm
            foreach (var builder in _currentBuilders)
            {
                // A builder whose command sequence targets a farm gets this worker as a helper on
                // the same farm.
                foreach (var command in builder.AttackSequenceTargets)
                {
                    if (command.Target != null)
                    if (command.Target.BuildingEntityType == BuildingEntityType.ET_Farm)
                    {
                        _player.EndGameStatsManager.AddAction();
                        worker.HandleClickCommand(command.Target.transform.position, command.Target, false, false, false, null);
                        return;
                    }
                }

                // A farm already queued but not yet placed means demand is in hand. The method
                // returns without orders, so the worker stays idle and no utility is added.
                foreach (var abilityQue in builder.oEntity.AbilityCollection.aConstructionqueue)
                {
                    if (abilityQue.oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType.ET_Farm)
                        return;
                }
            }

            //check rebuildable
            foreach(var rebuildable in _settings.BuildExpansionSettings.GetAllRebuildables())
            {
                // The first rebuildable whose entity is a farm takes the worker.
                if(rebuildable.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm)
                {
                    worker.HandleClickCommand(rebuildable.oEntity.transform.position, rebuildable.oEntity, false, false, false, null);
                    return;
                }
            }

            //check existing farms
            foreach(var farms in _settings.BuildExpansionSettings.GetFarms())
            {
                EntityFoodGatherComponent farmComponent =  farms.GetComponent<EntityFoodGatherComponent>();
                // Unlike NearestFarmNode, this fallback ignores distance from storage and
                // rebuildable status, and only needs a free interactor slot.
                if (farmComponent && farmComponent.GetCurrentInteractorNumber() < farmComponent.iMaxInteractors)
                {
                    worker.HandleClickCommand(farmComponent.transform.position, farmComponent.oEntity, false, false, false, null);
                    return;
                }
            }

            // Biases the next settlement or gather hut toward berry patches: the crystal score
            // resets and the food score grows by 25 per failed search.
            _storageNearCrystalValue = 0;
            _storageNearFoodValue += 25;

            // Each worker that finds no food adds 100 to both storage hut and farm utility.
            _buildings.AddAdditionalStorageHutUtilityValue += 100;
            _buildings.AddAdditionalFarmUtilityValue += 100;
        }
    }
    /// <summary>
    /// Sends the worker to the best crystal spot in range. Otherwise it tries, in order: a
    /// rebuildable settlement or gather hut, a settlement or hut a builder is heading to, and one
    /// still queued (stop and wait). Failing those, it raises crystal-side storage demand.
    /// </summary>
    protected virtual void AssignToNearestCrystal(EntityAIBehaviourVillager worker)
    {
        EntityCrystalGatherComponent _NearestCrystal = NearestCrystalNode();
        if (_NearestCrystal)
        {
            _player.EndGameStatsManager.AddAction();
            worker.HandleClickCommand(_NearestCrystal.transform.position, _NearestCrystal.oEntity, false, false, false, null);
        }
        else
        {
            //check rebuildable storage
            foreach (var builder in _buildings.GetAllRebuildables())
            {
                // Settlements and gather huts both count as storage here, so helping rebuild
                // either can later open a crystal spot in range.
                if(builder.oEntity.BuildingEntityType == BuildingEntityType.ET_Settlement || builder.oEntity.BuildingEntityType == BuildingEntityType.ET_GatherHut)
                {
                    _player.EndGameStatsManager.AddAction();
                    worker.HandleClickCommand(builder.transform.position, builder.oEntity, false, false, false, null);
                    return;
                }
            }
            
            //check if queued by builders
            foreach (var builder in _currentBuilders)
            {
                foreach (var command in builder.AttackSequenceTargets)
                {
                    if (command.Target != null)
                    {
                        if (command.Target.BuildingEntityType == BuildingEntityType.ET_Settlement || command.Target.BuildingEntityType == BuildingEntityType.ET_GatherHut)
                        {
                            _player.EndGameStatsManager.AddAction();
                            worker.HandleClickCommand(command.Target.transform.position, command.Target, false, false, false, null);
                            return;
                        }
                    }
                }

                // A settlement or gather hut still queued with a builder ends the search without
                // orders or added utility.
                foreach (var abilityQue in builder.oEntity.AbilityCollection.aConstructionqueue)
                {
                    if (abilityQue.oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType.ET_Settlement || abilityQue.oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType.ET_GatherHut)
                        return;
                }
            }

            // Two failed searches in a row leave crystal at 50 and food at 0. The next resource
            // building is then placed near crystal patches.
            _storageNearCrystalValue += 25;
            _storageNearFoodValue = 0;

            _buildings.AddAdditionalStorageHutUtilityValue += 100;
        }
    }

    /// <summary>
    /// Collects settlements first, then storage huts. Returns null rather than an empty list, and
    /// both node searches test for null.
    /// </summary>
    protected virtual List<EntityBuildingComponent> GetStorageLocations()
    {
        List<EntityBuildingComponent> storageLocations = new List<EntityBuildingComponent>();

        storageLocations.AddRange(_buildings.GetSettlements());
        storageLocations.AddRange(_buildings.GetStorageHuts());

        if (storageLocations != null && storageLocations.Count >= 1)
        {
            return storageLocations;
        }
        return null;
    }

    /// <summary>
    /// Finds the crystal patch closest to any storage building. The bound starts at
    /// MaxDistanceFromStorageToGather, so only patches strictly inside that range qualify. Example
    /// with a bound of 40: patch A at 35 from a settlement and patch B at 20 from a hut give B.
    /// </summary>
    protected virtual EntityCrystalGatherComponent NearestCrystalNode()
    {
        List<EntityBuildingComponent> storageLocations = GetStorageLocations();

        if (storageLocations == null || storageLocations.Count < 0)
            return null;

        float smallestDistanceToCurrentStorage = _settings.EconomySettings.MaxDistanceFromStorageToGather;
        EntityCrystalGatherComponent target = null;

        foreach (var patch in ClearedCrystalPatches)
        {
            // Destroyed patches are skipped here but stay in the list.
            if (patch)
            {
                foreach(var storage in storageLocations)
                {
                    var distance = storage.DistanceToEntity(patch);
                    if(distance < smallestDistanceToCurrentStorage)
                    {
                        target = patch;
                        smallestDistanceToCurrentStorage = distance;
                    }
                }
            }
        }
        return target;
    }

    /// <summary>
    /// Berry patches in range are searched first. Existing farms are considered only when no patch
    /// qualifies, using the same distance bound.
    /// </summary>
    protected virtual EntityFoodGatherComponent NearestFarmNode()
    {
        List<EntityBuildingComponent> storageLocations = GetStorageLocations();

        if (storageLocations == null || storageLocations.Count < 0)
            return null;

        float smallestDistanceToCurrentStorage = _settings.EconomySettings.MaxDistanceFromStorageToGather;
        EntityFoodGatherComponent target = null;
        

        // Walking backward lets RemoveAt drop destroyed patches without skipping the next entry.
        for (int i = ClearedBerryPatches.Count - 1; i >= 0; i--)
        {
            EntityFoodGatherComponent patch = ClearedBerryPatches[i];
            if (patch)
            {
                foreach (var storage in storageLocations)
                {
                    var distance = storage.DistanceToEntity(patch);
                    if (distance < smallestDistanceToCurrentStorage)
                    {
                        target = patch;
                        smallestDistanceToCurrentStorage = distance;
                    }
                }
            }
            else
            {
                ClearedBerryPatches.RemoveAt(i);
            }
        }

        // Any berry patch in range wins, even over a farm that is closer to storage.
        if(target != null)
        {
            return target;
        }

        foreach (var bFarm in _buildings.GetFarms())
        {
            // Farms waiting to be rebuilt cannot be worked, so they are skipped.
            if (bFarm.oEntity.HasRebuildableComponent)
                continue;

            var farm = bFarm.GetComponent<EntityFoodGatherComponent>();
            // A farm is a candidate only while it has fewer interactors than its maximum.
            if(farm && farm.GetCurrentInteractorNumber() < farm.iMaxInteractors)
            {
                foreach (var storage in storageLocations)
                {
                    var distance = storage.DistanceToEntity(farm);
                    if (distance < smallestDistanceToCurrentStorage)
                    {
                        target = farm;
                        smallestDistanceToCurrentStorage = distance;
                    }
                }
            }
        }
        
        return target;
    }


    /// <summary>
    /// True when any current builder already has this building type in its construction queue.
    /// ActionCreateBuilding uses this to avoid queuing the same type twice.
    /// </summary>
    protected virtual bool IsAlreadyInQueueWithBuilder(ActionTypeBuilding buildingType)
    {
        foreach (var worker in _currentBuilders)
        foreach (var ability in worker.oEntity.AbilityCollection.aConstructionqueue)
        {
            if (ability.oConstrucionAbilityTarget.ActionTypeBuilding == buildingType)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Temporary fix to a worker standing on a building to prevent queued buildings
    /// </summary>
    public virtual bool PlaceBuildingSomewhereElse()
    {
        //temporary fix to make villagers move when they are trying to build somewhere where a building is. 

        foreach (var worker in _currentBuilders)
        {
            // Builders whose entity or GameObject is gone, including destroyed Unity objects that
            // compare equal to null, are ignored.
            if (worker.oEntity == null || worker.oEntity.gameObject == null)
            {
                continue;
            }
            // The deadline is set when ActionCreateBuilding queues the build. If the queue is
            // still unfinished after it, the first queued type is dropped and requested again,
            // which picks a new spot and possibly a new builder.
            if (worker.oEntity.AbilityCollection.aConstructionqueue.Count > 0 && worker.TimeUntilBuildingClear < Time.time)
            {
                ActionTypeBuilding queuedType = worker.oEntity.AbilityCollection.aConstructionqueue[0].oConstrucionAbilityTarget.ActionTypeBuilding;
                worker.oEntity.AbilityCollection.ClearConstructionQueue();
                // ActionCreateBuilding may change the type before queuing it, for example turning
                // it into a farm when many villagers are idle.
                ActionCreateBuilding(queuedType);
            }
        }
        // The result is always false, and Update discards it.
        return false;
    }

    /// <summary>
    /// Replaces or adjusts the requested type, picks one builder, and then uses that builder's
    /// first matching construction ability that passes the cost and start checks. It finds a spot
    /// for the building and queues it with the builder, setting the relocation deadline read by
    /// PlaceBuildingSomewhereElse.
    /// </summary>
    public virtual void ActionCreateBuilding(ActionTypeBuilding buildingType)
    {
        // With more than one idle villager and more than eight villagers, any request is
        // overridden. Example: 6 idle, 20 villagers and 3 crystal workers give a farm. With no
        // crystal workers and no caravans, it becomes a gather hut instead.
        if(_idleVillagers.Count > 1 && _units.GetVillagers().Count > 8)
        {
            if (_crystalWorkers.Count < 1 && _settings.UnitExpansionSettings.GetCaravan().Count < 1)
            {
                buildingType = ActionTypeBuilding.AT_GatherHut;
            }
            else
            {
                buildingType = ActionTypeBuilding.AT_Farm;
            }                
        }

        if (_settings == null || _currentBuilders == null || _buildings == null)
        {
            return;
        }

        // The reservation is cleared both when nothing is requested and when a builder already
        // queued this type.
        if(buildingType == ActionTypeBuilding.AT_None || IsAlreadyInQueueWithBuilder(buildingType))
        {
            _settings.EconomySettings.ReservedBuildingType = ActionTypeBuilding.AT_None;
            return;
        }

        EntityAIBehaviourVillager builder;

        // && binds tighter than ||, so an empty builder list always passes; otherwise multiple
        // builders must be allowed and under their limit. The builder is the first idle villager,
        // else the first food, berry or crystal gatherer, in that order.
        if (_currentBuilders.Count == 0 || _settings.EconomySettings.CanBuildWithMultiple && _settings.EconomySettings.MaxAmountOfBuilders > _currentBuilders.Count)
        {
            if (_idleVillagers.Count > 0)
            {
                builder = _idleVillagers[0];
            }
            else if (_foodWorkers.Count > 0)
            {
                builder = _foodWorkers[0];
            }
            else if (_berryWorkers.Count > 0)
            {
                builder = _berryWorkers[0];
            }
            else if (_crystalWorkers.Count > 0)
            {
                builder = _crystalWorkers[0];
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }
        
        // The Unity implicit bool test also rejects destroyed builders or entities.
        if(!builder || !builder.oEntity || !builder.oEntity.HasAbilityCollection)
        {
            return;
        }

        List<EntityBuildingComponent> storageLocations = new List<EntityBuildingComponent>();

        List<EntityBuildingComponent> settlements = _buildings.GetSettlements();

        storageLocations.AddRange(settlements);
        storageLocations.AddRange(_buildings.GetStorageHuts());

        // With no settlement at all, the request becomes a settlement regardless of what was
        // asked.
        if (settlements == null || settlements.Count < 1 || settlements[0] == null)
        {
            buildingType = ActionTypeBuilding.AT_Settlement;
        }

        // A gather hut is upgraded to a settlement when extra settlements are allowed and under
        // their limit, food is above 600 and crystal above 400. Example: 700 food and 450 crystal
        // qualify.
        if (buildingType == ActionTypeBuilding.AT_GatherHut && _player.PlayerManager.GetSettings().EconomySettings.CanBuildMultipleSettlements && _player.PlayerManager.GetSettings().EconomySettings.MaxAmountOfSettlements > settlements.Count && _player.oPlayerResources.iCurrentFood > 600 && _player.oPlayerResources.iCurrentCrystal > 400)
        {
            buildingType = ActionTypeBuilding.AT_Settlement;
        }

        // A settlement is downgraded to a gather hut at the settlement limit, or when food is
        // below 500, crystal below 100 and someone is idle. Example: no settlements, 300 food, 50
        // crystal and 1 idle villager give a gather hut.
        if (buildingType == ActionTypeBuilding.AT_Settlement)
        {
            if (_player.PlayerManager.GetSettings().EconomySettings.MaxAmountOfSettlements <= settlements.Count)
            {
                buildingType = ActionTypeBuilding.AT_GatherHut;
            }
            if(_player.oPlayerResources.iCurrentFood < 500 && _player.oPlayerResources.iCurrentCrystal < 100 && _idleVillagers.Count > 0)
            {
                buildingType = ActionTypeBuilding.AT_GatherHut;
            }
            
        }

        EntityConstructionAbilityCollectionComponent abcComponent = builder.oEntity.AbilityCollection;

        if (builder && abcComponent)
        {
            // A builder that already has queued construction is left alone.
            if(builder.oEntity.AbilityCollection.aConstructionqueue.Count > 0)
            {
                return;
            }
            
            foreach (var ability in abcComponent.aAbilityDescriptions)
            {
                if (ability.ActionTypeBuilding == buildingType)
                {
                    // Aborts only when both food is within 80 of the food cost and crystal is at
                    // or below the crystal cost. Example with costs of 100 food and 50 crystal:
                    // 150 food and 40 crystal abort, while 200 food proceeds.
                    if (_player.oPlayerResources.iCurrentFood <= (80 + ability.ActualFoodCost(_player, abcComponent.oEntity)) && _player.oPlayerResources.iCurrentCrystal <= (ability.ActualCrystalCost(_player, abcComponent.oEntity)))
                    {
                        return;
                    }

                    bool value;
                    if (!ability.CanStartConstruction(_player, builder.oEntity, out value))
                    {
                        // Records the type that could not start and moves on to the next ability
                        // of the same type.
                        _settings.EconomySettings.ReservedBuildingType = buildingType;
                        continue;
                    }

                    // The footprint radius of the building to construct is passed to the location
                    // search so the spot fits the building.
                    float buildingRadius = (ability as ConstructionAbility_Building).BuildingToConstruct.oEntity.CalculateRadius();

                    Vector3 location = Vector3.zero;

                    HandleBuildingTypeChecks(out location, storageLocations, settlements, builder, buildingRadius, buildingType);

                    // A zero vector means no spot was found, here and in every placement helper.
                    if (location == Vector3.zero)
                    {
                        return;
                    }

                    _player.EndGameStatsManager.AddAction();
                    // Clearing first makes the new build the builder's only sequenced command. The
                    // entry added below points at the queue item just appended.
                    builder.AttackSequenceTargets.Clear();
                    abcComponent.AddToConstructionQueue(ability, location, Quaternion.identity, true, 0, new EntityAIBehaviourVillager[] { builder }, true, -1);
                    builder.AttackSequenceTargets.Add(new EntityAiBehaviour.SequenceCommands()
                    {
                        QueueAbility = abcComponent.aConstructionqueue[abcComponent.aConstructionqueue.Count - 1]
                    });

                    // PlaceBuildingSomewhereElse compares this deadline with Time.time to requeue
                    // a build that has not started.
                    builder.TimeUntilBuildingClear = Time.time + _settings.EconomySettings.TimeToWaitUntilRelocatingBuilding;

                    _settings.EconomySettings.ReservedBuildingType = ActionTypeBuilding.AT_None;
                    // A placed building moves the build order on, as a queued unit or research does.
                    _settings.EconomySettings.PositionInList++;

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Chooses a spot per building type. None and any type not listed leave the location at zero,
    /// which makes the caller abort.
    /// </summary>
    protected virtual void HandleBuildingTypeChecks(out Vector3 location, List<EntityBuildingComponent> storageLocations, List<EntityBuildingComponent> settlements, EntityAIBehaviourVillager builder, float radius, ActionTypeBuilding buildingType)
    {
        location = Vector3.zero;

        switch (buildingType)
        {
            case ActionTypeBuilding.AT_None:
                break;

            // Settlements and gather huts are placed near a suitable resource patch.
            case ActionTypeBuilding.AT_Settlement:
            case ActionTypeBuilding.AT_GatherHut:
                HandleBuildingNearResource(out location, storageLocations, builder, radius, buildingType);
                break;

            case ActionTypeBuilding.AT_Farm:
                {
                    // Only the first storage location is used; settlements come before huts in
                    // that list. With no storage, the location stays zero.
                    foreach (var sLocation in storageLocations)
                    {
                        location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(sLocation.transform.position, radius, buildingType, _player);
                        break;
                    }
                }
                break;

            case ActionTypeBuilding.AT_TradePost:
                HandleTradePostPosition(out location, radius, buildingType, settlements);

                break;

            // When no shrine or settlement spot is found, the tower is placed near the builder.
            case ActionTypeBuilding.AT_WatchTower:
                HandleWatchtowerBuilding(out location, radius, buildingType, settlements);

                if (location == Vector3.zero)
                {
                    location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(builder.transform.position, radius, buildingType, _player);
                }
                break;
            case ActionTypeBuilding.AT_House:
            case ActionTypeBuilding.AT_Barracks:
            case ActionTypeBuilding.AT_MedicHut:
            case ActionTypeBuilding.AT_Stable:
            case ActionTypeBuilding.AT_BerserkerHut:
                // With map control on, buildings go near the builder unless the builder is farther
                // from the spawn point than MaxDistanceFromSpawnPointToBuild, in which case they
                // go near the spawn point.
                if (_settings.EconomySettings.CanBuildForMapControl)
                {
                    var distanceToShrine = Vector3.Distance(builder.transform.position, _player.oSpawnpoint.transform.position);
                    if (distanceToShrine > _settings.EconomySettings.MaxDistanceFromSpawnPointToBuild)
                    {
                        location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(_player.oSpawnpoint.transform.position, radius, buildingType, _player);
                    }
                    else
                    {
                        location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(builder.transform.position, radius, buildingType, _player);
                    }
                }
                else if (_player.oSpawnpoint != null)
                {
                    // Without map control, the spawn point is tried first and the builder's
                    // position only when no spot is found there.
                    location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(_player.oSpawnpoint.transform.position, radius, buildingType, _player);
                    if(location == Vector3.zero)
                        location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(builder.transform.position, radius, buildingType, _player);
                    
                }
                break;
            case ActionTypeBuilding.AT_GonSmithery:
            case ActionTypeBuilding.AT_GonTotem:
                {
                    // Same spawn-first and builder-second order, without the map-control check.
                    location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(_player.oSpawnpoint.transform.position, radius, buildingType, _player);
                    if (location == Vector3.zero)
                        location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(builder.transform.position, radius, buildingType, _player);
                }
                break;
        }
    }

    /// <summary>
    /// Patch type is chosen by the storage scores. Patches are kept only if they are within spawn
    /// distance, have no storage within gather range, and have no other non-allied entity nearby.
    /// The nearest to spawn gets a spot first; settlements fall back to a spot near the builder.
    /// </summary>
    protected virtual void HandleBuildingNearResource(out Vector3 location, List<EntityBuildingComponent> storageLocations, EntityAIBehaviourVillager builder, float radius, ActionTypeBuilding buildingType)
    {
        location = Vector3.zero;

        List<Vector3> unclearedPatches = new List<Vector3>();

        if (_storageNearCrystalValue > _storageNearFoodValue)
        {

            foreach (var patch in ClearedCrystalPatches)
            {
                if (patch == null)
                    continue;

                // Patches farther from the spawn point than the build limit are never used.
                if (patch.DistanceToPoint(_player.oSpawnpoint.transform.position) > _settings.EconomySettings.MaxDistanceFromSpawnPointToBuild)
                    continue;

                bool skip = false;
                foreach (var storage in storageLocations)
                {
                    // A patch that already has storage within gather range needs no new building,
                    // so it is skipped.
                    if (storage.DistanceToEntity(patch) < _settings.EconomySettings.MaxDistanceFromStorageToGather)
                    {
                        skip = true;
                        break;
                    }
                }
                if (skip)
                {
                    continue;
                }
                else
                {
                    bool skip2 = false;
                    {
                        {
                            var _gridPoint = patch.transform.position;
                            // The coordinate is truncated to int before the integer divide by 5.
                            // Example: x = 23.7 gives 23 / 5 = 4, and x = −7.9 gives −7 / 5 = −1.
                            int x = (int)_gridPoint.x / 5;
                            int z = (int)_gridPoint.z / 5;

                            // The search range is three times the gather distance; for example, 40
                            // gives 120.
                            var entities = GridSystem.FindAllWithinRange(x, z, (_settings.EconomySettings.MaxDistanceFromStorageToGather * 3f));

                            foreach (var entity in entities)
                            {
                                // Allied entities, crystals, berry bushes and triceratops are
                                // tolerated. Any other entity in range disqualifies the patch.
                                if (entity.IsAllied(_player) || entity.BuildingEntityType == BuildingEntityType.ET_Crystal || entity.BuildingEntityType == BuildingEntityType.ET_BerryBush || entity.DinoType == DinoType.DT_Triceratops)
                                    continue;
                                skip2 = true;
                                break;
                            }
                            if (skip2)
                            {
                                continue;
                            }
                            else
                            {
                                unclearedPatches.Add(patch.transform.position);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            foreach (var patch in ClearedBerryPatches)
            {
                if (patch == null)
                    continue;

                if (patch.DistanceToPoint(_player.oSpawnpoint.transform.position) > _settings.EconomySettings.MaxDistanceFromSpawnPointToBuild)
                    continue;

                bool skip = false;
                foreach (var storage in storageLocations)
                {
                    // Same exclusion as in the crystal branch, measured from the patch entity to
                    // each storage building.
                    if (patch.oEntity.DistanceToEntity(storage) < _settings.EconomySettings.MaxDistanceFromStorageToGather)
                    {
                        skip = true;
                        break;
                    }
                }
                if (skip)
                {
                    continue;
                }
                else
                {
                    bool skip2 = false;
                    {
                        {
                            var _gridPoint = patch.transform.position;
                            int x = (int)_gridPoint.x / 5;
                            // Same truncate-then-divide grid cell as for crystal patches.
                            int z = (int)patch.transform.position.z / 5;

                            var entities = GridSystem.FindAllWithinRange(x, z, (_settings.EconomySettings.MaxDistanceFromStorageToGather * 3f));

                            foreach (var entity in entities)
                            {
                                if (entity.IsAllied(_player) || entity.BuildingEntityType == BuildingEntityType.ET_Crystal || entity.BuildingEntityType == BuildingEntityType.ET_BerryBush || entity.DinoType == DinoType.DT_Triceratops)
                                    continue;
                                skip2 = true;
                                break;
                            }
                            if (skip2)
                            {
                                continue;
                            }
                            else
                            {
                                unclearedPatches.Add(patch.transform.position);
                            }
                        }
                    }            
                }
            }
        }

        // Sorts in ascending order by distance from the spawn point, so the patch closest to home
        // is tried first.
        unclearedPatches.Sort(((x, y) =>
        {
            var xDistance = Vector3.Distance(x, _player.oSpawnpoint.transform.position);
            var yDistance = Vector3.Distance(y, _player.oSpawnpoint.transform.position);
            return xDistance.CompareTo(yDistance);
        }));

        foreach (var uCleared in unclearedPatches)
        {
            // The first patch with a valid nearby point wins, and the rest are not checked.
            location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(uCleared, radius, buildingType, _player);
            if (location != Vector3.zero)
            {
                return;
            }
        }

        // Only settlements get this fallback, searched with type None near the builder. Gather
        // huts keep a zero location, so the caller aborts.
        if (buildingType == ActionTypeBuilding.AT_Settlement)
        {
            location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(builder.transform.position, radius, ActionTypeBuilding.AT_None, _player);
        }
              
    }

    /// <summary>
    /// Prefers a shrine owned by the player's team that has no watchtower within gather distance.
    /// Failing that, it uses a settlement without a nearby tower. Either result is then snapped to
    /// a valid point.
    /// </summary>
    protected void HandleWatchtowerBuilding(out Vector3 location, float radius, ActionTypeBuilding buildingType, List<EntityBuildingComponent> settlements)
    {
        location = Vector3.zero;

        if (_settings.MilitarySettings.BuildsTowersNearShrine)
        {
            Vector3 watchTowerLocation = Vector3.zero;
            foreach (var shrine in _settings.ShrineSettings.ShrineLocations)
            {
                if (shrine.CurrentOwner != null && shrine.CurrentOwner.iTeamID == _player.iTeamID)
                {
                    bool skip = false;
                    foreach (var watchTower in _buildings.GetWatchTowers())
                    {
                        if (shrine.DistanceToEntity(watchTower) < _settings.EconomySettings.MaxDistanceFromStorageToGather)
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (!skip)
                    {
                        // Later qualifying shrines overwrite earlier ones, so the last one in the
                        // list is used.
                        watchTowerLocation = shrine.transform.position;
                    }
                }
            }
            if (watchTowerLocation != Vector3.zero)
            {
                location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(watchTowerLocation, radius, buildingType, _player);
            }
        }
        // Settlements are considered only when the shrine stage found no location.
        if (location == Vector3.zero && _settings.MilitarySettings.BuildsTowersNearSettlement)
        {
            Vector3 watchTowerLocation = Vector3.zero;
            foreach (var settlement in settlements)
            {
                bool skip = false;
                foreach (var watchTower in _buildings.GetWatchTowers())
                {
                    if (watchTower.DistanceToEntity(settlement) < _settings.EconomySettings.MaxDistanceFromStorageToGather)
                    {
                        skip = true;
                        break;
                    }
                }
                if (!skip)
                {
                    // As with shrines, the last qualifying settlement is the one kept.
                    watchTowerLocation = settlement.transform.position;
                }
            }
            if (watchTowerLocation != Vector3.zero)
            {
                location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(watchTowerLocation, radius, buildingType, _player);
            }
        }
    }

    /// <summary>
    /// Places the trade post near the building farthest from the first settlement, which must be
    /// beyond MinDistanceFromSettlementToBuild. Example with a minimum of 30 and buildings at 20,
    /// 45 and 70: the one at 70 is used.
    /// </summary>
    protected void HandleTradePostPosition(out Vector3 location, float radius, ActionTypeBuilding buildingType, List<EntityBuildingComponent> settlements)
    {
        location = Vector3.zero;
        if (settlements.Count > 0 && settlements[0] != null)
        {
            var position = Vector3.zero;
            var minDist = _settings.EconomySettings.MinDistanceFromSettlementToBuild;

            foreach (var structure in _buildings.GetAllBuildings())
            {
                float distance = structure.DistanceToEntity(settlements[0]);

                if (distance > minDist)
                {
                    minDist = distance;
                    position = structure.transform.position;
                }
            }

            // A zero position means no building passed the minimum distance, and the location
            // stays zero.
            if (position != Vector3.zero)
            {
                location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(position, radius, buildingType, _player);
            }
        }
    }

    /// <summary>
    /// Builder choice matches ActionCreateBuilding, and the passed builder is overwritten by it.
    /// The type is a settlement if more are allowed and under the limit, else a gather hut, placed
    /// near the given position. Unlike ActionCreateBuilding, it skips the duplicate-queue check and
    /// does not advance PositionInList.
    /// </summary>
    protected void BuildStorageNearResource(Vector3 position, EntityAIBehaviourVillager builder)
    {
        if (_currentBuilders.Count == 0 || _settings.EconomySettings.CanBuildWithMultiple && _settings.EconomySettings.MaxAmountOfBuilders > _currentBuilders.Count)
        {
            if (_idleVillagers.Count > 0)
            {
                builder = _idleVillagers[0];
            }
            else if (_foodWorkers.Count > 0)
            {
                builder = _foodWorkers[0];
            }
            else if (_berryWorkers.Count > 0)
            {
                builder = _berryWorkers[0];
            }
            else if (_crystalWorkers.Count > 0)
            {
                builder = _crystalWorkers[0];
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }

        if (builder == null || builder.oEntity == null || !builder.oEntity.HasAbilityCollection)
        {
            return;
        }


        ActionTypeBuilding buildingType;

        List<EntityBuildingComponent> storageLocations = new List<EntityBuildingComponent>();

        List<EntityBuildingComponent> settlements = _buildings.GetSettlements();

        storageLocations.AddRange(settlements);
        storageLocations.AddRange(_buildings.GetStorageHuts());

        // There is no stock threshold here: a settlement is chosen whenever the settlement limit
        // allows it.
        if (_player.PlayerManager.GetSettings().EconomySettings.CanBuildMultipleSettlements && _player.PlayerManager.GetSettings().EconomySettings.MaxAmountOfSettlements > settlements.Count)
        {
            buildingType = ActionTypeBuilding.AT_Settlement;
        }
        else
        {
            buildingType = ActionTypeBuilding.AT_GatherHut;
        }

        EntityConstructionAbilityCollectionComponent abcComponent = builder.oEntity.AbilityCollection;

        if (builder && abcComponent)
        {
            if (builder.oEntity.AbilityCollection.aConstructionqueue.Count > 0)
            {
                return;
            }

            foreach (var ability in abcComponent.aAbilityDescriptions)
            {
                if (ability.ActionTypeBuilding == buildingType)
                {
                    // Same cost gate as ActionCreateBuilding: abort only when both food and
                    // crystal are at or below their bars.
                    if (_player.oPlayerResources.iCurrentFood <= (80 + ability.ActualFoodCost(_player, abcComponent.oEntity)) && _player.oPlayerResources.iCurrentCrystal <= (ability.ActualCrystalCost(_player, abcComponent.oEntity)))
                    {
                        return;
                    }
                    bool value;
                    // An ability that cannot start is skipped without recording a reserved type.
                    if (ability.CanStartConstruction(_player, builder.oEntity, out value))
                    {
                        float buildingRadius = (ability as ConstructionAbility_Building).BuildingToConstruct.oEntity.CalculateRadius();

                        // The spot is searched around the given position rather than through
                        // HandleBuildingTypeChecks.
                        Vector3 location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(position, buildingRadius, buildingType, _player);

                        if (location == Vector3.zero)
                        {
                            return;
                        }

                        _player.EndGameStatsManager.AddAction();
                        builder.AttackSequenceTargets.Clear();
                        abcComponent.AddToConstructionQueue(ability, location, Quaternion.identity, true, 0, new EntityAIBehaviourVillager[] { builder }, true, -1);
                        builder.AttackSequenceTargets.Add(new EntityAiBehaviour.SequenceCommands()
                        {
                            QueueAbility = abcComponent.aConstructionqueue[abcComponent.aConstructionqueue.Count - 1]
                        });

                        // Sets the same relocation deadline, so PlaceBuildingSomewhereElse also
                        // requeues this build if it stalls.
                        builder.TimeUntilBuildingClear = Time.time + _settings.EconomySettings.TimeToWaitUntilRelocatingBuilding;

                        _settings.EconomySettings.ReservedBuildingType = ActionTypeBuilding.AT_None;
                    }
                }
            }
        }
    }
}
