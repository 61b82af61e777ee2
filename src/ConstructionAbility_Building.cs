using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Construction_Ability_Building", menuName = "Construction abilities/Building", order = 1)]
public class ConstructionAbility_Building : BaseConstructionAbility
{
    [Header("Ability Specific Settings")]
    public int MaxAmountOfBuildings;

    public int AmountOfBuildingsUntilCostIncrease;
    public int FoodCostIncreasePerBuildingAboveCap;
    public int CrystalCostIncreasePerBuildingAboveCap;
    public bool IncreasesCostPerBuilding;

    public int MaxAmountPerSettlement;

    public EntityBuildingComponent BuildingToConstruct;
    public bool BuildingIsUnique = false;

    /// <summary>
    /// Only the first matching boost counts; boosts are not stacked. The value multiplies the time,
    /// so 0.8 on 50 s gives 40 s.
    /// </summary>
    public override float GetActualConstructionTime(WarpartyPlayer source)
    {
        // uses the first efficiency boost matching this building type, otherwise the player's general building efficiency
        
        foreach (var mod in source.ProductionEfficiencyBoostList)
        {
            if (Utility.CompareSourceToBitmask(mod.BuildingType, this.BuildingEntityType))
                return fConstructionTime * mod.Efficiency;
        }

        return fConstructionTime * source.BuildingEfficiency;
    }

    public override bool CanStartConstruction(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed) //this is simply more customizeable version of parent function; returns true if player can make use of the component
    {
        outShouldBeListed = true;

        if (source.bGodmode || (GameState.campaignMode && IsCampaignForceEnabled)) //if player have no other limitations
        {
            return true;
        }

        var entityList = LevelCollectionManager.Instance.GetPlayerEntities(source); //list of entities owned by the player

        if (BuildingIsUnique) //if building is unique for the player
        {
            // Names are compared only when the player already owns an entity of the target
            // building type. A matching name blocks and delists.
            foreach (var currentEntity in entityList)
            {
                if (currentEntity.BuildingEntityType != BuildingToConstruct.oEntity.BuildingEntityType) //if the entity is not what is assigned in the building's component
                    continue;

                var buildingComponent = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(source); //check through all buildings player have in their list
                foreach(var ownedWall in buildingComponent)
                {
                    if (ownedWall.oEntity.UIComponent.nameLanguageCode == sName) //if they have a building that has the same base name
                    {
                        outShouldBeListed = false; //pretend not to be found
                        return false;
                    }
                }

                break;
            }
        }

        // The base result is kept, but the cap checks below return false on their own and leave
        // outShouldBeListed as the base set it.
        bool canStartConstruction = base.CanStartConstruction(source, attachedEntity, out outShouldBeListed); //check for parent conditions, such as resources, power, required entities and research

        // Owned buildings and queued builds both count toward the cap, with each queue item
        // counted once. With a cap of 3, two owned plus one queued already blocks.
        if (MaxAmountOfBuildings > 0) //building cap
        {
            var currentAmountOfBuildings = 0; //temporary counter
            var uniqueConstructionQueueItemsList = new List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem>();

            foreach (var currentEntity in entityList)
            {
                if (currentEntity.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType)
                {
                    currentAmountOfBuildings++; //up the counter

                    if (currentAmountOfBuildings >= MaxAmountOfBuildings) //being greater than allowed amount
                    {
                        return false; //do not proceed further
                    }
                }

                // Only villagers' queues are searched for pending builds of this type.
                if (currentEntity.UnitEntityType == UnitEntityType.ET_Villager) //check in constructions being made currently
                {
                    if (currentEntity.AbilityCollection.aConstructionqueue.Count > 0)
                    {
                        foreach (var constructionQueueItem in currentEntity.AbilityCollection.aConstructionqueue)
                        {
                            if (uniqueConstructionQueueItemsList.Contains(constructionQueueItem))
                                continue;

                            if (constructionQueueItem.oConstrucionAbilityTarget.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType)
                            {
                                uniqueConstructionQueueItemsList.Add(constructionQueueItem);
                                currentAmountOfBuildings++; //up the counter

                                if (currentAmountOfBuildings >= MaxAmountOfBuildings) //being greater than allowed amount
                                {
                                    return false; //do not proceed further
                                }
                            }
                        }
                    }
                }
            }
            
            if (MaxAmountOfBuildings <= currentAmountOfBuildings) //being greater than allowed amount
            {
                return false;
            }
        }

        if (MaxAmountPerSettlement > 0)
        {
            List<BaseEntity> listOfBuildings = entityList.FindAll(e => e.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType); // number of that type of building

            // The allowance is the player's highest settlement count times the per-settlement
            // limit. With 0 settlements every build is blocked; with 2 settlements and a limit of
            // 3, six copies block.
            if((source.oPopManager.HighestAmountOfSettlements * MaxAmountPerSettlement) <= listOfBuildings.Count)  //is there space for that type of building per settlement
            {
                return false;
            }
        }

        return canStartConstruction; //if all other criteria met
    }

    /// <summary>
    /// Lighter recheck used while a build is in progress. Unlike the start check, it does not count
    /// queued builds toward the cap and does not look at resources, power or entities.
    /// </summary>
    public bool CanStillConstruct(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed) //the very same function, but by skipping some checks it avoids double conditioning
    {
        outShouldBeListed = true;

        bool canStillConstruct = true;

        if (source.bGodmode || (GameState.campaignMode && IsCampaignForceEnabled)) //if player have no other limitations
        {
            return true;
        }

        // The population room check repeats further down. Both run before the null guard, so a
        // null source gets past both of them.
        if (source != null && !source.oPopManager.HasRoomInPopulation(BuildingToConstruct.PopulationCost)) //if the building's population cost won't fit
        {
            return false;
        }

        var entityList = LevelCollectionManager.Instance.GetPlayerEntities(source); //list of entities owned by the player

        if (BuildingIsUnique && entityList.Any(e => e.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType)) //if building is unique for the player
        {
            var buildingComponent = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityBuildingComponent>(source); //check through all buildings player have in their list
            foreach (var ownedWall in buildingComponent)
            {
                if (ownedWall.oEntity.UIComponent.nameLanguageCode == sName) //if they have a building that has the same base name
                {
                    outShouldBeListed = false; //pretend not to be found
                    return false;
                }
            }
        }

        if (!source || !attachedEntity)
            return false;

        if (aCantHaveResearchIdentifiers.Count > 0) //if the component requires a research that player SHOULD NOT have
        {
            foreach (var researchContainer in aCantHaveResearchIdentifiers)
            {
                if (source.oResearchComponent.HasCompletedResearch(researchContainer.sResearchID))
                {
                    if (bDelistOnCantHaveResearchIdentifiers)
                        outShouldBeListed = false;

                    return false;
                }
            }
        }

        var completedResearchCount = 0; //count of required research the player has completed

        if (aMustHaveResearchIdentifiers.Count > 0) //check whether player has all the required research
        {
            foreach (var researchContainer in aMustHaveResearchIdentifiers)
                if (source.oResearchComponent.HasCompletedResearch(researchContainer.sResearchID))
                    completedResearchCount++;
            if (aMustHaveResearchIdentifiers.Count > completedResearchCount)
            {
                if (bDelistOnMustHaveResearchIdentifiers)
                    outShouldBeListed = false;

                return false; //if it hadn't encountered all the required research
            }
        }

        if (source != null && !source.oPopManager.HasRoomInPopulation(BuildingToConstruct.PopulationCost))
        {
            return false;
        }

        if (MaxAmountOfBuildings > 0) //building cap
        {
            List<BaseEntity> listOfBuildings = entityList.FindAll(e => e.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType);

            if (MaxAmountOfBuildings <= listOfBuildings.Count)  //compare between current buildings owned and maximum allowed ones
            {
                return false;
            }
        }

        if (MaxAmountPerSettlement > 0)
        {
            List<BaseEntity> listOfBuildings = LevelCollectionManager.Instance.GetPlayerEntities(source).FindAll(e => e.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType); // number of that type of building

            if ((source.oPopManager.HighestAmountOfSettlements * MaxAmountPerSettlement) <= listOfBuildings.Count)  //is there space for that type of building per settlement
            {
                return false;
            }
        }

        return canStillConstruct; //if all other criterias have been met
    }

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_BuildingConstruction;
    }

    public override int ActualFoodCost(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        int cost = base.ActualFoodCost(source, attachedEntity); //base cost

        if (!IncreasesCostPerBuilding)
            return cost; //no per-building increase

        int totalBuildings = 0; //temporary holder
        var uniqueConstructionQueueItemsList = new List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem>();
        var entityList = LevelCollectionManager.Instance.GetPlayerEntities(source); //list of entities

        foreach (var currentEntity in entityList)
        {
            if (currentEntity.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType) //if there's a building with same type
                totalBuildings++;

            if (currentEntity.UnitEntityType == UnitEntityType.ET_Villager) //check in constructions being made currently
            {
                if (currentEntity.AbilityCollection.aConstructionqueue.Count > 0)
                {
                    foreach (var constructionQueueItem in currentEntity.AbilityCollection.aConstructionqueue)
                    {
                        if (uniqueConstructionQueueItemsList.Contains(constructionQueueItem))
                            continue;

                        if (constructionQueueItem.oConstrucionAbilityTarget.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType)
                        {
                            uniqueConstructionQueueItemsList.Add(constructionQueueItem);
                            totalBuildings++; //up the counter
                        }
                    }
                }
            }
        }

        // The surcharge applies to every copy past the threshold, counting the new one. Example:
        // threshold 3, 4 owned or queued, increase 10: 10 × max(0, 4+1−3) = 20 is added to the
        // reduced cost.
        return cost + FoodCostIncreasePerBuildingAboveCap * Mathf.Max(0, totalBuildings + 1 - AmountOfBuildingsUntilCostIncrease); //add the increase for each building above the cap
    }

    public override int ActualCrystalCost(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        int cost = base.ActualCrystalCost(source, attachedEntity);

        if (!IncreasesCostPerBuilding)
            return cost; //no per-building increase

        int totalBuildings = 0; //temporary holder
        var uniqueConstructionQueueItemsList = new List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem>();
        var entityList = LevelCollectionManager.Instance.GetPlayerEntities(source); //list of entities

        foreach (var currentEntity in entityList)
        {
            if (currentEntity.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType) //if there's a building with same type
                totalBuildings++;

            if (currentEntity.UnitEntityType == UnitEntityType.ET_Villager) //check in constructions being made currently
            {
                if (currentEntity.AbilityCollection.aConstructionqueue.Count > 0)
                {
                    foreach (var constructionQueueItem in currentEntity.AbilityCollection.aConstructionqueue)
                    {
                        if (uniqueConstructionQueueItemsList.Contains(constructionQueueItem))
                            continue;

                        if (constructionQueueItem.oConstrucionAbilityTarget.BuildingEntityType == BuildingToConstruct.oEntity.BuildingEntityType)
                        {
                            uniqueConstructionQueueItemsList.Add(constructionQueueItem);
                            totalBuildings++; //up the counter
                        }
                    }
                }
            }
        }

        // Same rule as the food surcharge, using the crystal increase per building.
        return cost + CrystalCostIncreasePerBuildingAboveCap * Mathf.Max(0, totalBuildings + 1 - AmountOfBuildingsUntilCostIncrease); //add the increase for each building above the cap
    }

    public override float ActualHealth()
    {
        // Stats are read from the rebuildable component's target building, not from
        // BuildingToConstruct itself.
        if (!BuildingToConstruct.GetComponent<EntityRebuildableComponent>().oBuildingToConstruct.GetComponent<EntityHealthComponent>())
            return 0;
        return BuildingToConstruct.GetComponent<EntityRebuildableComponent>().oBuildingToConstruct.GetComponent<EntityHealthComponent>().MaxHealth;
    }
    public override float ActualArmor()
    {
        if (!BuildingToConstruct.GetComponent<EntityRebuildableComponent>().oBuildingToConstruct.GetComponent<EntityHealthComponent>())
            return 0;
        return BuildingToConstruct.GetComponent<EntityRebuildableComponent>().oBuildingToConstruct.GetComponent<EntityHealthComponent>().Armor;
    }

    public override int ActualPopulationCost()
    {
        if (!BuildingToConstruct || !BuildingToConstruct.GetComponent<EntityBuildingComponent>())
            return 0;
        return BuildingToConstruct.GetComponent<EntityBuildingComponent>().PopulationCost;
    }
}
