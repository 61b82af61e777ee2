/*
 * Decides how this AI player's villagers are split between food and crystal gathering, and where
 * and when it places new buildings. Idle villagers go randomly to food or crystal; each rebalance
 * call moves at most one worker, toward the resource that is running short relative to
 * FoodToCrystalRatio. When no farm or crystal node is free, the assign methods first look for
 * farms, settlements or gather huts already being built. If none are found, they raise storage and
 * building utility values so that later build decisions add capacity. ActionCreateBuilding picks a
 * villager and a building type, finds a spot through HandleBuildingTypeChecks or
 * HandleBuildingNearResource, and queues the construction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static EntityBuildingComponent;

public class AI_EconomyManagerSage : AI_EconomyManager
{
    protected override void AssignWorkers()
    {
        // Random.Range with int arguments excludes the upper bound, so each idle villager gets 0
        // or 1, an even split between farm and crystal work.
        for (int i = _idleVillagers.Count - 1; i >= 0; i--)
        {
            bool food = Random.Range(0, 2) == 0;
            if (food)
            {
                // Whether the villager gets a farm depends on AssignToNearestFarm; if none is
                // free, it may only trigger build requests and leave the villager idle.
                AssignToNearestFarm(_idleVillagers[i]);
            }
            else
            {
                AssignToNearestCrystal(_idleVillagers[i]);
            }
        }
    }
    protected override void ReassignWorkers()
    {
        // First check if any berry workers should be reassigned to farms
        if (_foodWorkers.Count < _buildings.GetFarms().Count / 3)
        {
            for (int i = 0; i < _berryWorkers.Count; i++)
            {
                AssignToNearestFarm(_berryWorkers[i]);
                _berryWorkers.RemoveAt(i);
                i--;
                // The break means at most one berry worker is moved to a farm per call, the one at
                // index 0.
                break;
            }
        }
        // Rebalance food and crystal workers when resources or workers drift too far apart
        float allowedDifference = (_currentFoodAmount + _currentCrystalAmount) * _settings.EconomySettings.AllowForReassignDifferenceValue;
        int foodGatherers = _foodWorkers.Count + _berryWorkers.Count;
        // Food is scaled down by the ratio before it is compared to crystal, so with a ratio of
        // 1.5, 600 food and 400 crystal count as exactly balanced.
        bool resourcesUnbalanced = Mathf.Abs(_currentFoodAmount / _settings.EconomySettings.FoodToCrystalRatio - _currentCrystalAmount) > allowedDifference;
        // && binds tighter than ||, so having no crystal workers alone is enough to enter.
        // Otherwise both the stock and the worker counts must be out of balance by more than their
        // allowed gaps.
        if (resourcesUnbalanced && Mathf.Abs(foodGatherers / _settings.EconomySettings.FoodToCrystalRatio - _crystalWorkers.Count) > (foodGatherers + _crystalWorkers.Count) * _settings.EconomySettings.AllowForReassignDifferenceValue || _crystalWorkers.Count == 0)
        {
            // Food counts as ahead, so a food worker is moved to crystal, but only while
            // GetCaravan() holds fewer than five entries. In every other case, including that
            // limit being reached, the else branch moves a crystal worker to food instead.
            if (_currentFoodAmount / _settings.EconomySettings.FoodToCrystalRatio > _currentCrystalAmount && _settings.UnitExpansionSettings.GetCaravan().Count < 5)
            {
                if (_foodWorkers.Count > 0)
                {
                    AssignToNearestCrystal(_foodWorkers[0]);
                    _foodWorkers.RemoveAt(0);
                    // Each branch returns after one move, so a call shifts at most one worker and
                    // the split changes gradually over repeated calls.
                    return;
                }
                if (_berryWorkers.Count > 0)
                {
                    AssignToNearestCrystal(_berryWorkers[0]);
                    _berryWorkers.RemoveAt(0);
                    return;
                }
            }
            else
            {
                if (_crystalWorkers.Count > 0)
                {
                    AssignToNearestFarm(_crystalWorkers[0]);
                    _crystalWorkers.RemoveAt(0);
                    return;
                }
            }
        }
    }
    protected override EntityFoodGatherComponent NearestFarmNode()
    {
        List<EntityBuildingComponent> storageLocations = GetStorageLocations();
        if (storageLocations == null || storageLocations.Count < 0) { return null; }
        foreach (EntityBuildingComponent farm in _buildings.GetFarms())
        {
            // Farms carrying a rebuildable component are skipped, so they are not handed out to
            // workers.
            if (farm.oEntity.HasRebuildableComponent) { continue; }
            EntityFoodGatherComponent currentFarm = farm.GetComponent<EntityFoodGatherComponent>();
            // The first farm in list order with a free interactor slot wins; it is not chosen by
            // distance.
            if (currentFarm && currentFarm.GetCurrentInteractorNumber() < currentFarm.iMaxInteractors)
            {
                return currentFarm;
            }
        }
        // If all farms are taken, use the berry patch closest to a storage location
        float nearestBerryPatch = _settings.EconomySettings.MaxDistanceFromStorageToGather;
        EntityFoodGatherComponent nearest = null;
        // The loop runs backwards so destroyed patches, which Unity's bool conversion reports as
        // false, can be removed without skipping an entry.
        for (int i = ClearedBerryPatches.Count - 1; i >= 0; i--)
        {
            EntityFoodGatherComponent patch = ClearedBerryPatches[i];
            if (patch)
            {
                foreach (EntityBuildingComponent location in storageLocations)
                {
                    float dist = location.DistanceToEntity(patch);
                    if (dist < nearestBerryPatch)
                    {
                        nearest = patch;
                        nearestBerryPatch = dist;
                    }
                }
            }
            else
            {
                ClearedBerryPatches.RemoveAt(i);
            }
        }
        return nearest;
    }
    protected override void AssignToNearestFarm(EntityAIBehaviourVillager worker)
    {
        // A null result covers both "no free farm" and "no berry patch within range of storage".
        EntityFoodGatherComponent farm = NearestFarmNode();
        if (farm)
        {
            _player.EndGameStatsManager.AddAction();
            worker.HandleClickCommand(farm.transform.position, farm.oEntity, false, false, false);
        }
        else
        {
            // Check if other builders are already building a farm
            foreach (EntityAIBehaviourVillager builder in _currentBuilders)
            {
                // If any current builder already targets a farm, the worker stays unassigned this
                // call and no extra farm is requested.
                foreach (EntityAiBehaviour.SequenceCommands task in builder.AttackSequenceTargets)
                {
                    if (task.Target != null && task.Target.BuildingEntityType == BuildingEntityType.ET_Farm) // Check if they are building farms
                    {
                        _player.EndGameStatsManager.AddAction();
                        return;
                    }
                }
                foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem farmQueue in builder.oEntity.AbilityCollection.aConstructionqueue)
                {
                    // Farms still waiting in a builder's construction queue also count as coming,
                    // so the method returns here as well.
                    if (farmQueue.oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType.ET_Farm)
                    {
                        return;
                    }
                }
            }
            // A farm waiting to be rebuilt counts as coming capacity, so nothing more is
            // requested.
            foreach (EntityRebuildableComponent rebuildableBuilding in _settings.BuildExpansionSettings.GetAllRebuildables())
            {
                if (rebuildableBuilding.oEntity.BuildingEntityType == BuildingEntityType.ET_Farm)
                {
                    return;
                }
            }
            // This second scan uses the farm list from the build expansion settings; a free slot
            // there also stops further requests.
            foreach (EntityBuildingComponent farmLocation in _settings.BuildExpansionSettings.GetFarms())
            {
                EntityFoodGatherComponent currentFarm = farmLocation.GetComponent<EntityFoodGatherComponent>();
                if (currentFarm && currentFarm.GetCurrentInteractorNumber() < currentFarm.iMaxInteractors)
                {
                    return;
                }
            }
            // Only reached when no farm exists, is being built or is queued. This shifts storage
            // preference fully toward food and raises the storage hut and farm utility by 100 each
            // call, so repeated failures keep growing them.
            _storageNearCrystalValue = 0;
            _storageNearFoodValue += 25;
            _buildings.AddAdditionalStorageHutUtilityValue += 100;
            _buildings.AddAdditionalFarmUtilityValue += 100;
        }
    }
    protected override void AssignToNearestCrystal(EntityAIBehaviourVillager worker)
    {
        EntityCrystalGatherComponent crystalNode = NearestCrystalNode();
        if (crystalNode)
        {
            _player.EndGameStatsManager.AddAction();
            // The same click command a player would issue is used, with all three flags off.
            worker.HandleClickCommand(crystalNode.transform.position, crystalNode.oEntity, false, false, false);
        }
        else
        {
            // Check if they are already building a settlement or other crystal building
            foreach (EntityRebuildableComponent rebuildableBuilding in _buildings.GetAllRebuildables())
            {
                // A settlement or gather hut waiting to be rebuilt is treated as crystal capacity
                // on the way, so no new storage is requested.
                if (rebuildableBuilding.oEntity.BuildingEntityType == BuildingEntityType.ET_Settlement || rebuildableBuilding.oEntity.BuildingEntityType == BuildingEntityType.ET_GatherHut)
                {
                    _player.EndGameStatsManager.AddAction();
                    return;
                }
            }
            foreach (EntityAIBehaviourVillager builder in _currentBuilders)
            {
                foreach (EntityAiBehaviour.SequenceCommands task in builder.AttackSequenceTargets)
                {
                    if (task.Target != null)
                    {
                        if (task.Target.BuildingEntityType == BuildingEntityType.ET_Settlement || task.Target.BuildingEntityType == BuildingEntityType.ET_GatherHut) // Check if they are building settlements or crystal gather hut
                        {
                            _player.EndGameStatsManager.AddAction();
                            return;
                        }
                    }
                }
                foreach (EntityConstructionAbilityCollectionComponent.ConstructionQueueItem farm in builder.oEntity.AbilityCollection.aConstructionqueue)
                {
                    // Queued settlements or gather huts also stop the request, mirroring the farm
                    // case.
                    if (farm.oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType.ET_Settlement || farm.oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType.ET_GatherHut)
                    {
                        return;
                    }
                }
            }
            // Unlike the farm case, only storage utility is raised here, and food preference is
            // reset to zero.
            _storageNearCrystalValue += 25;
            _storageNearFoodValue = 0;
            _buildings.AddAdditionalStorageHutUtilityValue += 100;
        }
    }
    /// <summary>
    /// Handles different cases depending on the building type for finding the right position to place the building without overlapping other buildings
    /// </summary>
    protected override void HandleBuildingTypeChecks(out Vector3 location, List<EntityBuildingComponent> storageLocations, List<EntityBuildingComponent> settlements, EntityAIBehaviourVillager builder, float radius, ActionTypeBuilding buildingType)
    {
        location = Vector3.zero;
        switch (buildingType)
        {
            case ActionTypeBuilding.AT_Farm:
                // If there are fertility totems, try to build the farms close to them
                foreach (EntityBuildingComponent totem in _buildings.GetFertilityTotem())
                {
                    // Each totem is tried in turn. A point is kept only if it is non-zero, the
                    // totem has a GonCatalystEffect and the point lies within 15 units of it;
                    // otherwise the search falls back to the builder's position.
                    location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(totem.transform.position, radius, buildingType, _player);
                    if (location != Vector3.zero && totem != null && totem.GetComponent<GonCatalystEffect>() && totem.oEntity.DistanceToPoint(location) < 15) { return; }
                }
                location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(builder.transform.position, radius, buildingType, _player);
                break;
            case ActionTypeBuilding.AT_GonTotem:
                // Totem placement ignores the builder and storage lists and looks only at farms.
                HandleTotemPosition(out location, radius, buildingType);
                break;
            default:
                // Every other building type uses the base class placement rules.
                base.HandleBuildingTypeChecks(out location, storageLocations, settlements, builder, radius, buildingType);
                break;
        }
    }
    /// <summary>
    /// Tries to place the building near cleared crystal patches that have no storage nearby, closest to the spawn point first
    /// </summary>
    protected override void HandleBuildingNearResource(out Vector3 location, List<EntityBuildingComponent> storageLocations, EntityAIBehaviourVillager builder, float radius, ActionTypeBuilding buildingType)
    {
        location = Vector3.zero;
        // Get cleared patches that no storage hut is near
        List<BaseEntity> patches = new List<BaseEntity>();
        foreach (EntityCrystalGatherComponent patch in ClearedCrystalPatches)
        {
            // Destroyed patches in ClearedCrystalPatches are skipped here but left in the list.
            if (patch == null) { continue; }
            bool storageNear = false;
            foreach (EntityBuildingComponent storage in storageLocations)
            {
                // A patch counts as served if any storage building is closer than the gather
                // limit.
                if (storage.DistanceToEntity(patch) < _settings.EconomySettings.MaxDistanceFromStorageToGather) { storageNear = true; break; }
            }
            if (storageNear) { continue; }
            patches.Add(patch.oEntity);
        }
        // Unserved patches are tried nearest to the player's spawn point first.
        patches = patches.OrderBy(x => Vector3.Distance(x.transform.position, _player.oSpawnpoint.transform.position)).ToList();
        foreach (BaseEntity patch in patches)
        {
            location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(patch.transform.position, radius, buildingType, _player);
            // The valid point found may drift away from the patch; if it lands beyond the gather
            // limit, it is discarded and the next patch is tried.
            if (patch.DistanceToPoint(location) > _settings.EconomySettings.MaxDistanceFromStorageToGather)
            {
                location = Vector3.zero;
                continue;
            }
            if (location != Vector3.zero) { return; }
        }
        // Only settlements get a fallback near the builder when no patch works; other types return
        // Vector3.zero, which callers treat as no location.
        if (buildingType == ActionTypeBuilding.AT_Settlement)
        {
            location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(builder.transform.position, radius, ActionTypeBuilding.AT_None, _player);
        }
    }
    /// <summary>
    /// Checks whether the farms have totems near them, and if not selects the totem position at the last such farm
    /// </summary>
    protected void HandleTotemPosition(out Vector3 location, float radius, ActionTypeBuilding buildingType)
    {
        location = Vector3.zero;
        foreach (EntityBuildingComponent farm in _buildings.GetFarms())
        {
            if (farm)
            {
                bool totemExists = false;
                foreach (EntityBuildingComponent totem in _buildings.GetFertilityTotem())
                {
                    if (totem && farm.DistanceToEntity(totem) < 15)
                    {
                        totemExists = true;
                        break;
                    }
                }
                if (!totemExists)
                {
                    // location is overwritten for every farm lacking a totem within 15 units, so
                    // the result belongs to the last such farm in list order. If every farm has a
                    // totem nearby, it stays Vector3.zero.
                    location = AIGeneralBuildLocations.Instance.GetNearestValidPoint(farm.transform.position, radius, ActionTypeBuilding.AT_None, _player);
                }
            }
        }
    }
    public override void ActionCreateBuilding(ActionTypeBuilding buildingType)
    {
        if (_units.GetVillagers().Count < _settings.EconomySettings.MinimumAmountOfVillagersAliveToBuild) { return; } // Wait until there are enough villagers to build
        if (_settings == null || _currentBuilders == null || _buildings == null) { return; }
        // An empty or already queued request also clears any reserved building type, so that type
        // is no longer held back.
        if (buildingType == ActionTypeBuilding.AT_None || IsAlreadyInQueueWithBuilder(buildingType)) { _settings.EconomySettings.ReservedBuildingType = ActionTypeBuilding.AT_None; return; }

        // Relocate buildings if they cannot be built
        foreach (EntityAIBehaviourVillager builder in _currentBuilders)
        {
            // TimeUntilBuildingClear is set when a build is queued below. Once that time passes, a
            // wisp builder cancels its queue item so the building can be placed again elsewhere.
            if (builder && builder.TimeUntilBuildingClear < Time.time)
            {
                EntityAiBehaviourWisp wisp = builder.GetComponent<EntityAiBehaviourWisp>();
                if (wisp) { wisp.CancelQueueItem(); continue; }
            }
        }

        EntityAIBehaviourVillager villager;
        // The builder is taken from idle villagers first, then food, berry and crystal workers,
        // always the first entry of each list.
        if (_idleVillagers.Count > 0) { villager = _idleVillagers[0]; }
        else if (_foodWorkers.Count > 0) { villager = _foodWorkers[0]; }
        else if (_berryWorkers.Count > 0) { villager = _berryWorkers[0]; }
        else if (_crystalWorkers.Count > 0) { villager = _crystalWorkers[0]; }
        else { return; }
        if (villager == null || villager.oEntity == null || !villager.oEntity.HasAbilityCollection) { return; }

        List<EntityBuildingComponent> storageLocations = new List<EntityBuildingComponent>();
        List<EntityBuildingComponent> settlements = _buildings.GetSettlements();
        storageLocations.AddRange(settlements);
        storageLocations.AddRange(_buildings.GetStorageHuts());
        // With no usable settlement the requested type is replaced, since storage must exist
        // first.
        if (settlements == null || settlements.Count < 1 || settlements[0] == null) { buildingType = ActionTypeBuilding.AT_Settlement; } // Build settlement if none exist

        // A gather hut request becomes a settlement when multiple settlements are allowed, the
        // limit is not reached, food is over 600, crystal over 400 and power over 200.
        if (buildingType == ActionTypeBuilding.AT_GatherHut // Build more settlements if food and crystal are abundant
            && _player.PlayerManager.GetSettings().EconomySettings.CanBuildMultipleSettlements && _player.PlayerManager.GetSettings().EconomySettings.MaxAmountOfSettlements > settlements.Count
            && _player.oPlayerResources.iCurrentFood > 600 && _player.oPlayerResources.iCurrentCrystal > 400 && _player.PowerHandler.PowerAmount > 200) { buildingType = ActionTypeBuilding.AT_Settlement; }
        if (buildingType == ActionTypeBuilding.AT_Settlement)
        {
            // These two checks can turn a settlement back into a gather hut: the settlement cap is
            // reached, or resources are low while villagers sit idle.
            if (_player.PlayerManager.GetSettings().EconomySettings.MaxAmountOfSettlements <= settlements.Count) { buildingType = ActionTypeBuilding.AT_GatherHut; } // Prevent the AI from building too many settlements if specified in the config
            if (_player.oPlayerResources.iCurrentFood < 500 && _player.oPlayerResources.iCurrentCrystal < 100 && _idleVillagers.Count > 0) { buildingType = ActionTypeBuilding.AT_GatherHut; }
        }

        EntityConstructionAbilityCollectionComponent buildingCollection = villager.oEntity.AbilityCollection;
        if (villager && buildingCollection)
        {
            foreach (BaseConstructionAbility construction in buildingCollection.aAbilityDescriptions)
            {
                if (construction.ActionTypeBuilding == buildingType)
                {
                    // The build is skipped only when both resources are short: food at most 80
                    // above its cost and crystal at most its cost. Example: a food cost of 100
                    // skips at 180 food or less if crystal is also not above its cost.
                    if (_player.oPlayerResources.iCurrentFood <= 80 + construction.ActualFoodCost(_player, buildingCollection.oEntity)
                        && _player.oPlayerResources.iCurrentCrystal <= construction.ActualCrystalCost(_player, buildingCollection.oEntity)) { return; }
                    if (!construction.CanStartConstruction(_player, villager.oEntity, out _))
                    {
                        // The blocked type is reserved and the loop moves on to any other ability
                        // with the same type.
                        _settings.EconomySettings.ReservedBuildingType = buildingType;
                        continue;
                    }
                    float radius = (construction as ConstructionAbility_Building).BuildingToConstruct.oEntity.CalculateRadius();
                    Vector3 location = Vector3.zero;
                    HandleBuildingTypeChecks(out location, storageLocations, settlements, villager, radius, buildingType);
                    // Vector3.zero from the placement helpers means no spot was found, and the
                    // whole request is dropped.
                    if (location == Vector3.zero) { return; }

                    _player.EndGameStatsManager.AddAction();
                    // The villager's earlier sequence is cleared so the new construction is its
                    // only task.
                    villager.AttackSequenceTargets.Clear();
                    buildingCollection.AddToConstructionQueue(construction, location, Quaternion.identity, true, 0, new EntityAIBehaviourVillager[] { villager }, true, -1f);
                    // The new sequence command points at the last entry of the construction queue
                    // after the add above.
                    villager.AttackSequenceTargets.Add(new EntityAiBehaviour.SequenceCommands()
                    {
                        QueueAbility = buildingCollection.aConstructionqueue[buildingCollection.aConstructionqueue.Count - 1]
                    });
                    // This sets the deadline checked at the top of this method for cancelling and
                    // relocating the building.
                    villager.TimeUntilBuildingClear = Time.time + _settings.EconomySettings.TimeToWaitUntilRelocatingBuilding;
                    _settings.EconomySettings.ReservedBuildingType = ActionTypeBuilding.AT_None;
                    // A placed building moves the build order on, as a queued unit or research does.
                    _settings.EconomySettings.PositionInList++;
                    // Only the first ability that is successfully queued is used per call.
                    break;
                }
            }
        }
    }
}
