/*
 * Turns a finished upgrade into a tier swap for the player. ServerEndConstruct first hands the
 * research object to the player, then swaps every owned entity that matches the yard prefab's
 * building type for a new entity. Each new entity keeps the old one's health fraction,
 * construction queue and rally point. Workers' queued orders for the old building are then pointed
 * at AbilityToReplaceWith. Clients only record the research. Cost overrides apply the player's
 * research discount, and the stat previews read from bNextTier.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Construction_Ability_Replace", menuName = "Construction abilities/Replace", order = 1)]
public class ConstructionAbility_Replace : BaseConstructionAbility
{
    [Header("Ability Specific Settings")]

    public BaseEntity bNextTier;
    /// <summary>
    /// Prefab for entities whose name contains "ConstructionYard". Its BuildingEntityType also
    /// decides which owned entities get replaced at all, so if this is unset no entity is swapped.
    /// </summary>
    public BaseEntity ConstructionYardToReplaceWith;
    /// <summary>
    /// Ability written into worker queue items that targeted this ability's building type, so
    /// queued orders build the new tier.
    /// </summary>
    public ConstructionAbility_Building AbilityToReplaceWith;

    public ResearchContainer oResearchToComplete;
    /// <summary>
    /// Networked prefab whose upgrade components are given to the player. If unset,
    /// SpawnResearchElement does nothing at all.
    /// </summary>
    public GameObject ObjectToSpawnToExecuteResearch;
    /// <summary>
    /// When true, CanStartConstruction refuses this ability once its research is already completed.
    /// </summary>
    public bool bResearchCompletionBlocksReuse = false;

    /// <summary>
    /// When true, the new entity starts at the same fraction of its max health as the old one.
    /// </summary>
    public bool bTransferHealthPercentage = true;

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_Research;
    }

    /// <summary>
    /// The ability is refused only when a research is assigned, the block flag is set and the
    /// player already finished it. outShouldBeListed stays true in that case, so the entry can
    /// still be shown. Otherwise the base class decides and sets outShouldBeListed itself.
    /// </summary>
    public override bool CanStartConstruction(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed)
    {
        outShouldBeListed = true;

        if(oResearchToComplete && bResearchCompletionBlocksReuse && source.oResearchComponent.HasCompletedResearch(oResearchToComplete.sResearchID) == true)
        {
            return false;
        }

        return base.CanStartConstruction(source, attachedEntity, out outShouldBeListed);
    }



    /// <summary>
    /// Spawns the research object over the network, makes the player the owner of each supported
    /// upgrade component on it, then records the research and keeps the object in the player's
    /// upgrade list.
    /// </summary>
    public void SpawnResearchElement(WarpartyPlayer source)
    {
        if (ObjectToSpawnToExecuteResearch == null)
        {
            return;
        }

        // Spawned through the game's networking helper so other clients get the same object; the
        // second argument is passed as given.
        GameObject PUNobject = WarpartyPUNUtility.PUNInstantiate(ObjectToSpawnToExecuteResearch, 0);

        // Each component kind is looked up separately, and a prefab may carry several of one kind.
        // Each one found gets SetOwner; component types not listed here are left without an owner.
        foreach (IncreaseMaxAmountOfZombies zombieIncreaseComponent in PUNobject.GetComponents<IncreaseMaxAmountOfZombies>())
        {
            zombieIncreaseComponent.SetOwner(source);
        }

        foreach (BaseUpgrade upgradeComponent in PUNobject.GetComponents<BaseUpgrade>())
        {
            upgradeComponent.SetOwner(source);
        }

        foreach (GrantHealingAura healAuraUpgradeComponent in PUNobject.GetComponents<GrantHealingAura>())
        {
            healAuraUpgradeComponent.SetOwner(source);
        }
        foreach (GrantZombieOnDeathEffect zombieOnDeathUpgradeComponent in PUNobject.GetComponents<GrantZombieOnDeathEffect>())
        {
            zombieOnDeathUpgradeComponent.SetOwner(source);
        }
        foreach (GrantDamageAura damageComponent in PUNobject.GetComponents<GrantDamageAura>())
        {
            damageComponent.SetOwner(source);
        }
        foreach (GrantMoveAura moveComponent in PUNobject.GetComponents<GrantMoveAura>())
        {
            moveComponent.SetOwner(source);
        }
        foreach (ActivateStun moveComponent in PUNobject.GetComponents<ActivateStun>())
        {
            moveComponent.SetOwner(source);
        }

        // Runs only after the owners are set, and is skipped together with everything else when no
        // prefab is assigned.
        source.oResearchComponent.CompleteResearch(oResearchToComplete);
        source.GetComponent<PlayerUpgradeManagerComponent>().oPlayerUpgrades.Add(PUNobject);
    }

    /// <summary>
    /// Order matters here. The research object is spawned first, then entities are swapped, then
    /// worker queues are retargeted, and only then does the base class finish.
    /// </summary>
    public override bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        SpawnResearchElement(source);

        var entitiesOwned = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(source);
        // The walk runs from the end, so indices already passed stay valid if cleaning up an
        // entity shrinks this list.
        for(int i = entitiesOwned.Count-1; i >= 0; --i)
        {
            if(ConstructionYardToReplaceWith && entitiesOwned[i].oEntity.BuildingEntityType == ConstructionYardToReplaceWith.BuildingEntityType)
            {
                BaseEntity newEntity = null;

                // The name test picks between the two prefabs. Only a yard variant gets the old
                // construction timers, so a yard still being built keeps its progress.
                if (ConstructionYardToReplaceWith && entitiesOwned[i].name.Contains("ConstructionYard"))
                {
                    newEntity = Utility.CreateEntity<BaseEntity>(entitiesOwned[i].gameObject.transform.position, entitiesOwned[i].gameObject.transform.rotation, ConstructionYardToReplaceWith, source);
                    newEntity.RebuildableComponent.fConstructionTimer = entitiesOwned[i].oEntity.RebuildableComponent.fConstructionTimer;
                    newEntity.RebuildableComponent.fTimeTillConstruct = entitiesOwned[i].oEntity.RebuildableComponent.fTimeTillConstruct;
                }
                else
                {
                    newEntity = Utility.CreateEntity<BaseEntity>(entitiesOwned[i].gameObject.transform.position, entitiesOwned[i].gameObject.transform.rotation, bNextTier, source);
                }

                if (bTransferHealthPercentage == true)
                {
                    EntityHealthComponent newEntityHealth = newEntity.GetComponent<EntityHealthComponent>();
                    EntityHealthComponent oldEntityHealth = entitiesOwned[i].GetComponent<EntityHealthComponent>();

                    // Example: an old entity at 150 of 300 health is at half, so a new entity with
                    // 800 max health is set to 400.
                    newEntityHealth.SetHealth((oldEntityHealth.GetHealth() / oldEntityHealth.GetMaxHealth()) * newEntityHealth.GetMaxHealth());
                }

                if (entitiesOwned[i].oEntity.AbilityCollection != null)
                {
                    // Queue and rally data only move when both the old and new entities have an
                    // ability collection.
                    var constructionQueueItems = entitiesOwned[i].oEntity.AbilityCollection.aConstructionqueue;

                    if (constructionQueueItems != null && newEntity.AbilityCollection != null)
                    {
                        // The old queue is read from its last item to its first. Items that point
                        // at this replace ability are skipped, so the upgrade is not queued again
                        // on the new entity.
                        for (int j = constructionQueueItems.Count - 1; j >= 0; --j)
                        {
                            var abilityToConstruct = constructionQueueItems[j];
                            if (abilityToConstruct.oConstrucionAbilityTarget == this)
                            {
                                continue;
                            }
                            newEntity.AbilityCollection.AddToConstructionQueue(abilityToConstruct.oConstrucionAbilityTarget,
                                abilityToConstruct.vTargetLocation,
                                abilityToConstruct.vTargetRotation);
                        }

                        // The old queue is emptied before cleanup, so its items are no longer held
                        // by the entity being removed.
                        entitiesOwned[i].oEntity.AbilityCollection.aConstructionqueue.Clear();

                        // Only the first rally point is carried over: its target entity if it has
                        // one, otherwise its position.
                        if (entitiesOwned[i].oEntity.AbilityCollection.RallyPointPositionList[0].Target != null)
                        {
                            newEntity.AbilityCollection.SetFlagTarget(entitiesOwned[i].oEntity.AbilityCollection.RallyPointPositionList[0].Target);
                        }
                        else
                        {
                            newEntity.AbilityCollection.SetFlagLocation(entitiesOwned[i].oEntity.AbilityCollection.RallyPointPositionList[0].Position);
                        }
                    }
                }

                // The old entity is cleaned up with the new one passed along, after all its state
                // has been copied.
                entitiesOwned[i].CleanupEntity(newEntity);

                // Runs once for each replaced entity, on top of the call inside
                // SpawnResearchElement.
                source.oResearchComponent.CompleteResearch(oResearchToComplete);
            }
        }
        // Players of the Suzn faction have wisps as their builders, and all other factions have
        // villagers. The two branches do the same work on different component types.
        if(source.GetPlayerFactionType() == ChooseFactionType.FactionType_FactionSuzn)
        {
            List<EntityAiBehaviourWisp> entitiesOwnedwithConstruction = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAiBehaviourWisp>(source);
            for (int i = entitiesOwnedwithConstruction.Count-1; i >= 0; --i)
            {
                if (entitiesOwnedwithConstruction[i].oEntity.AbilityCollection.aConstructionqueue.Count > 0)
                {
                    List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem> constructionQueue = entitiesOwnedwithConstruction[i].oEntity.AbilityCollection.aConstructionqueue;
                    for (int j = constructionQueue.Count-1; j >= 0; --j)
                    {
                        // Compares against this replace ability's own BuildingEntityType, so only
                        // builder orders for the old tier are retargeted.
                        if (constructionQueue[j].oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType)
                        {
                            constructionQueue[j].oConstrucionAbilityTarget = AbilityToReplaceWith;
                        }
                    }

                    // The build queue display is refreshed only for the player who owns it or for
                    // a spectator watching.
                    if (source.isLocalPlayer || WarpartyPlayer.Local.viewType == HumanPlayer.ViewType.OBSERVER_SPECTATOR)
                    {
                        source.RefreshBuildQueueRender();
                    }
                }
            }
        }
        else
        {
            List<EntityAIBehaviourVillager> entitiesOwnedwithConstruction = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityAIBehaviourVillager>(source);
            for (int i = entitiesOwnedwithConstruction.Count-1; i >= 0; --i)
            {
                if(entitiesOwnedwithConstruction[i].oEntity.AbilityCollection.aConstructionqueue.Count > 0)
                {
                    List<EntityConstructionAbilityCollectionComponent.ConstructionQueueItem> constructionQueue = entitiesOwnedwithConstruction[i].oEntity.AbilityCollection.aConstructionqueue;
                    for(int j = constructionQueue.Count-1; j >= 0; --j)
                    {
                        if (constructionQueue[j].oConstrucionAbilityTarget.BuildingEntityType == BuildingEntityType)
                        {
                            constructionQueue[j].oConstrucionAbilityTarget = AbilityToReplaceWith;
                        }
                    }

                    if (source.isLocalPlayer || WarpartyPlayer.Local.viewType == HumanPlayer.ViewType.OBSERVER_SPECTATOR)
                    {
                        source.RefreshBuildQueueRender();
                    }
                }
            }
        }

        return base.ServerEndConstruct(source, attachedEntity);
    }

    /// <summary>
    /// Clients do not swap entities. They only record the research and report success without
    /// calling the base class.
    /// </summary>
    public override bool ClientEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        source.oResearchComponent.CompleteResearch(oResearchToComplete);

        return true;
    }


    /// <summary>
    /// The first player modifier whose research name matches this research scales the base cost.
    /// The cast to int drops the fraction: a base of 125 with a value of 0.75 gives 93.75, which
    /// becomes 93. With no match the base cost is used unchanged.
    /// </summary>
    public override int ActualCrystalCost(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        foreach (WarpartyPlayer.ResearchModifier sourceResearchModifier in source.ResearchIncreaseModifiers)
        {
            if (oResearchToComplete.sResearchID == sourceResearchModifier.ResearchName)
            {
                return (int)(base.ActualCrystalCost(source, attachedEntity) * sourceResearchModifier.CostReductionValue);
            }
        }

        return base.ActualCrystalCost(source, attachedEntity);
    }

    /// <summary>
    /// Uses the same first-match discount as the crystal cost, applied to the base food cost.
    /// </summary>
    public override int ActualFoodCost(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        foreach (WarpartyPlayer.ResearchModifier sourceResearchModifier in source.ResearchIncreaseModifiers)
        {
            if (oResearchToComplete.sResearchID == sourceResearchModifier.ResearchName)
            {
                return (int)(base.ActualFoodCost(source, attachedEntity) * sourceResearchModifier.CostReductionValue);
            }
        }

        return base.ActualFoodCost(source, attachedEntity);
    }

    /// <summary>
    /// Uses the same first-match discount, applied to the base power cost.
    /// </summary>
    public override int ActualPowerCost(WarpartyPlayer source)
    {
        foreach (WarpartyPlayer.ResearchModifier sourceResearchModifier in source.ResearchIncreaseModifiers)
        {
            if (oResearchToComplete.sResearchID == sourceResearchModifier.ResearchName)
            {
                return (int)(base.ActualPowerCost(source) * sourceResearchModifier.CostReductionValue);
            }
        }

        return base.ActualPowerCost(source);
    }

    /// <summary>
    /// The stat previews below show the next tier's values. Each returns 0 when bNextTier lacks the
    /// component that holds the stat.
    /// </summary>
    public override float ActualHealth()
    {
        if (!bNextTier.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return bNextTier.GetComponent<EntityHealthComponent>().MaxHealth;
    }

    public override float ActualArmor()
    {
        if (!bNextTier.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return bNextTier.GetComponent<EntityHealthComponent>().Armor;
    }

    public override float ActualDamage()
    {

        if (!bNextTier.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return bNextTier.GetComponent<EntityWeaponComponent>().fDamage;
    }

    public override float ActualArmorPen()
    {

        if (!bNextTier.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return bNextTier.GetComponent<EntityWeaponComponent>().fArmorPen;
    }

    public override float ActualAttackSpeed()
    {

        if (!bNextTier.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return bNextTier.GetComponent<EntityWeaponComponent>().fSpeed;
    }

    public override float ActualRegenerationPerSecond()
    {
        if(!bNextTier.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return bNextTier.GetComponent<EntityHealthComponent>().HealthRegen;
    }

    /// <summary>
    /// The population cost is taken from the unit component, so a building prefab without one shows
    /// 0.
    /// </summary>
    public override int ActualPopulationCost()
    {
        if(!bNextTier.GetComponent<Entity_Unit>())
        {
            return 0;
        }

        return bNextTier.GetComponent<Entity_Unit>().iUnitcost;
    }
}
