/*
 * Swaps every owned building of one type for a new prefab once the ability finishes on the server.
 * Buildings that can be rebuilt get the construction variant and keep their build timers. All
 * buildings can keep their health fraction. Afterwards, every queued builder order for the old
 * type is removed, and the research is recorded. Clients only record the research, and the stat
 * previews read from BuildingToReplaceWith.
 */
using DG.Tweening;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Construction_Ability_ReplaceBuildingOfType_", menuName = "Construction abilities/Replace Building Of Type", order = 1)]
public class ConstructionAbility_ReplaceBuildingOfType : BaseConstructionAbility
{
    [Header("Ability Specific Settings")]
    public BuildingEntityType ReplaceType;

    /// <summary>
    /// Prefab for matched entities that have no EntityRebuildableComponent; the stat previews also
    /// read from it.
    /// </summary>
    public BaseEntity BuildingToReplaceWith;
    /// <summary>
    /// Prefab for matched entities that have an EntityRebuildableComponent, so rebuildable
    /// buildings stay rebuildable.
    /// </summary>
    public BaseEntity ConstructionBuildingToReplaceWith;

    public ResearchContainer oResearchToComplete;
    public bool bResearchCompletionBlocksReuse = false;

    public bool bTransferHealthPercentage = true;

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_Research;
    }

    /// <summary>
    /// The same gate as the tier swap: the ability is refused only if a research is set, the block
    /// flag is on and the research is done. Otherwise the base class decides.
    /// </summary>
    public override bool CanStartConstruction(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed)
    {
        outShouldBeListed = true;

        if (oResearchToComplete && bResearchCompletionBlocksReuse && source.oResearchComponent.HasCompletedResearch(oResearchToComplete.sResearchID) == true)
        {
            return false;
        }

        return base.CanStartConstruction(source, attachedEntity, out outShouldBeListed);
    }

    /// <summary>
    /// Entities are swapped first, then builder queues are pruned, then the research is recorded,
    /// and finally the base class runs.
    /// </summary>
    public override bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        var entitiesOwned = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(source);
        // The walk runs from the end, so earlier indices stay valid if cleanup removes entries
        // from this list.
        for (int i = entitiesOwned.Count - 1; i >= 0; --i)
        {
            if (entitiesOwned[i].oEntity.BuildingEntityType == ReplaceType)
            {
                BaseEntity newEntity = null;
                // Checked once on the old entity. It decides both which prefab is spawned and
                // whether build timers are copied.
                bool isRebuildableBuilding = entitiesOwned[i].GetComponent<EntityRebuildableComponent>() != null;

                if(isRebuildableBuilding == false)
                {
                    newEntity = Utility.CreateEntity<BaseEntity>(entitiesOwned[i].gameObject.transform.position, entitiesOwned[i].gameObject.transform.rotation, BuildingToReplaceWith, source);
                }
                else
                {
                    newEntity = Utility.CreateEntity<BaseEntity>(entitiesOwned[i].gameObject.transform.position, entitiesOwned[i].gameObject.transform.rotation, ConstructionBuildingToReplaceWith, source);
                }

                if (isRebuildableBuilding)
                {
                    var newEntityHealthRebuild = newEntity.GetComponent<EntityRebuildableComponent>();
                    var oldEntityHealthRebuild = entitiesOwned[i].GetComponent<EntityRebuildableComponent>();

                    // Copying both timers lets a building that was partway through construction
                    // resume at the same point on the new prefab.
                    newEntityHealthRebuild.fTimeTillConstruct = oldEntityHealthRebuild.fTimeTillConstruct;
                    newEntityHealthRebuild.fConstructionTimer = oldEntityHealthRebuild.fConstructionTimer;
                }

                if (bTransferHealthPercentage == true)
                {
                    EntityHealthComponent newEntityHealth = newEntity.GetComponent<EntityHealthComponent>();
                    EntityHealthComponent oldEntityHealth = entitiesOwned[i].GetComponent<EntityHealthComponent>();

                    // Example: an old building at 60 of 240 health is at a quarter, so a new one
                    // with 1000 max health is set to 250.
                    newEntityHealth.SetHealth((oldEntityHealth.GetHealth() / oldEntityHealth.GetMaxHealth()) * newEntityHealth.GetMaxHealth());
                }

                entitiesOwned[i].CleanupEntity(newEntity);
            }
        }

        // Suzn builders are wisps, and other factions use villagers. Each branch removes queued
        // orders whose target building type is ReplaceType.
        if (source.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn)
        {
            foreach (EntityAiBehaviourWisp entitiesOwnedwithConstruction in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAiBehaviourWisp>(source))
            {
                // The queue is walked from the end, so removing item i does not shift the items
                // still to be visited.
                for (int i = entitiesOwnedwithConstruction.oEntity.AbilityCollection.aConstructionqueue.Count - 1; i >= 0; --i)
                {
                    var constructionQueueItem = entitiesOwnedwithConstruction.oEntity.AbilityCollection.aConstructionqueue[i];
                    if (constructionQueueItem.oConstrucionAbilityTarget.BuildingEntityType == ReplaceType)
                    {
                        entitiesOwnedwithConstruction.oEntity.AbilityCollection.RemoveFromConstructionQueue(i, true);
                    }
                }
            }
        }
        else
        {
            foreach (EntityAIBehaviourVillager entitiesOwnedwithConstruction in LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(source))
            {
                for (int i = entitiesOwnedwithConstruction.oEntity.AbilityCollection.aConstructionqueue.Count - 1; i >= 0; --i)
                {
                    var constructionQueueItem = entitiesOwnedwithConstruction.oEntity.AbilityCollection.aConstructionqueue[i];
                    if (constructionQueueItem.oConstrucionAbilityTarget.BuildingEntityType == ReplaceType)
                    {
                        entitiesOwnedwithConstruction.oEntity.AbilityCollection.RemoveFromConstructionQueue(i, true);
                    }
                }
            }
        }

        // Recorded once, after all swaps and removals.
        source.oResearchComponent.CompleteResearch(oResearchToComplete);

        return base.ServerEndConstruct(source, attachedEntity);
    }

    /// <summary>
    /// Clients only record the research and report success without calling the base class.
    /// </summary>
    public override bool ClientEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        source.oResearchComponent.CompleteResearch(oResearchToComplete);

        return true;
    }

    /// <summary>
    /// The stat previews below describe BuildingToReplaceWith. Each returns 0 if that prefab lacks
    /// the component holding the stat.
    /// </summary>
    public override float ActualHealth()
    {
        if (!BuildingToReplaceWith.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return BuildingToReplaceWith.GetComponent<EntityHealthComponent>().MaxHealth;
    }

    public override float ActualArmor()
    {
        if (!BuildingToReplaceWith.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return BuildingToReplaceWith.GetComponent<EntityHealthComponent>().Armor;
    }

    public override float ActualDamage()
    {

        if (!BuildingToReplaceWith.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return BuildingToReplaceWith.GetComponent<EntityWeaponComponent>().fDamage;
    }

    public override float ActualArmorPen()
    {

        if (!BuildingToReplaceWith.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return BuildingToReplaceWith.GetComponent<EntityWeaponComponent>().fArmorPen;
    }

    public override float ActualAttackSpeed()
    {

        if (!BuildingToReplaceWith.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return BuildingToReplaceWith.GetComponent<EntityWeaponComponent>().fSpeed;
    }

    public override float ActualRegenerationPerSecond()
    {
        if (!BuildingToReplaceWith.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return BuildingToReplaceWith.GetComponent<EntityHealthComponent>().HealthRegen;
    }

    /// <summary>
    /// The population cost comes from the building component here, not from a unit component.
    /// </summary>
    public override int ActualPopulationCost()
    {
        if (!BuildingToReplaceWith.GetComponent<EntityBuildingComponent>())
        {
            return 0; 
        }

        return BuildingToReplaceWith.GetComponent<EntityBuildingComponent>().PopulationCost;
    }
}
