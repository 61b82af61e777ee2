using UnityEngine;
using warpartytypes;
public class WinScenarioTrigger : CampaignActionTrigger
{
    public WinScenarioTrigger() { }

    /// <summary>
    /// Declares victory only while the outcome is undetermined, so an earlier defeat is not
    /// overwritten.
    /// </summary>
    public override void ExecuteAction()
    {
        if (WarpartyPlayer.Local && WarpartyPlayer.Local.eCurrentVictoryState == VictoryConditionState.Undetermined)
        {
            WarpartyPlayer.Local.SetVictorious();
        }
    }
}
