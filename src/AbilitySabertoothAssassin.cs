/*
 * Boosts the caster's attack speed and weapon range for the ability's duration. Attack speed is
 * set on both the server and the client animators and reset to 1 on stop. Range changes happen
 * only on the server, where stop subtracts exactly what use added.
 */
using UnityEngine;

public class AbilitySabertoothAssassin : UnitActiveAbility
{
	public float AttackSpeedIncrease = 2;
	public float RangeIncrease = 3;

	protected override void ServerUseAbility()
	{
		base.ServerUseAbility();
		_entity.AnimatorHandler.SetAttackSpeed(AttackSpeedIncrease);
		// Both ranges shift by the same amount: 2 and 10 become 5 and 13, then return to 2 and 10
		// on stop.
		_entity.WeaponComponent.SetMinimumRange(_entity.WeaponComponent.MinimumRange + RangeIncrease);
		_entity.WeaponComponent.SetMaximumRange(_entity.WeaponComponent.MaximumRange + RangeIncrease);
		StartCoroutine(this.StopAbilityInTime());
	}

	protected override void ClientUseAbility()
	{
		base.ClientUseAbility();
		_entity.AnimatorHandler.SetAttackSpeed(AttackSpeedIncrease);
		_spawnedObject = Instantiate(EffectToPlayOnActivate, _entity.transform);
	}

	protected override void ClientStopAbility()
	{
		base.ClientStopAbility();
		// Resets to 1, not to any earlier value.
		_entity.AnimatorHandler.SetAttackSpeed(1);
		Destroy(_spawnedObject);
	}

	protected override void ServerStopAbility()
	{
		base.ServerStopAbility();
		_entity.AnimatorHandler.SetAttackSpeed(1);
		_entity.WeaponComponent.SetMinimumRange(_entity.WeaponComponent.MinimumRange - RangeIncrease);
		_entity.WeaponComponent.SetMaximumRange(_entity.WeaponComponent.MaximumRange - RangeIncrease);
	}
}
