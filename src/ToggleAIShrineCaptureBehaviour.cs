/*
 * Sets a fixed shrine-capture target on the first AI whose controller id equals
 * AIPlayerIDToToggle.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleAIShrineCaptureBehaviour : CampaignActionTrigger
{
    public int AIPlayerIDToToggle = -1;

    public int AmountOfShrinesToCapture = -1;

    public ToggleAIShrineCaptureBehaviour() { }

    public override void ExecuteAction()
    {
        List<AIPlayer> players = WarpartyPlayer.AllAi;

        AIPlayer ai = players.Find(x => x.playerControllerId == AIPlayerIDToToggle);

        if (ai == null)
        {
            Debug.Log("Could not find AI with given Controlled ID.");

            return;
        }

        // The default of -1 lands here, so nothing changes until a non-negative amount is set; 0
        // is accepted.
        if(AmountOfShrinesToCapture < 0)
        {
            Debug.Log("Negative amount of shrines to capture.");

            return;
        }

        var _playerManager = ai.PlayerManager;

        var settings = _playerManager.GetSettings();

        // Null settings end the call without a log, unlike the two checks above.
        if (settings == null)
        {
            return;
        }

        settings.ShrineSettings.AmountOfShrinesToCapture = AmountOfShrinesToCapture;
    }
}
