/*
 * Construction ability that spawns a unit from a prefab next to the attached building and reports
 * that prefab's stats for display. On the server it checks population room, creates the unit at a
 * random spawn point sized by the unit's radius, turns it toward the first rally point, sets its
 * AI state and queues the rally points as commands. The stat getters lazily cache components found
 * on the prefab in the private fields, and return 0 when the prefab or the needed component is
 * missing.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "Construction_Ability_Unit", menuName = "Construction abilities/Unit", order = 1)]
public class ConstructionAbility_Unit : BaseConstructionAbility
{
    [Header("Ability Specific Settings")]
    public Entity_Unit oUnitToConstruct;

    public int DifficultyValue = 1;

    /// <summary>
    /// Components of oUnitToConstruct, filled on the first stat query and shared by the getters;
    /// once set, they are not refreshed if oUnitToConstruct is reassigned.
    /// </summary>
    private EntityHealthComponent _healthComponent;
    private EntityWeaponComponent _weaponComponent;
    private Entity_Unit _unitComponent;
    private EntityUIComponent _uiComponent;
    

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_UnitConstruction;
    }

    public override float GetActualConstructionTime(WarpartyPlayer source)
    {
        // Only the first boost whose unit type matches this ability's bitmask applies, e.g. a 20 s
        // build with efficiency 0.75 takes 15 s.
        foreach (WarpartyPlayer.ProductionEfficiencyBoost boost in source.ProductionEfficiencyBoostList)
        {
            if (Utility.CompareSourceToBitmask(boost.UnitType, UnitEntityType))
            {
                return fConstructionTime * boost.Efficiency;
            }
        }
        return fConstructionTime;
    }
    public override bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        // With a null source the population check is skipped and the unit is still created.
        if(source != null)
        {
            // Room is checked against the prefab's population cost, and nothing is spawned when it
            // does not fit.
            if(!source.oPopManager.HasRoomInPopulation(oUnitToConstruct.iUnitcost))
            {
                return false;
            }
        }


        Entity_Unit unitToCreated = Utility.CreateEntity<Entity_Unit>(attachedEntity.AbilityCollection.GetRandomSpawnLocation(oUnitToConstruct.CalculateRadius()),
            Quaternion.identity, oUnitToConstruct, source, attachedEntity, false, true);

        // Assumes the attached entity has at least one rally point, since index 0 is read here and
        // again below.
        unitToCreated.transform.LookAt(attachedEntity.AbilityCollection.RallyPointPositionList[0].Position);

        if (unitToCreated.HasAIBehaviour)
        {
            // Villagers go to working when the first rally target is allied, to attacking when it
            // is not, keep their state when there is no target, and always stand ground; other
            // units take the building's attack state.
            if (unitToCreated.UnitEntityType == global::UnitEntityType.ET_Villager)
            {
                var target = attachedEntity.AbilityCollection.RallyPointPositionList[0].Target;
                if (target != null)
                {
                    if (target.IsAllied(unitToCreated))
                    {
                        unitToCreated.GetComponent<EntityAIBehaviourVillager>().SetCurrentVillagerState(EntityAIBehaviourVillager.VillagerState.VS_Working);
                    }
                    else
                    {
                        unitToCreated.GetComponent<EntityAIBehaviourVillager>().SetCurrentVillagerState(EntityAIBehaviourVillager.VillagerState.VS_Attacking);
                    }
                }
                unitToCreated.AIBehaviour.SetAttackState(EntityAiBehaviour.UnitAttackState.StandGround);
            }
            else
            {
                unitToCreated.AIBehaviour.SetAttackState(attachedEntity.AbilityCollection.UnitAttackState);
            }

            // The whole rally point list is queued, so the unit walks the points in order after
            // spawning.
            unitToCreated.AIBehaviour.AddDelayedCommand(attachedEntity.AbilityCollection.RallyPointPositionList);
        }
        return unitToCreated != null;
    }

    public override float ActualHealth()
    {
        if (oUnitToConstruct != null && _healthComponent == null)
        {
            _healthComponent = oUnitToConstruct.GetComponent<EntityHealthComponent>();
        }

        if (_healthComponent == null)
        {
            return 0;
        }
        return _healthComponent.MaxHealth;
    }
    public override float ActualArmor()
    {
        if (oUnitToConstruct != null && _healthComponent == null)
        {
            _healthComponent = oUnitToConstruct.GetComponent<EntityHealthComponent>();
        }

        if (_healthComponent == null)
        {
            return 0;
        }
        return _healthComponent.Armor;
    }
    public override float ActualDamage()
    {
        if (oUnitToConstruct != null && _weaponComponent == null)
        {
            _weaponComponent = oUnitToConstruct.GetComponent<EntityWeaponComponent>();
        }

        if (_weaponComponent == null)
        {
            return 0;
        }
        return _weaponComponent.fDamage;
    }
    public override float ActualArmorPen()
    {
        if (oUnitToConstruct != null && _weaponComponent == null)
        {
            _weaponComponent = oUnitToConstruct.GetComponent<EntityWeaponComponent>();
        }

        if (_weaponComponent == null)
        {
            return 0;
        }
        // Returns 0 when the prefab has no weapon component; otherwise the value comes from the
        // unit itself.
        return oUnitToConstruct.fArmorPen;
    }
    public override float ActualAttackSpeed()
    {
        if (oUnitToConstruct != null && _unitComponent == null)
        {
            _unitComponent = oUnitToConstruct.GetComponent<Entity_Unit>();
        }
    
        if (_unitComponent == null)
        {
            return 0;
        }

        if (oUnitToConstruct != null && _uiComponent == null)
        {
            _uiComponent = oUnitToConstruct.GetComponent<EntityUIComponent>();
        }


        // Attack speed is taken from a shared table keyed by the unit's faction and name code, not
        // from the weapon component.
        return Data.UnitAttackSpeedStats.GetUnitAttackSpeed(_unitComponent.FactionType, _uiComponent.nameLanguageCode);
    }
    public override float ActualRegenerationPerSecond()
    {
        if (oUnitToConstruct != null && _healthComponent == null)
        {
            _healthComponent = oUnitToConstruct.GetComponent<EntityHealthComponent>();
        }

        if (_healthComponent == null)
        {
            return 0;
        }
        return _healthComponent.HealthRegen;
    }
    public override int ActualPopulationCost()
    {
        if (oUnitToConstruct != null && _unitComponent == null)
        {
            _unitComponent = oUnitToConstruct.GetComponent<Entity_Unit>();
        }

        if (_unitComponent == null)
        {
            return 0;
        }
        // Same value that ServerEndConstruct checks against population room.
        return _unitComponent.iUnitcost;
    }
}
