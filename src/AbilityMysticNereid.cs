/*
 * Damages every owned, non-building unit in a circle around a chosen point, with damage that grows
 * each tick. InitializePlaceable builds the placement circle sized by AbilityRadius.
 * ServerUseAbility starts StopAbilityInTime, which waits and hits AmountOfTicks times, then stops
 * on the server and through the RPC. Clients spawn the effect above the point and destroy it on
 * client stop.
 */
using UnityEngine;
using System.Collections;

public class AbilityMysticNereid : UnitActiveAbility
{
	public float TimeBetweenDamage = .5f;
	public float MinimumDamage = 5f;
	public float MaximumDamage = 25f;
	public float DamageIncreasePerTick = 5f;
	public float AmountOfTicks = 12f;
	public float AbilityRadius = 5f;

	protected override void InitializePlaceable()
	{
		GameObject _displayCircle = new GameObject();
		_displayCircle.name = _entity.FullNetworkedName + "_Ability_DisplayCircle";

		_rangeCircle = _displayCircle.AddComponent<AttackRangeCircle>();
		_rangeCircle.Initialize(AbilityRadius, AbilityColor, RangeIndicator);
		_rangeCircle.EnableProjectorForRange(_enableIndicator);
	}

	protected override void ServerUseAbility(Vector3 position)
	{
		base.ServerUseAbility(position);

		StartCoroutine(this.StopAbilityInTime(position));
	}

	protected override void ClientUseAbility(Vector3 position)
	{
		base.ClientUseAbility(position);
		_spawnedObject = Instantiate(EffectToPlayOnActivate, position + Vector3.up, Quaternion.identity);
	}

	protected IEnumerator StopAbilityInTime(Vector3 position)
	{
		// With the defaults, 12 ticks every 0.5 s last 6 s.
		for (int i = 0; i < AmountOfTicks; i++)
		{
			yield return new WaitForSeconds(TimeBetweenDamage);
			// A tick skipped while the caster is damage-immune still counts toward the total and
			// the ramp.
			if (_entity.HealthComponent.DamageImmune)
				continue;
			// Ramps by tick index: 5, 10, 15, 20, then capped at 25. The defaults give 250 per
			// unit over 12 ticks.
			float damage = Mathf.Min(MaximumDamage, MinimumDamage + DamageIncreasePerTick * i);
			RaycastHit[] allHits;
			// The cast starts one unit above the point and sweeps 5 units down.
			allHits = Physics.SphereCastAll(position + Vector3.up, AbilityRadius, Vector3.down, 5f, Utility.RayCastOnlyEntities);

			foreach (var hit in allHits)
			{
				BaseEntity entity = hit.collider.GetComponent<BaseEntity>();

				// There is no ally check, so allies and the caster itself are hit too.
				if (!entity || !entity.HasOwner || !entity.HasHealthComponent || entity.HasBuildingComponent)
					continue;

				entity.HealthComponent.ChangeHealth(-damage, _entity, EDamageType.DT_Skill);
			}
		}

		ServerStopAbility();
		RpcStopAbility();
	}

	protected override void ClientStopAbility()
	{
		base.ClientStopAbility();
		Destroy(_spawnedObject);
	}

	protected override void ServerStopAbility()
	{
		base.ServerStopAbility();
	}
}
