using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "Construction_Ability_Upgrade_", menuName = "Construction abilities/Upgrade", order = 1)]
public class ConstructionAbility_Upgrade : BaseConstructionAbility
{
    [Header("Ability Specific Settings")]
    public ResearchContainer oResearchToComplete;
    public GameObject ObjectToSpawnToExecuteResearch;

    public override PlayerConstructionAbilityManagerComponent.AbilityType GetAbilityType()
    {
        return PlayerConstructionAbilityManagerComponent.AbilityType.AT_Upgrade;
    }

    public override bool CanStartConstruction(WarpartyPlayer source, BaseEntity attachedEntity, out bool outShouldBeListed)
    {
        return base.CanStartConstruction(source, attachedEntity, out outShouldBeListed);
    }

    public override bool ServerEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        GameObject spawned = WarpartyPUNUtility.PUNInstantiate(ObjectToSpawnToExecuteResearch);
#if !ALPHABUILD
        foreach (var WorkerIncreaseScript in spawned.GetComponents<IncreaseMaxAmountOfZombies>())
        {
            WorkerIncreaseScript.SetOwner(source);
        }

        foreach (var ObjectResearchScript in spawned.GetComponents<BaseUpgrade>())
        {
            ObjectResearchScript.SetOwner(source);
        }

        foreach (var ObjectHealingAuraScript in spawned.GetComponents<GrantHealingAura>())
        {
            ObjectHealingAuraScript.SetOwner(source);
        }

        foreach (var ObjectOnDeathWorkerScript in spawned.GetComponents<GrantZombieOnDeathEffect>())
        {
            ObjectOnDeathWorkerScript.SetOwner(source);
        }

        foreach (var ObjectDamageAuraScript in spawned.GetComponents<GrantDamageAura>())
        {
            ObjectDamageAuraScript.SetOwner(source);
        }

        foreach (var ObjectMovementAuraScript in spawned.GetComponents<GrantMoveAura>())
        {
            ObjectMovementAuraScript.SetOwner(source);
        }

        foreach (var ObjectStunAuraScript in spawned.GetComponents<ActivateStun>())
        {
            ObjectStunAuraScript.SetOwner(source);
        }
#endif
        source.oResearchComponent.CompleteResearch(oResearchToComplete);

        source.GetComponent<PlayerUpgradeManagerComponent>().oPlayerUpgrades.Add(spawned);
        return base.ServerEndConstruct(source, attachedEntity);
    }
    public override bool ClientEndConstruct(WarpartyPlayer source, BaseEntity attachedEntity)
    {
        if(source != null)
        {
            source.oResearchComponent.CompleteResearch(oResearchToComplete);
            return base.ClientEndConstruct(source, attachedEntity);
        }
        return false;
    }
}
