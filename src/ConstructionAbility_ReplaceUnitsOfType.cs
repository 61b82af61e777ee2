/*
 * Upgrades all of a player's units of one type into a new unit prefab. On the server, a coroutine
 * records the research and retargets queued unit orders in the matching buildings. It then
 * replaces the units a few at a time. While online, it waits one network send interval between
 * batches so that spawns and removals spread over several sends. Clients retarget the same queued
 * orders and record the research but spawn nothing. The stat previews read from UnitToReplaceWith.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Construction_Ability_ReplaceUnitsOfType_", menuName = "Construction abilities/Replace Units Of Type", order = 1)]
public class ConstructionAbility_ReplaceUnitsOfType : BaseConstructionAbility
{
    [Header("Ability Specific Settings")]
    public UnitEntityType ReplaceType;
    /// <summary>
    /// Only buildings of this type have their queued orders retargeted.
    /// </summary>
    public BuildingEntityType BuildingToCheckConstruction;
    public BaseEntity UnitToReplaceWith;
    /// <summary>
    /// Ability written into queued orders that would have trained a ReplaceType unit.
    /// </summary>
    public BaseConstructionAbility ConstructionToReplaceWith;

    public ResearchContainer oResearchToComplete;
    public bool bResearchCompletionBlocksReuse = false;

    public bool bTransferHealthPercentage = true;

    /// <summary>
    /// Maximum number of units replaced before the coroutine waits for the next network send.
    /// </summary>
    private const int AMOUNT_OF_CHECKS_PER_SEND = 1;

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_Research;
    }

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
    /// The coroutine is started and the base result is returned right away, so units are still
    /// being replaced after this method returns.
    /// </summary>
    public override bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        LevelCoroutineHelper.BeginCoroutine(HandleSpawningOfUnitsOverTime(source, attachedEntity));
        return base.ServerEndConstruct(source, attachedEntity);
    }

    /// <summary>
    /// Online, each pass replaces at most one unit and then waits 1 / SendRate seconds. For
    /// example, with a SendRate of 20 and 5 units, the replacements are spread over about 0.05
    /// seconds each. Offline, the loop never yields, so all units are replaced in the same frame.
    /// </summary>
    private IEnumerator HandleSpawningOfUnitsOverTime(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        source.oResearchComponent.CompleteResearch(oResearchToComplete);

        HandleEntityConstructionSwap(source);

        // A first wait before taking the snapshot, so the queue changes above go out in their own
        // send interval.
        if(WarpartyPUNManager.IsCurrentlyOffline == false)
        {
            yield return new WaitForSecondsRealtime(1f / Photon.Pun.PhotonNetwork.SendRate);
        }

        bool completedReplace = false;
        // A snapshot of the player's units of ReplaceType, leaving out units already spawned from
        // the replacement prefab, so upgraded units are not upgraded again.
        List<BaseEntity> entitiesToReplace = LevelCollectionManager.Instance.GetPlayerEntities(source).Where(entity => entity != null && entity.oPrefabSource != UnitToReplaceWith && entity.UnitEntityType == ReplaceType).ToList();

        while(completedReplace == false)
        {
            int replaceEntitiesThisLoop = 0;
            BaseEntity currentEntity = null;
            while(entitiesToReplace.Count > 0)
            {
                if(replaceEntitiesThisLoop >= AMOUNT_OF_CHECKS_PER_SEND)
                {
                    break;
                }

                currentEntity = entitiesToReplace[0];

                // Units destroyed since the snapshot fail Unity's null check and are dropped
                // without counting against the batch limit.
                if (currentEntity == null)
                {
                    entitiesToReplace.RemoveAt(0);
                    continue;
                }

                // Dead units are skipped, and they also do not use up the batch limit.
                if (currentEntity.HasHealthComponent && currentEntity.HealthComponent.GetHealth() <= 0)
                {
                    entitiesToReplace.RemoveAt(0);
                    continue;
                }

                ReplaceUnit(currentEntity, source);
                entitiesToReplace.RemoveAt(0);
                ++replaceEntitiesThisLoop;
            }

            // The whole job ends when the snapshot is used up. Otherwise the next batch waits for
            // the next send.
            if (entitiesToReplace.Count <= 0)
            {
                completedReplace = true;
                continue;
            }

            if (WarpartyPUNManager.IsCurrentlyOffline == false)
            {
                yield return new WaitForSecondsRealtime(1f / Photon.Pun.PhotonNetwork.SendRate);
            }
        }

        yield break;
    }

    /// <summary>
    /// Only buildings of the chosen type with a non-empty queue are touched. A queued order for
    /// ReplaceType is retargeted only if the building's ability list holds an ability with the same
    /// UnitEntityType as this ability.
    /// </summary>
    private void HandleEntityConstructionSwap(WarpartyPlayer source)
    {
        var allBuildings = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityConstructionAbilityCollectionComponent>(source);
        for(int i = allBuildings.Count - 1; i >= 0; --i)
        {
            EntityBuildingComponent buildingComponent = allBuildings[i].oEntity.BuildingComponent;
            EntityConstructionAbilityCollectionComponent buildingConstructionAbility = allBuildings[i];

            if (allBuildings[i] && allBuildings[i].oEntity.HasBuildingComponent && buildingComponent.oEntity.BuildingEntityType == BuildingToCheckConstruction)
            {
                if (buildingConstructionAbility.aConstructionqueue.Count <= 0)
                {
                    continue;
                }

                var queueList = buildingConstructionAbility.aConstructionqueue;
                // Items are reassigned in place, so the queue keeps its length and order.
                for (int j = queueList.Count - 1; j >= 0; --j)
                {
                    if (queueList[j].oConstrucionAbilityTarget.UnitEntityType == ReplaceType)
                    {
                        foreach (BaseConstructionAbility ability in buildingConstructionAbility.aAbilityDescriptions)
                        {
                            if (ability.UnitEntityType == UnitEntityType)
                            {
                                queueList[j].oConstrucionAbilityTarget = ConstructionToReplaceWith;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Spawns the replacement at the old unit's position and rotation and copies its health
    /// fraction. It then hands over combat orders and removes the old unit.
    /// </summary>
    private void ReplaceUnit(BaseEntity toReplace, WarpartyPlayer source)
    {
        Debug.Log("Replacing " + toReplace.name);
        BaseEntity replacedEntity = Utility.CreateEntity<BaseEntity>(toReplace.gameObject.transform.position, toReplace.gameObject.transform.rotation, UnitToReplaceWith, source);

        if (bTransferHealthPercentage == true)
        {
            EntityHealthComponent newEntityHealth = replacedEntity.GetComponent<EntityHealthComponent>();
            EntityHealthComponent oldEntityHealth = toReplace.GetComponent<EntityHealthComponent>();

            newEntityHealth.SetHealth((oldEntityHealth.GetHealth() / oldEntityHealth.GetMaxHealth()) * newEntityHealth.GetMaxHealth());
        }

        // The old unit is flagged before cleanup, so the code that removes it can tell an upgrade
        // apart from a death.
        toReplace.GetUnitEntity().IsBeingUpgraded = true;
        BaseEntity actionTarget = toReplace.WarpartyBehaviour.GetActionTarget();
        // With exactly one queued attack target and a live action target, the new unit takes over
        // the target, last detected entity and attack state, then gets the action command again.
        // With several targets, the whole attack sequence is copied instead. With none, no combat
        // order is carried over.
        if (toReplace.WarpartyBehaviour.AttackSequenceTargets.Count == 1 && (bool)actionTarget)
        {
            replacedEntity.WarpartyBehaviour.SetActionTarget(toReplace.WarpartyBehaviour.GetActionTarget());
            replacedEntity.WarpartyBehaviour.SetLastDetectedEntity(toReplace.WarpartyBehaviour.GetLastDetectedEntity());
            replacedEntity.WarpartyBehaviour.SetAttackState(toReplace.WarpartyBehaviour.GetAttackState());
            replacedEntity.WarpartyBehaviour.HandleActionCommand(actionTarget);
        }
        else if(toReplace.WarpartyBehaviour.AttackSequenceTargets.Count > 0)
        {
            replacedEntity.WarpartyBehaviour.SetAttackSequence(toReplace.WarpartyBehaviour.GetAttackSequence());
        }

        // Cleanup runs last, after all state has been read from the old unit.
        toReplace.CleanupEntity(replacedEntity, true);
    }

    /// <summary>
    /// Applies the same queue retargeting as the server, but finds buildings through their health
    /// components and the entity's ability collection, skipping entities without either. No units
    /// are replaced here.
    /// </summary>
    public override bool ClientEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        var allBuildings = LevelCollectionManager.Instance.GetAllComponentsOwnedBy<EntityHealthComponent>(source);
        for (int i = allBuildings.Count - 1; i >= 0; --i)
        {
            EntityBuildingComponent buildingComponent = allBuildings[i].oEntity.BuildingComponent;
            EntityConstructionAbilityCollectionComponent buildingConstructionAbility = allBuildings[i].oEntity.AbilityCollection;
            if (buildingComponent != null && buildingConstructionAbility != null && buildingComponent.oEntity.BuildingEntityType == BuildingToCheckConstruction)
            {
                if (buildingConstructionAbility.aConstructionqueue.Count <= 0)
                {
                    continue;
                }

                var queueList = buildingConstructionAbility.aConstructionqueue;
                for (int j = queueList.Count - 1; j >= 0; --j)
                {
                    if(queueList[j].oConstrucionAbilityTarget.UnitEntityType == ReplaceType)
                    {
                        foreach(BaseConstructionAbility ability in buildingConstructionAbility.aAbilityDescriptions)
                        {
                            if(ability.UnitEntityType == UnitEntityType)
                            {
                                queueList[j].oConstrucionAbilityTarget = ConstructionToReplaceWith;
                                break;
                            }
                        }
                    }
                }
            }
        }

        source.oResearchComponent.CompleteResearch(oResearchToComplete);

        return true;
    }

    /// <summary>
    /// The stat previews below describe UnitToReplaceWith and return 0 when it lacks the component
    /// holding the stat.
    /// </summary>
    public override float ActualHealth()
    {
        if (!UnitToReplaceWith.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return UnitToReplaceWith.GetComponent<EntityHealthComponent>().MaxHealth;
    }

    public override float ActualArmor()
    {
        if (!UnitToReplaceWith.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return UnitToReplaceWith.GetComponent<EntityHealthComponent>().Armor;
    }

    public override float ActualDamage()
    {

        if (!UnitToReplaceWith.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return UnitToReplaceWith.GetComponent<EntityWeaponComponent>().fDamage;
    }

    public override float ActualArmorPen()
    {

        if (!UnitToReplaceWith.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return UnitToReplaceWith.GetComponent<EntityWeaponComponent>().fArmorPen;
    }

    public override float ActualAttackSpeed()
    {

        if (!UnitToReplaceWith.GetComponent<EntityWeaponComponent>())
        {
            return 0;
        }

        return UnitToReplaceWith.GetComponent<EntityWeaponComponent>().fSpeed;
    }

    public override float ActualRegenerationPerSecond()
    {
        if (!UnitToReplaceWith.GetComponent<EntityHealthComponent>())
        {
            return 0;
        }

        return UnitToReplaceWith.GetComponent<EntityHealthComponent>().HealthRegen;
    }

    /// <summary>
    /// Always 0: replacing units shows no extra population cost.
    /// </summary>
    public override int ActualPopulationCost()
    {
        return 0;
    }
}
