/*
 * Leaps the caster toward a ground point, up to a capped length, and strikes the nearest enemy
 * where it lands. ServerUseAbility starts StopAbilityInTime and switches the caster's RVO
 * collision layer. The coroutine forces a fixed move speed and repeats the move order for
 * pounceTime. It then removes the speed, halts in place, deals the hit and ends the ability, and
 * ServerStopAbility restores the collider. Clients play the effect at the landing spot on stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.RVO;

public class AbilityPouncePanther : UnitActiveAbility
{
	public float pounceSpeed = 25f;
	public float pounceTime = 1f;
	public float DamageMutiplier = 3f;
	public float AoERange = 3f;
	public float PounceDistance = 10f;

	protected override void ServerUseAbility(Vector3 pos)
	{
		base.ServerUseAbility(pos);

		StartCoroutine(this.StopAbilityInTime(pos));

		_entity.AIBehaviour.MoveBehaviourAstar.SetCollidesWith(RVOLayer.Layer10);
	}

	/// <summary>
	/// Skips any approach, so the pounce starts at once from where the caster stands.
	/// </summary>
	protected override IEnumerator MoveTowardsTargetToUseAbility(Vector3 position)
	{
		ServerUseAbility(position);
		yield break;
	}

	public override void HandlePlaceableAbility()
	{
		// For a global ability, every selected unit of the same type with its ability off cooldown
		// pounces to the clicked terrain point. Otherwise the base handling applies.
		if (IsGlobalAbility)
		{
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			if (Physics.Raycast(ray, out hit, 1000f, 1 << LayerMask.NameToLayer("Terrain")))
			{
				if (_rangeCircle)
				{
					_rangeCircle.transform.position = hit.point;
				}

				if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
				{
					foreach (var entity in WarpartyPlayer.Local.oSelected)
					{
						if (entity)
						{
							if (entity.UnitEntityType == _entity.UnitEntityType 
                                && entity.ActiveAbility 
                                && !entity.ActiveAbility.IsOnCooldown)
							{
								entity.ActiveAbility.UseAbility(hit.point);
							}
						}
					}
				}
			}
		}
		else
		{
			base.HandlePlaceableAbility();
		}
	}

	protected IEnumerator StopAbilityInTime(Vector3 pos)
	{
		var TimeStart = Time.time;
		Vector3 startPosition = transform.position;
		Vector3 heading = pos - startPosition;
		float distance = heading.magnitude;
		Vector3 direction = heading / distance; // This is now the normalized direction.
		// Capped at PounceDistance along the heading. A click 20 away gives a point 10 away; a
		// click 6 away is used as is.
		Vector3 destination = startPosition + direction * PounceDistance;

		if (distance < PounceDistance)
		{
			destination = pos;
		}

		this._entity.AIBehaviour.HandleClickCommand(destination);
		// A SET modifier at priority 10 fixes the speed at 25 for the pounce.
		EntityMoveBehaviourAstar.MoveSpeedModifierDescription movementMod
		  = new EntityMoveBehaviourAstar.MoveSpeedModifierDescription
		  {
			  modIdentifier = "AbilityPounce",
			  modPriority = 10,
			  modValue = 25,
			  modType = EntityMoveBehaviourAstar.MoveSpeedModifierDescription.ModifierType.SET
		  };
		_entity.AIBehaviour.MoveBehaviourAstar.AddMoveSpeedModifier(gameObject, movementMod);

		_entity.AnimatorHandler.ActivateSpecial(true);
		// The move order to the capped destination is sent again every frame for pounceTime
		// seconds, while the fixed speed is in force.
		while (Time.time - TimeStart <= pounceTime)
		{
			_entity.AIBehaviour.HandleClickCommand(destination);
			yield return null;
		}

		_entity.AnimatorHandler.ActivateSpecial(false);
		_entity.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(gameObject, movementMod);
		// A move order to its own position halts the unit where it landed.
		_entity.AIBehaviour.HandleClickCommand(transform.position, null, true, false, false);

		// Only a unit whose weapon has a positive maximum range deals the landing hit.
		if (_entity.WeaponComponent.MaximumRange > 0)
		{
			// Grid coordinates are the position divided by 5 and truncated: x 23.7 gives column 4.
			var entities = GridSystem.FindAllEnemyUnitsWithinRange((int)(transform.position.x / 5f), (int)(transform.position.z / 5f), _entity, this.AoERange);
			EntityHealthComponent bestEntity = null;
			float cDistance = float.MaxValue;
			for (int i = 0; i < entities.Count; i++)
			{
				// Only owned, non-building, non-allied units with health, other than the caster,
				// can be picked. The closest one is kept.
				if (!entities[i] || !entities[i].HasHealthComponent || !entities[i].HasOwner || entities[i] == this._entity || entities[i].HasBuildingComponent || entities[i].IsAllied(this._entity))
					continue;

				float entityDistance = entities[i].DistanceToEntity(this._entity);

				if (entityDistance < cDistance)
				{
					bestEntity = entities[i].HealthComponent;
					cDistance = entityDistance;
				}
			}

			if (bestEntity)
			{
				// The hit is weapon damage times DamageMutiplier: 40 gives 120.
				bestEntity.ChangeHealth(-(_entity.WeaponComponent.fDamage * DamageMutiplier), _entity, EDamageType.DT_Skill);
			}
		}
		ServerStopAbility();
		RpcStopAbility();
	}

	protected override void ClientUseAbility(Vector3 pos)
	{
		base.ClientUseAbility(pos);
	}

	protected override void ClientStopAbility()
	{
		base.ClientStopAbility();
		// The landing effect plays at the caster's current position and is destroyed after 3 s.
		Destroy(Instantiate(EffectToPlayOnActivate, transform.position, EffectToPlayOnActivate.transform.rotation), 3f);
	}

	protected override void ServerStopAbility()
	{
		base.ServerStopAbility();
		// Undoes the RVO layer change made at use.
		_entity.AIBehaviour.MoveBehaviourAstar.ResetCollider();
	}
}
