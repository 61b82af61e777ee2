/*
 * Overwrites two rule flags on CampaignObjectiveManager.Instance with this trigger's values,
 * assigned as is rather than inverted; without that instance, executing does nothing.
 */
using UnityEngine;

public class ToggleBaseRulesTrigger : CampaignActionTrigger
{
    public bool WildDinosAttackSage = false;

    [Header("New Values")]
    public bool PlayerLoseWithoutBuildings = true;

    public ToggleBaseRulesTrigger() { }

    public override void ExecuteAction()
    {
        if (!CampaignObjectiveManager.Instance)
            return;

        CampaignObjectiveManager.Instance.PlayerLoseWithoutBuildings = PlayerLoseWithoutBuildings;

        CampaignObjectiveManager.Instance.WildDinosAttackSage = WildDinosAttackSage;
    }
}
