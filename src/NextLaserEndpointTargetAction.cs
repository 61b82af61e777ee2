/*
 * Level action that moves each listed laser endpoint on to its next target, skipping null entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class NextLaserEndpointTargetAction : LevelAction
{

	public List<LaserEndPoint> aTargets = new List<LaserEndPoint>();

	public override void DoAction(ITrigger trigger, bool instantSequence)
	{
		base.DoAction(trigger, instantSequence);
		foreach (LaserEndPoint lever in aTargets)
		{
			if (lever != null)
				lever.NextTarget();
		}
	}
}
