/*
 * Raises the caster's armor by ArmorIncrease on the server and lowers it by the same amount on
 * stop. Clients show an effect parented to the caster meanwhile.
 */
using UnityEngine;

public class AbilitySturdyAnkylosaurus : UnitActiveAbility
{
	public byte ArmorIncrease = 25;

	protected override void ServerUseAbility()
	{
		base.ServerUseAbility();
		// Byte arithmetic wraps on overflow, and the subtraction on stop wraps back. A use
		// followed by a stop leaves armor unchanged unless something else altered it.
		_entity.HealthComponent.SetArmor((byte)(_entity.HealthComponent.Armor + ArmorIncrease));
		StartCoroutine(this.StopAbilityInTime());
	}

	protected override void ClientUseAbility()
	{
		base.ClientUseAbility();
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
		_entity.HealthComponent.SetArmor((byte)(_entity.HealthComponent.Armor - ArmorIncrease));
	}
}
