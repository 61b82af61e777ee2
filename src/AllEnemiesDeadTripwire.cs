/*
 * Watches the units inside this object's box collider and fires its level action once, when the
 * number still alive drops to allowedAliveUnits or below. A per-frame coroutine prunes dead units
 * from its list and rescans the box whenever the count is low enough, so units that arrive later
 * still hold the action back.
 */
using Pathfinding.Util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class AllEnemiesDeadTripwire : BaseTripwire, ITrigger, IComponentTrigger
{
	public LevelAction levelAction;
	[Range(0, 10)]
	public int allowedAliveUnits;

	BoxCollider boxCollider;
	List<Entity_Unit> aliveEnemies = new List<Entity_Unit>();

	protected override void Awake()
	{
		boxCollider = GetComponent<BoxCollider>();

		// Only a trigger collider starts the watch; with a solid box the action does not fire.
		if (boxCollider.isTrigger)
		{
			StartCoroutine(CheckIfDead());
		}
	}

	IEnumerator CheckIfDead()
	{
		while (true)
		{
			yield return null;
			if (aliveEnemies.Count > 0)
			{
				// With zero allowed units, only the first entry is tested each frame, and the full
				// prune runs once that entry is dead or destroyed.
				if (allowedAliveUnits > 0 || aliveEnemies[0] == null || aliveEnemies[0].HealthComponent.GetHealth() <= 0)
				{
 					aliveEnemies.RemoveAll(u => u == null || u.HealthComponent.GetHealth() <= 0);
				}
			}

			if (aliveEnemies.Count <= allowedAliveUnits)
			{
				AddAliveUnitsToList();

				if (aliveEnemies.Count <= allowedAliveUnits)
				{
					if (levelAction != null)
					{
						if (enableDebugLogs)
						{
							Debug.Log("All units dead => Do Action");
						}
						levelAction.DoAction(this, false);
					}
					// Leaving the loop ends the coroutine, so the action fires at most once.
					break;
				}
			}
		}
	}

	private void AddAliveUnitsToList()
	{
		// The collider's box in world space; 16384 is the layer mask bit for layer 14.
		int hits = Physics.OverlapBoxNonAlloc(transform.TransformPoint(boxCollider.center), Vector3.Scale(boxCollider.size / 2, transform.lossyScale), MathExt.colliderHits, transform.rotation, 16384);

		for (int i = 0; i < hits; i++)
		{
			Collider col = MathExt.colliderHits[i];
			Entity_Unit oUnit = col.GetComponent<Entity_Unit>();
			if (oUnit != null)
			{
				EntityHealthComponent oHealthComponent = oUnit.HealthComponent;

				// A unit is added only if it has health above zero and is not already listed.
				if (oHealthComponent != null && oHealthComponent.GetHealth() > 0 && !aliveEnemies.Contains(oUnit))
				{
					aliveEnemies.Add(oUnit);
				}
			}
		}
	}

	#region IComponentTrigger

	public Component TriggeringComponent
	{
		get { return this; }
	}

	#endregion

	public override List<TripwireError> CheckForErrors()
	{
		List<TripwireError> buffer = base.CheckForErrors();

		if (levelAction == null)
		{
			buffer.Add(new TripwireError
			{
				errorMessage = "levelaction is null",
				severityLevel = ErrorSeverityLevel.ESL_Message,
				tripwireErrorTarget = gameObject
			});
		}

		return buffer;
	}

}
