/*
 * Starts or stops the walking flag of one group mover, or flips it, according to eSwitchSetting.
 * It does nothing when no target is assigned.
 */
using UnityEngine;

public class ToggleGroupMoverAction : LevelAction
{
    [Header("Toggle groupmover settings")]
    [Tooltip("Target groupmover to start or stop")]
    public GroupMover oGroupMoverTarget;
    public ESwitchSetting eSwitchSetting;
    
    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if(oGroupMoverTarget != null)
        {
            switch (eSwitchSetting)
            {
                case ESwitchSetting.ESS_Toggle:
                    // Toggle flips the flag as it stands at call time, so repeated triggers
                    // alternate between walking and stopped.
                    oGroupMoverTarget.bShouldWalk = !oGroupMoverTarget.bShouldWalk;
                break;
            
                case ESwitchSetting.ESS_Enable:
                    oGroupMoverTarget.bShouldWalk = true;
                break;

                case ESwitchSetting.ESS_Disable:
                    oGroupMoverTarget.bShouldWalk = false;
                break;
            }
        }
    }
}
