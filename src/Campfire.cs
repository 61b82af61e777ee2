/*
 * Lights a fire, turning on its child lights and starting its particle systems, once the local
 * player has units of every required type inside activationRadius. It also offers a static check
 * for whether a unit stands within effectRadius of any active fire. Each instance adds itself to a
 * shared static list in Start and leaves it in OnDestroy, and the static query walks that list.
 * Activation is polled every half second, and nothing in the shown code turns a fire off again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Campfire : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances. IsUnitNearCampfire sees only fires whose Start has run and whose
	/// OnDestroy has not.
	/// </summary>
	private static List<Campfire> AllCampFires = new List<Campfire>();

	public float effectRadius = 10f;

	/// <summary>
	/// Captured once in Start. Range checks use this, so moving the fire later does not move its
	/// areas.
	/// </summary>
	private Vector3 _cachedPosition = Vector3.zero;

	public bool isActive;

	public UnitEntityType unitsToActivate;

	public float activationRadius = 5f;

	private float _checkActiveTimer;

	private float _checkActiveInterval = 0.5f;

	private Light[] _lights;

	private ParticleSystem[] _particleSystems;

	private List<CompleteAchievementTrigger> _achievementTriggers;

	private void Start()
	{
		_cachedPosition = base.transform.position;
		if (!AllCampFires.Contains(this))
		{
			AllCampFires.Add(this);
		}
		_lights = GetComponentsInChildren<Light>();
		_particleSystems = GetComponentsInChildren<ParticleSystem>();
		// Applies the serialized starting state. Because on equals isActive here, the achievement
		// branch in ChangeActiveState is skipped, so this runs safely before _achievementTriggers
		// is filled on the next line.
		ChangeActiveState(isActive);
		_achievementTriggers = Enumerable.ToList<CompleteAchievementTrigger>(UnityEngine.Object.FindObjectsOfType<CompleteAchievementTrigger>());
	}

	private void OnDestroy()
	{
		AllCampFires.Remove(this);
	}

	private void Update()
	{
		if (isActive)
		{
			return;
		}
		_checkActiveTimer += Time.deltaTime;
		// Polls at most every _checkActiveInterval seconds, and only while a local player exists.
		// Without one the timer keeps growing, so the check runs on the first frame a player
		// appears.
		if (!(_checkActiveTimer < _checkActiveInterval) && (bool)WarpartyPlayer.Local)
		{
			if (unitsToActivate == UnitEntityType.ET_None)
			{
				ChangeActiveState(true);
			}
			_checkActiveTimer = 0f;
			List<Entity_Unit> playerUnits = LevelCollectionManager.Instance.GetPlayerUnits(WarpartyPlayer.Local);
			// Local copy of the flag mask, rebuilt on every check, so all required types must be
			// in range during the same check. Example: with mask A|B, a unit of type A in range
			// clears A, a unit of type B clears B, the mask reaches ET_None and the fire lights.
			UnitEntityType unitEntityType = unitsToActivate;
			foreach (Entity_Unit item in playerUnits)
			{
				if (IsUnitInActivationRange(item) && (item.UnitEntityType & unitEntityType) != 0)
				{
					unitEntityType &= ~item.UnitEntityType;
					if (unitEntityType == UnitEntityType.ET_None)
					{
						ChangeActiveState(true);
					}
				}
			}
		}
	}

	private void ChangeActiveState(bool on)
	{
		// Lighting a fire that was off blocks completion of every live trigger for
		// CHAR_MISSION_1_ACHIEVEMENT.
		if (on && !isActive)
		{
			foreach (CompleteAchievementTrigger achievementTrigger in _achievementTriggers)
			{
				if ((bool)achievementTrigger && achievementTrigger.achievementToComplete == AchievementManager.AchievementId.CHAR_MISSION_1_ACHIEVEMENT)
				{
					achievementTrigger.canComplete = false;
				}
			}
		}
		isActive = on;
		Light[] lights = _lights;
		foreach (Light light in lights)
		{
			if ((bool)light)
			{
				light.enabled = on;
			}
		}
		ParticleSystem[] particleSystems = _particleSystems;
		foreach (ParticleSystem particleSystem in particleSystems)
		{
			if (on)
			{
				particleSystem.Play();
			}
			else
			{
				particleSystem.Stop();
			}
		}
	}

	private bool IsUnitInRange(Entity_Unit unit)
	{
		// Comparing squared distances avoids a square root. Only the static query uses
		// effectRadius; activation uses activationRadius.
		return (unit.transform.position - _cachedPosition).sqrMagnitude < effectRadius * effectRadius;
	}

	private bool IsUnitInActivationRange(Entity_Unit unit)
	{
		return (unit.transform.position - _cachedPosition).sqrMagnitude < activationRadius * activationRadius;
	}

	public static bool IsUnitNearCampfire(Entity_Unit unit)
	{
		foreach (Campfire campfire in AllCampFires)
		{
			if (!campfire.isActive)
			{
				continue;
			}
			if (campfire.IsUnitInRange(unit))
			{
				return true;
			}
		}
		return false;
	}
}
