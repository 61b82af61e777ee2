/*
 * Starts the first AI player whose controller id matches controllerIDToStart, immediately or after
 * Delay seconds counted in Update.
 */
using UnityEngine;

public class StartAITrigger : CampaignActionTrigger
{
    public int controllerIDToStart = 0;

    public float Delay = 0;

    bool _isTimerEnabled = false;

    float _timer = 0;

    public StartAITrigger() { }

    public override void ExecuteAction()
    {
        if (Delay <= 0)
        {
            ToggleAI();
        }
        else
        {
            // Executing again while waiting does not restart the count, since _timer is reset only
            // when it fires.
            _isTimerEnabled = true;
        }
    }

    void Update()
    {
        if (_isTimerEnabled)
        {
            _timer += Time.deltaTime;

            if (_timer >= Delay)
            {
                // Reset here so a later execution waits the full Delay again.
                _timer = 0;

                _isTimerEnabled = false;

                ToggleAI();
            }
        }
    }

    void ToggleAI()
    {
        foreach (var ai in WarpartyPlayer.AllAi)
        {
            if (ai.playerControllerId == controllerIDToStart)
            {
                ai.StartAi();

                break;
            }
        }
    }
}
