/*
 * Marks the local player defeated when executed, with no further condition.
 */
using UnityEngine;

public class LoseScenarioTrigger : CampaignActionTrigger
{
    public LoseScenarioTrigger() { }

    public override void ExecuteAction()
    {
        WarpartyPlayer.Local.MarkThisPlayerDefeated();
    }
}
