/*
 * Spawns and directs waves of units for an owning player. SetOwner must be called first, because
 * SpawnUnitWave returns at once without an owner and AttackEnemyBase compares every unit with it.
 * SpawnUnitWave draws construction abilities from the serialized UnitGroups by group number and
 * picks units at random until a difficulty budget is met. It then spawns them a few per frame
 * around chosen locations, each ordered toward moveToLocation. AttackEnemyBase sends each owned
 * unit at the target chosen by FindNearestEnemyToAttack, or to a fallback position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a group number with the construction abilities SpawnUnitWave may draw from when that
/// number is requested.
/// </summary>
[Serializable]
internal class UnitGroups
{
	[SerializeField]
	public int GroupNumber;

	[SerializeField]
	public BaseConstructionAbility[] Abilities;
}

[Serializable]
public class WaveAssaultAction : MonoBehaviour
{
	protected WarpartyPlayer _owner;

	[SerializeField]
	private List<UnitGroups> UnitGroupCollector = new List<UnitGroups>();

	public virtual void SetOwner(WarpartyPlayer p)
	{
		_owner = p;
	}

	public virtual void AttackEnemyBase(Vector3 pos)
	{
		// Candidates are all health components not owned by _owner, gathered once and shared by
		// every unit.
		List<EntityHealthComponent> allComponentsNotOwnedBy = LevelCollectionManager.Instance.GetAllComponentsNotOwnedBy<EntityHealthComponent>(_owner);
		foreach (Entity_Unit unit in LevelCollectionManager.Instance.aAllEntityUnits)
		{
			if (unit.GetOwner() != _owner)
			{
				continue;
			}
			EntityHealthComponent entityHealthComponent = FindNearestEnemyToAttack(allComponentsNotOwnedBy, unit.transform.position);
			if (entityHealthComponent != null)
			{
				unit.WarpartyBehaviour.HandleClickCommand(entityHealthComponent.transform.position, entityHealthComponent.oEntity);
			}
			else
			{
				// No candidate was found, so the unit moves to pos instead.
				unit.WarpartyBehaviour.HandleClickCommand(pos);
			}
		}
	}

	/// <summary>
	/// Returns the nearest entry, or null for an empty list. The first entry sets the starting best
	/// distance. A watchtower closer than the current best sets priority 5, and after that only
	/// closer watchtowers can replace it.
	/// </summary>
	public EntityHealthComponent FindNearestEnemyToAttack(List<EntityHealthComponent> enemiesWithinVision, Vector3 pos)
	{
		EntityHealthComponent result = null;
		float nearestDistance = 0f;
		int priority = 0;
		foreach (EntityHealthComponent item in enemiesWithinVision)
		{
			float distance = Vector3.Distance(item.transform.position, pos);
			if (Utility.CompareSourceToBitmask(item.oEntity.BuildingEntityType, BuildingEntityType.ET_WatchTower) && distance < nearestDistance)
			{
				result = item;
				nearestDistance = distance;
				priority = 5;
			}
			if (nearestDistance == 0f && priority < 5)
			{
				result = item;
				nearestDistance = distance;
			}
			else if (distance < nearestDistance && priority < 5)
			{
				result = item;
				nearestDistance = distance;
			}
		}
		return result;
	}

	public virtual IEnumerator SpawnUnitWave(int difficulty, Transform[] locations, int[] groupToSpawnFrom, int maxAmountOfLocations, int minimumUnitsPerLocation, Vector3 moveToLocation)
	{
		if ((UnityEngine.Object)_owner == (UnityEngine.Object)null || !WarpartyPUNGameSettingsManager.Instance.FinishedLoading)
		{
			yield break;
		}
		List<BaseConstructionAbility> possibleUnits = new List<BaseConstructionAbility>();
		List<BaseConstructionAbility> unitsToConstruct = new List<BaseConstructionAbility>();
		int currentDifficulty = 0;
		// For each requested number, only the first group with that number contributes; numbers
		// with no group add nothing.
		foreach (int groupNumber in groupToSpawnFrom)
		{
			foreach (UnitGroups unitGroup in UnitGroupCollector)
			{
				if (unitGroup.GroupNumber == groupNumber)
				{
					possibleUnits.AddRange(unitGroup.Abilities);
					break;
				}
			}
		}
		// Picks at random until the summed DifficultyValue reaches difficulty, and may overshoot:
		// values 4, 4 and 3 against 10 give 11. Expects difficulty above zero, at least one
		// ability, and every ability to be a ConstructionAbility_Unit.
		while (difficulty > currentDifficulty)
		{
			int index = UnityEngine.Random.Range(0, possibleUnits.Count);
			currentDifficulty += ((ConstructionAbility_Unit)possibleUnits[index]).DifficultyValue;
			unitsToConstruct.Add(possibleUnits[index]);
		}
		int count = 0;
		float angle;
		// Uses the integer step 360 divided by the unit count. Six units give 60, so the angle is
		// drawn from 30 up to 59. Twelve or more units give 30 or less, so it is drawn from 0 up
		// to one below that step.
		if (360 / unitsToConstruct.Count > 30)
		{
			angle = UnityEngine.Random.Range(30, 360 / unitsToConstruct.Count);
		}
		else
		{
			angle = UnityEngine.Random.Range(0, 360 / unitsToConstruct.Count);
		}
		foreach (BaseConstructionAbility item in unitsToConstruct)
		{
			// Spawns six units, then waits a frame. count also sets each unit's slot on the ring
			// in GetRandomPosition.
			if (count > 5)
			{
				yield return new WaitForEndOfFrame();
				count = 0;
			}
			count++;
			// bGodmode is raised only around each spawn and lowered right after it.
			_owner.bGodmode = true;
			// maxAmountOfLocations picks the pool: 1 uses locations[0], 2 the first half, 3 the
			// first three quarters (6 locations give 6 / 4 × 3 = 3), and 4 all of them. Values
			// outside 0–4 spawn nothing. For 0, all locations are used when units per location, by
			// integer division, exceed minimumUnitsPerLocation (20 over 4 with minimum 3 gives 5 >
			// 3); otherwise a narrower pool is used.
			if (maxAmountOfLocations == 0)
			{
				if (unitsToConstruct.Count / locations.Length > minimumUnitsPerLocation)
				{
					Vector3 pos = locations[UnityEngine.Random.Range(0, locations.Length)].position;
					pos = GetRandomPosition(pos, angle, count);
					SpawnUnit(pos, (ConstructionAbility_Unit)item, moveToLocation);
				}
				else if (unitsToConstruct.Count / locations.Length / 2 > minimumUnitsPerLocation)
				{
					Vector3 pos2 = locations[UnityEngine.Random.Range(0, locations.Length / 2)].position;
					pos2 = GetRandomPosition(pos2, angle, count);
					SpawnUnit(pos2, (ConstructionAbility_Unit)item, moveToLocation);
				}
				else
				{
					Vector3 pos3 = locations[0].position;
					pos3 = GetRandomPosition(pos3, angle, count);
					SpawnUnit(pos3, (ConstructionAbility_Unit)item, moveToLocation);
				}
			}
			else if (maxAmountOfLocations == 1)
			{
				Vector3 pos4 = locations[0].position;
				pos4 = GetRandomPosition(pos4, angle, count);
				SpawnUnit(pos4, (ConstructionAbility_Unit)item, moveToLocation);
			}
			else if (maxAmountOfLocations == 2)
			{
				Vector3 pos5 = locations[UnityEngine.Random.Range(0, locations.Length / 2)].position;
				pos5 = GetRandomPosition(pos5, angle, count);
				SpawnUnit(pos5, (ConstructionAbility_Unit)item, moveToLocation);
			}
			else if (maxAmountOfLocations == 3)
			{
				Vector3 pos6 = locations[UnityEngine.Random.Range(0, locations.Length / 4 * 3)].position;
				pos6 = GetRandomPosition(pos6, angle, count);
				SpawnUnit(pos6, (ConstructionAbility_Unit)item, moveToLocation);
			}
			else if (maxAmountOfLocations == 4)
			{
				Vector3 pos7 = locations[UnityEngine.Random.Range(0, locations.Length)].position;
				pos7 = GetRandomPosition(pos7, angle, count);
				SpawnUnit(pos7, (ConstructionAbility_Unit)item, moveToLocation);
			}
			_owner.bGodmode = false;
		}
	}

	private void SpawnUnit(Vector3 pos, ConstructionAbility_Unit unit, Vector3 Location)
	{
		BaseEntity spawnedEntity = Utility.CreateEntity<BaseEntity>(pos, Quaternion.identity, unit.oUnitToConstruct.GetComponent<BaseEntity>(), _owner, null, false, true);
		spawnedEntity.WarpartyBehaviour.HandleClickCommand(Location);
		// Registers the new entity with the level collection after ordering it to move.
		LevelCollectionManager.Instance.AddEntity(spawnedEntity);
	}

	private Vector3 GetRandomPosition(Vector3 pos, float angle, int i)
	{
		// Not random: places the point on a circle of radius 2 at angle × i degrees. Example:
		// angle 45 and i 2 give 90°, so x grows by 2 and z by 0.
		int radius = 2;
		pos.x += (float)radius * Mathf.Sin(angle * (float)i * ((float)Math.PI / 180f));
		pos.z += (float)radius * Mathf.Cos(angle * (float)i * ((float)Math.PI / 180f));
		return pos;
	}
}
