/*
 * The first time it runs on the server, gets the HumanPlayer component from the local player
 * object and marks that player defeated. The executed flag ignores later triggers, and nothing
 * happens when the local player object has no HumanPlayer component.
 */
using UnityEngine.Networking;
using UnityEngine;

//***********************************************************************
// just shows a message on the client that he has been defeated a mission
//***********************************************************************

public class MissionFailedAction : LevelAction
{
    private bool executed = false;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if(!executed && isServer)
        {
            executed = true;
            
            if(enableDebugLogs)
                Debug.Log("Run MissionFailedAction");

            HumanPlayer player = WarpartyPlayer.Local.GetComponent<HumanPlayer>();
            if (player != null)
            {                
                player.MarkThisPlayerDefeated();
            }
        }
    }
}
