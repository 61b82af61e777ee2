/*
 * Shows a flare at this trigger's position for the local player's team, if a local player exists.
 */
using UnityEngine;

public class ShowFlareOnLocationTrigger : CampaignActionTrigger
{
    public ShowFlareOnLocationTrigger() { }

    public override void ExecuteAction()
    {
        if (WarpartyPlayer.Local != null)
        {
            WarpartyPlayer.Local.CmdShowFlareForTeam(gameObject.transform.position, WarpartyPlayer.Local.iTeamID);
        }
    }
}
