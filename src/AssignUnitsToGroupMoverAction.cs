/*
 * Hands the spawned units of chosen spawn targets to one group mover so they follow it. DoAction
 * gives up with a warning when no mover is set. Otherwise it assigns each spawned entity that has
 * an EntityAiBehaviourDummy component and warns for each target where none is found.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssignUnitsToGroupMoverAction : LevelAction 
{
	#region INSPECTORSETTINGS
	[Tooltip("Groupmover to assign units too")]
	public GroupMover oMoverToFollow;

	[Header("Mover assigning settings")]
	[Tooltip("List of spawntarget to send commands through")]
	public List<SpawnObjectTarget> oSpawnObjectsToCommand = new List<SpawnObjectTarget>();


	#endregion

	#region INTERFACE
	public override void DoAction (ITrigger trigger, bool instantSequence)
	{
		base.DoAction (trigger, instantSequence);

		if (oMoverToFollow == null)
		{
			OutputDebugLogwarning (name + ": No groupmover was assigned");
			return;
		}

		foreach(SpawnObjectTarget o in oSpawnObjectsToCommand)
		{
			EntityAiBehaviourDummy oAi = o.oSpawnedEntity == null ? null : o.oSpawnedEntity.GetComponent<EntityAiBehaviourDummy> ();

			if (oAi != null)
			{
				oAi.AssignToGroupMover (oMoverToFollow);
			}
			else
			{
				OutputDebugLogwarning (name + ": could not find entity to assign at " + o.name);
			}

		}

	}
	#endregion

}
