/*
 * The first time it runs on the server, marks the level complete through LevelGameState; the
 * executed flag turns later triggers into no-ops.
 */
using UnityEngine.Networking;
using UnityEngine;

public class LoadNextMissionAction : LevelAction
{
    private bool executed = false;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if(!executed && isServer)
        {
            executed = true;
            
            OutputDebugLog("LoadNextMissionAction Mark level Completed");

            LevelGameState.Instance.SetLevelComplete();
        }
    }
}
