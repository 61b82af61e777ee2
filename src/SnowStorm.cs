/*
 * Damages the local player's matching units on a fixed timer, sparing any near an active campfire.
 * Start schedules DoDamage by its name string after startWait seconds and then every tickInterval
 * seconds, so that string must match the method name.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SnowStorm : MonoBehaviour
{
	public int damagePerTick;

	public UnitEntityType typesToAffect;

	public float tickInterval = 1f;

	public float startWait;

	private void Start()
	{
		InvokeRepeating("DoDamage", startWait, tickInterval);
	}

	private void DoDamage()
	{
		if (!(bool)(UnityEngine.Object)WarpartyPlayer.Local)
		{
			return;
		}
		List<Entity_Unit> playerUnits = LevelCollectionManager.Instance.GetPlayerUnits(WarpartyPlayer.Local);
		for (int i = 0; i < playerUnits.Count; i++)
		{
			Entity_Unit unit = playerUnits[i];
			// A unit is hit only if it exists, has health, shares a bit with typesToAffect, and is
			// outside every active campfire's effect radius.
			if ((bool)(UnityEngine.Object)unit && unit.HasHealthComponent && (unit.UnitEntityType & typesToAffect) != 0 && !Campfire.IsUnitNearCampfire(unit))
			{
				unit.HealthComponent.ChangeHealth(-damagePerTick, null, EDamageType.DT_Passive);
			}
		}
	}
}
