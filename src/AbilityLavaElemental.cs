/*
 * Temporarily speeds up and armors the caster with its weapon ranges zeroed, then ends in an
 * explosion. ServerUseAbility adds a move-speed modifier, raises armor, saves and zeroes the
 * ranges, and starts the base timed stop. ServerStopAbility removes the speed modifier, restores
 * the ranges, schedules the armor drop after TimeUntilArmorReset, and, if the caster is alive,
 * damages nearby enemies and itself. PrevMinRange and PrevMaxRange carry the ranges between the
 * two calls.
 */
using UnityEngine;
using System.Collections;

public class AbilityLavaElemental : UnitActiveAbility
{
	public float TimeUntilArmorReset = 3f;
	public float MovementSpeed = 1f;
	/// <summary>
	/// Added with byte arithmetic that wraps: armor 240 plus 25 becomes 9, not 265.
	/// </summary>
	public byte ArmorValueIncrease = 25;
	public float AoERange = 8f;
	public float DamageToInflict = 50f;
	public float DamageToInflictToSelfOnExplosion = 25f;

	private float PrevMinRange;
	private float PrevMaxRange;

	private EntityMoveBehaviourAstar.MoveSpeedModifierDescription movementMod;

	protected override void Start()
	{
		base.Start();
	}

	protected override void ServerUseAbility()
	{
		base.ServerUseAbility();
		this.movementMod = new EntityMoveBehaviourAstar.MoveSpeedModifierDescription
		{
			modIdentifier = "AbilityLavaElemental",
			modPriority = 5,
			modValue = MovementSpeed,
			modType = EntityMoveBehaviourAstar.MoveSpeedModifierDescription.ModifierType.ADD
		};
		_entity.AIBehaviour.MoveBehaviourAstar.AddMoveSpeedModifier(gameObject, movementMod);

		// Clearing the action target drops the current attack order when the ability starts.
		_entity.WarpartyBehaviour.ActionTarget = null;
		_entity.HealthComponent.SetArmor((byte)(_entity.HealthComponent.Armor + ArmorValueIncrease));

		// A zero range leaves the saved field untouched, so the value from an earlier use stays
		// there.
		if (_entity.WeaponComponent.MinimumRange != 0)
			PrevMinRange = _entity.WeaponComponent.MinimumRange;

		if (_entity.WeaponComponent.MaximumRange != 0)
			PrevMaxRange = _entity.WeaponComponent.MaximumRange;

		_entity.WeaponComponent.SetMinimumRange(0);
		_entity.WeaponComponent.SetMaximumRange(0);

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
		Destroy(_spawnedObject, 3f);
	}

	protected override void ServerStopAbility()
	{
		base.ServerStopAbility();
		// Armor stays raised for TimeUntilArmorReset seconds after the rest is undone.
		StartCoroutine(this.StopArmorGainInTime());
		_entity.AIBehaviour.MoveBehaviourAstar.RemoveMoveSpeedModifier(gameObject, this.movementMod);
		// The ranges were 0 during the ability, so adding the saved values restores them: 0 + 6
		// gives back 6.
		_entity.WeaponComponent.SetMinimumRange(_entity.WeaponComponent.MinimumRange + PrevMinRange);
		_entity.WeaponComponent.SetMaximumRange(_entity.WeaponComponent.MaximumRange + PrevMaxRange);

		// The explosion happens only for a caster that has an animator handler and is not dead.
		if (_entity.HasAnimatorHandler)
		{
			if (!_entity.AnimatorHandler.IsDead)
			{
				RaycastHit[] allHits;
				allHits = Physics.SphereCastAll(transform.position, AoERange, -transform.up, WarpartySettings.fMouseOverDistance, Utility.RayCastOnlyEntities);

				foreach (var hit in allHits)
				{
					BaseEntity entity = hit.collider.GetComponent<BaseEntity>();

					if (!entity || !entity.HasHealthComponent || entity == this._entity || entity.IsAllied(this._entity))
						continue;

					float damage = DamageToInflict;
					// Villagers take half damage: 50 becomes 25.
					if (entity.UnitEntityType == UnitEntityType.ET_Villager)
					{
						damage = damage * 0.5f;
					}

					// Health is set directly, then the damage event is raised with the same
					// amount.
					entity.HealthComponent.SetHealth(entity.HealthComponent.GetHealth() - damage);
					entity.HealthComponent.EventOnTakeDamage.Invoke(_entity, damage, EDamageType.DT_Skill);
				}

				_entity.HealthComponent.SetHealth(_entity.HealthComponent.GetHealth() - DamageToInflictToSelfOnExplosion);
			}
		}
	}

	IEnumerator StopArmorGainInTime()
	{
		yield return new WaitForSeconds(TimeUntilArmorReset);
		// Subtracts with the same byte wrap, so a wrapped raise returns to the original armor: 9 -
		// 25 wraps to 240.
		_entity.HealthComponent.SetArmor((byte)(_entity.HealthComponent.Armor - ArmorValueIncrease));
	}


}
