/*
 * Declares the local player victorious only while that player is still in the VS_Playing state;
 * otherwise nothing happens.
 */
using UnityEngine;
public class WinScenarioTrigger : CampaignActionTrigger
{
    public WinScenarioTrigger() { }

    public override void ExecuteAction()
    {
        if (WarpartyPlayer.Local && WarpartyPlayer.Local.eCurrentVictoryState == WarpartyPlayer.VictoryState.VS_Playing)
        {
            WarpartyPlayer.Local.SetVictorious();
        }
    }
}
