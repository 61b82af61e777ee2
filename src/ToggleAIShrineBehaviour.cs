/*
 * Alternates one AI's shrine-capture target between its first-seen value and 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleAIShrineBehaviour : CampaignActionTrigger
{
    public int AIPlayerIDToToggle = -1;

    /// <summary>
    /// -1 means not yet saved; the first execution stores the current target, e.g. 3, after which
    /// executions go 3 → 0 → 3, while a saved 0 keeps it at 0.
    /// </summary>
    int _savedValue = -1;

    public ToggleAIShrineBehaviour() { }

    public override void ExecuteAction()
    {
        List<AIPlayer> players = WarpartyPlayer.AllAi;

        AIPlayer ai = players.Find(x => x.playerControllerId == AIPlayerIDToToggle);

        if (ai == null)
        {
            Debug.Log("Could not find AI with given Controlled ID.");

            return;
        }

        AI_PlayerManager playerManager = ai.PlayerManager;

        var settings = playerManager.GetSettings();

        if(_savedValue < 0)
        {
            _savedValue = settings.ShrineSettings.AmountOfShrinesToCapture;
        }

        // A target changed elsewhere to neither 0 nor the saved value is left alone.
        if(settings.ShrineSettings.AmountOfShrinesToCapture == 0)
        {
            settings.ShrineSettings.AmountOfShrinesToCapture = _savedValue;
        }
        else if(settings.ShrineSettings.AmountOfShrinesToCapture == _savedValue)
        {
            settings.ShrineSettings.AmountOfShrinesToCapture = 0;
        }
    }
}
