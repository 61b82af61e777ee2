/*
 * Level action that sets each listed ReflectingLaserSource on, off, or to the opposite of its
 * current state through SetLaser, as eLaserSwitchSetting chooses.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class SetReflectingLaserAction : LevelAction
{
    public ESwitchSetting eLaserSwitchSetting;

    public List<ReflectingLaserSource> aTargets = new List<ReflectingLaserSource>();

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);
        foreach (ReflectingLaserSource levelDoor in aTargets)
        {
            switch (eLaserSwitchSetting)
            {
                case ESwitchSetting.ESS_Toggle:
                    // Toggle flips each source by its own current state; SetLaser ignores requests
                    // that match the state the source already has.
                    if (levelDoor.bBroadCastingLaser) levelDoor.SetLaser(false);
                    else levelDoor.SetLaser(true);
                    break;
                case ESwitchSetting.ESS_Enable:
                    levelDoor.SetLaser(true);
                    break;
                case ESwitchSetting.ESS_Disable:
                    levelDoor.SetLaser(false);
                    break;
            }
        }
    }
}
