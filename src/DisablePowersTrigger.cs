/*
 * Replaces which of the local player's chosen powers are disabled, treating PowersToDisable as
 * indices into ChosenPowers.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisablePowersTrigger : CampaignActionTrigger
{
    public List<int> PowersToDisable = new List<int>();

    public DisablePowersTrigger() { }

    public override void ExecuteAction()
    {
        if (!WarpartyPlayer.Local)
            return;


        // Clearing every flag first makes each execution set the disabled group rather than add to
        // it; e.g. indices {0, 5} with three powers disables only power 0, as 5 is out of range.
        foreach (var power in WarpartyPlayer.Local.PowerHandler.ChosenPowers)
        { 
            power.IsDisabled = false; 
        }

        for(int i = 0; i < PowersToDisable.Count; i++)
        {
            if (PowersToDisable[i] < 0 || PowersToDisable[i] >= WarpartyPlayer.Local.PowerHandler.ChosenPowers.Count)
                continue;

            WarpartyPlayer.Local.PowerHandler.ChosenPowers[PowersToDisable[i]].IsDisabled = true;

        }
    }
}
