/*
 * The first time it runs on the server, gets the HumanPlayer component from the local player
 * object and calls its win-message RPC. The executed flag ignores later triggers, and nothing is
 * shown when the local player object has no HumanPlayer component.
 */
using UnityEngine.Networking;
using UnityEngine;

//***********************************************************************
// just shows a message on the client that a mission has been completed
//***********************************************************************

public class MissionCompleteAction : LevelAction
{
    private bool executed = false;

    public override void DoAction(ITrigger trigger, bool sequenceSkipped)
    {
        base.DoAction(trigger, sequenceSkipped);

        if(!executed && isServer)
        {
            executed = true;
            
            if(enableDebugLogs)
                Debug.Log("Run MissionCompleteAction");

            HumanPlayer player = WarpartyPlayer.Local.GetComponent<HumanPlayer>();
            if(player != null)
            {    
                player.RpcShowPlayerWinMessage();  
            }
        }
    }
}
