/*
 * Gives a configured set of skills to chosen entities, either when the action runs normally or
 * when it is skipped. Both paths go through AddSkills. It adds every skill description to each
 * listed entity, and to each spawn target's spawned entity, that has an
 * EntitySkillCollectionComponent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AddSkillAction : LevelAction
{
	#region INSPECTORSETTINGS

	[Header("Skill addition settings")]
	[Tooltip("Set of skills to add to the trigerring entity")]
	public List<EntitySkillCollectionComponent.SkillUsageDescription> aSkillToAddToUnit = new List<EntitySkillCollectionComponent.SkillUsageDescription>();
	[Header("Potential Targets")]
	public List<BaseEntity> oDirectEntityTargets = new List<BaseEntity>();
	public List<SpawnObjectTarget> oSpawnTargets = new List<SpawnObjectTarget>();

	#endregion

	#region INTERFACE
	public override void DoAction (ITrigger trigger, bool instantSequence)
	{
		base.DoAction (trigger, instantSequence);

		// With instantSequence set nothing is added here, leaving Skip as the only other place
		// that calls AddSkills.
		if (!instantSequence)
		{
			AddSkills ();
		}
	}

	public override void Skip ()
	{
		// skipped is checked before base.Skip runs.
		if (!skipped)
			AddSkills ();

		base.Skip ();
	}

	protected void AddSkills()
	{
		foreach(BaseEntity e in oDirectEntityTargets)
		{
			if (e != null && e.GetComponent<EntitySkillCollectionComponent> () != null)
			{
				foreach (EntitySkillCollectionComponent.SkillUsageDescription o in aSkillToAddToUnit)
				{
					e.GetComponent<EntitySkillCollectionComponent> ().CreateAndAddSkill (o);
				}
			}

		}

		foreach(SpawnObjectTarget t in oSpawnTargets)
		{
			if (t.oSpawnedEntity != null && t.oSpawnedEntity.GetComponent<EntitySkillCollectionComponent> () != null)
			{
				foreach (EntitySkillCollectionComponent.SkillUsageDescription o in aSkillToAddToUnit)
				{
					t.oSpawnedEntity.GetComponent<EntitySkillCollectionComponent> ().CreateAndAddSkill (o);
				}
			}

		}

	}
	#endregion
}
