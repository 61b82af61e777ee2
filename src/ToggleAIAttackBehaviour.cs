/*
 * Flips whether one AI player may attack, so two executions restore the original setting. The AI
 * is the first with playerControllerId equal to AIPlayerIDToToggle; a missing AI is logged, and
 * null settings end the call silently.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleAIAttackBehaviour : CampaignActionTrigger
{
    public int AIPlayerIDToToggle = -1;

    public ToggleAIAttackBehaviour() { }

    public override void ExecuteAction()
    {
        List<AIPlayer> players = WarpartyPlayer.AllAi;

        AIPlayer ai = players.Find(x => x.playerControllerId == AIPlayerIDToToggle);

        if(ai == null)
        {
            Debug.Log("Could not find AI with given Controlled ID.");

            return;
        }

        AI_PlayerManager playerManager = ai.PlayerManager;

        var settings = playerManager.GetSettings();

        if(settings == null)
        {
            return;
        }

        settings.MilitarySettings.CanAttack = !settings.MilitarySettings.CanAttack;
    }
}
