/*
 * Grants a timed boost. On the server, activation speeds up the animation, adds a movement-speed
 * modifier, raises weapon damage by DamageIncrease and takes HealthDeductionOnActivate from
 * current health, then starts StopAbilityInTime. The server stop path sets animation speed back to
 * 1, removes the same modifier and subtracts the damage bonus, and the health cost is not given
 * back. On the client, EffectToPlayOnActivate is parented to the entity on use and destroyed on
 * stop.
 */
using UnityEngine;
using UnityEngine.AI;

public class AbilityAssaultGolem : UnitActiveAbility
{
	public float AnimationSpeedIncrease = 1.5f;
	public float MovementSpeedIncrease = 3f;
	public float DamageIncrease = 10f;
	public float HealthDeductionOnActivate = 50f;

	/// <summary>
	/// Kept between use and stop so the removal call gets the same description that was added.
	/// </summary>
	private EntityMoveBehaviourAstar.MoveSpeedModifierDescription movementMod;

	protected override void ServerUseAbility()
	{
		base.ServerUseAbility();

		if (!_entity)
		{
			return;
		}

		_entity.AnimatorHandler.SetMovementSpeed(AnimationSpeedIncrease);
		movementMod = new EntityMoveBehaviourAstar.MoveSpeedModifierDescription()
		{
			modIdentifier = "AbilityAssaultGolem",
			modPriority = 4,
			modValue = MovementSpeedIncrease,
			modType = EntityMoveBehaviourAstar.MoveSpeedModifierDescription.ModifierType.ADD
		};
		_entity.AIBehaviour.MoveBehaviourAstar.AddMoveSpeedModifier(gameObject, movementMod);
		_entity.WeaponComponent.SetDamage(_entity.WeaponComponent.fDamage + DamageIncrease);
		_entity.HealthComponent.SetHealth(_entity.HealthComponent.GetHealth() - HealthDeductionOnActivate);

		StartCoroutine(StopAbilityInTime());
	}

	protected override void ClientUseAbility()
	{
		base.ClientUseAbility();

		if (!_entity)
		{
			return;
		}

		_spawnedObject = Instantiate(EffectToPlayOnActivate, _entity.transform);
	}

	protected override void ClientStopAbility()
	{
		base.ClientStopAbility();

		Destroy(_spawnedObject);
	}

	protected override void ServerStopAbility()
	{
		base.ServerStopAbility();

		if (!_entity)
		{
			return;
		}

		_entity.AnimatorHandler.SetMovementSpeed(1);

		_entity.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(gameObject, movementMod);
		_entity.WeaponComponent.SetDamage(_entity.WeaponComponent.fDamage - DamageIncrease);		
	}
}
