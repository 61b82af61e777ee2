/*
 * A plain research ability: finishing it on either the server or a client only records the
 * research for the player. Both end methods report success without calling the base class, and
 * whether it can start is left to the base class.
 */
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(fileName = "Construction_Ability_Research", menuName = "Construction abilities/Research", order = 1)]
public class ConstructionAbility_Research : BaseConstructionAbility
{
    [Header("Ability Specific Settings")]

    public ResearchContainer oResearchToComplete;

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_Research;
    }

    public override bool CanStartConstruction(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed)
    {
        return base.CanStartConstruction(source, attachedEntity, out outShouldBeListed);
    }

    /// <summary>
    /// The result is the same on server and client, so each side's research state is updated
    /// independently.
    /// </summary>
    public override bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        source.oResearchComponent.CompleteResearch(oResearchToComplete);

        return true;
    }

    public override bool ClientEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        source.oResearchComponent.CompleteResearch(oResearchToComplete);

        return true;
    }
}
