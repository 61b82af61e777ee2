/*
 * Defines a construction ability asset that trains a chieftain unit from the building it is
 * attached to. On the server, finishing construction spawns the chieftain near the attached
 * entity, sends it to that entity's rally points and completes the research tied to it. Because
 * that research is then complete, the start check refuses any further build. The stat getters read
 * values from the chieftain prefab's components and return 0 when a component is missing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Construction_Ability_Chieftain", menuName = "Construction abilities/Chieftain", order = 1)]
public class ConstructionAbility_Chieftain : BaseConstructionAbility
{
    [Header("Ability Specific Settings")]
    public Entity_Unit oChieftainToConstruct;
    public ResearchContainer oResearchToComplete;

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_UnitConstruction;
    }

    /// <summary>
    /// Does not call the base version, so the server skips the base entity-requirement check and
    /// the upgrade scoring. Success means only that an entity was created, with a random spawn
    /// point sized by the chieftain's radius and a random yaw of 0 to 360 degrees.
    /// </summary>
    public override bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        var newChief = Utility.CreateEntity<Entity_Unit>(
            attachedEntity.AbilityCollection.GetRandomSpawnLocation(oChieftainToConstruct.CalculateRadius()),
            Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f),
            oChieftainToConstruct, source, null, false, true
        );

        // Issues one waypoint command per rally point, in list order, so the chieftain follows the
        // same chain of rally points.
        foreach(var rallyPosition in attachedEntity.AbilityCollection.RallyPointPositionList)
        {
            newChief.AIBehaviour.HandleWayPointClickCommand(rallyPosition.Position, rallyPosition.Target, false, false, false, null);
        }

        source.oResearchComponent.CompleteResearch(oResearchToComplete);
        return newChief != null;
    }

    /// <summary>
    /// Completes the same research on the client, then returns the base entity-requirement result.
    /// </summary>
    public override bool ClientEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        source.oResearchComponent.CompleteResearch(oResearchToComplete);
        return base.ClientEndConstruct(source, attachedEntity);
    }

    public override bool CanStartConstruction(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed)
    {
        outShouldBeListed = true;
        // The tied research acts as a build-once marker. Once it is complete, the result is false
        // before any base checks run, and the can't-have-research delist flag decides whether the
        // button is hidden.
        if (source.oResearchComponent.HasCompletedResearch(oResearchToComplete.sResearchID)) //the research tied to this chieftain is already completed
        {
            if (bDelistOnCantHaveResearchIdentifiers)
                outShouldBeListed = false;
            return false;
        }
        return base.CanStartConstruction(source, attachedEntity, out outShouldBeListed);
    }

    public override float ActualHealth()
    {
        if (!oChieftainToConstruct.GetComponent<EntityHealthComponent>())
            return 0;
        return oChieftainToConstruct.GetComponent<EntityHealthComponent>().MaxHealth;
    }

    public override float ActualArmor()
    {
        if (!oChieftainToConstruct.GetComponent<EntityHealthComponent>())
            return 0;
        return oChieftainToConstruct.GetComponent<EntityHealthComponent>().Armor;
    }

    public override float ActualDamage()
    {
        if (!oChieftainToConstruct.GetComponent<EntityWeaponComponent>())
            return 0;
        return oChieftainToConstruct.GetComponent<EntityWeaponComponent>().fDamage;
    }

    public override float ActualArmorPen()
    {
        if (!oChieftainToConstruct.GetComponent<EntityWeaponComponent>())
            return 0;
        return oChieftainToConstruct.GetComponent<EntityWeaponComponent>().fArmorPen;
    }

    public override float ActualAttackSpeed()
    {
        var unit = oChieftainToConstruct.GetComponent<Entity_Unit>();
        if (!unit)
            return 0;

        var ui = oChieftainToConstruct.GetComponent<EntityUIComponent>();
        if (!ui)
            return 0;

        // Attack speed comes from a data table keyed by faction and name code, not from the weapon
        // component.
        return Data.UnitAttackSpeedStats.GetUnitAttackSpeed(unit.FactionType, ui.nameLanguageCode);
    }

    public override float ActualRegenerationPerSecond()
    {
        if (!oChieftainToConstruct.GetComponent<EntityHealthComponent>())
            return 0;
        return oChieftainToConstruct.GetComponent<EntityHealthComponent>().HealthRegen;
    }
    /// <summary>
    /// Population cost is the prefab's iUnitcost, not iPopulationRequirement.
    /// </summary>
    public override int ActualPopulationCost()
    {
        if (!oChieftainToConstruct.GetComponent<Entity_Unit>())
            return 0;
        return oChieftainToConstruct.GetComponent<Entity_Unit>().iUnitcost;
    }
}
