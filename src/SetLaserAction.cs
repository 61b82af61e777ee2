/*
 * Level action that turns each listed LaserSource on, off, or to the opposite of its current
 * state, as eLaserSwitchSetting chooses.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class SetLaserAction : LevelAction
{
    public ESwitchSetting eLaserSwitchSetting;

    public List<LaserSource> aTargets = new List<LaserSource>();

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);
        foreach (LaserSource levelDoor in aTargets)
        {
            // Any setting value other than these three cases leaves the targets unchanged.
            switch (eLaserSwitchSetting)
            {
                case ESwitchSetting.ESS_Toggle:
                    // Toggle reads each target's own state, so each target flips on its own.
                    if (levelDoor.bBroadCastingLaser) levelDoor.DeActivate();
                    else levelDoor.Activate();
                    break;
                case ESwitchSetting.ESS_Enable:
                    levelDoor.Activate();
                    break;
                case ESwitchSetting.ESS_Disable:
                    levelDoor.DeActivate();
                    break;
            }
        }
    }
}
