/*
 * Deals damage over time to one enemy picked with the mouse. HandleTargetableAbility reads the
 * local player's input, picks which selected caster fires, and calls UseAbility. On the server,
 * ServerUseAbility starts StopAbilityInTime, which applies the ticks and then stops the ability on
 * the server and through RpcStopAbility. On clients, ClientUseAbility parents the activation
 * effect to the target, and ClientStopAbility destroys that same _spawnedObject.
 */
using System.Collections;
using UnityEngine;

public class AbilityDarkShaman : UnitActiveAbility
{
	/// <summary>
	/// Counts the tick on application too: with the defaults, 3 ticks of 75 give 225 damage, at 0
	/// s, 1 s and 2 s.
	/// </summary>
	public int AmountOfTicks = 3;
	public int AmountOfDamagePerTick = 75;
	public float TimeBetweenTicks = 1f;
	public bool HasTickOnApplication = true;

	protected override void ServerUseAbility(BaseEntity target) 
	{
		base.ServerUseAbility(target);
		StartCoroutine(this.StopAbilityInTime(target));
	}

	protected override void ClientUseAbility(BaseEntity target)
	{
		base.ClientUseAbility(target);
		_spawnedObject = Instantiate(EffectToPlayOnActivate, target.transform);
	}

	public override void HandleTargetableAbility()
	{
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		if (Physics.Raycast(ray, out hit, 1000f, 1 << LayerMask.NameToLayer("Entity")))
		{
			BaseEntity target = hit.collider.GetComponent<BaseEntity>();

			// Valid targets are visible, non-allied, non-building entities that are neither
			// crystals nor berry bushes. Anything else hides the ability cursor.
			if (target && !target.HasBuildingComponent && !target.IsAllied(this._entity) && target.bIsVisible &&
			    target.BuildingEntityType != BuildingEntityType.ET_Crystal && target.BuildingEntityType != BuildingEntityType.ET_BerryBush)
			{
				HumanPlayer.ShouldShowCursor = true;
				if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
				{
					// Starts with this unit and switches only to a selected unit of the same type,
					// off cooldown, that is strictly closer. For example, with this caster 10 away
					// and another 6 away, the one at 6 fires.
					BaseEntity bestEntity = this._entity;
					float cDistance = bestEntity.DistanceToEntity(target);
					foreach (BaseEntity entity in WarpartyPlayer.Local.oSelected)
					{
						float distance = entity.DistanceToEntity(target);
						if (entity.UnitEntityType == this._entity.UnitEntityType &&
							!entity.ActiveAbility.IsOnCooldown &&
							distance < cDistance)
						{
							cDistance = distance;
							bestEntity = entity;
						}
					}

					if (bestEntity)
					{
						bestEntity.ActiveAbility.UseAbility(target);
					}
					else
					{
						AlertManager.Instance.ShowAlert(AlertManager.AlertType.InvalidTarget, null, string.Empty, string.Empty);
					}
				}
			}
			else
			{
				HumanPlayer.ShouldShowCursor = false;
			}
		}
		else
		{
			HumanPlayer.ShouldShowCursor = false;
		}
	}

	protected IEnumerator StopAbilityInTime(BaseEntity target) 
	{
		// Raised once at the start, before any damage and whether or not the first tick applies.
		target.HealthComponent.EventOnTakeDamage.Invoke(_entity, this.AmountOfDamagePerTick, EDamageType.DT_Skill);

		// When this is false, the loop below still runs only AmountOfTicks - 1 times, so only 2 of
		// the default 3 ticks deal damage.
		if (HasTickOnApplication)
		{
		    // Checked before each tick, because the target can be destroyed or die between waits.
		    // Dead targets take no more damage.
		    if (target != null && target.HasHealthComponent)
		    {
		        if (!target.HasAnimatorHandler || !target.AnimatorHandler.IsDead)
		        {
		            target.HealthComponent.ChangeHealth(-AmountOfDamagePerTick, _entity, EDamageType.DT_Skill);
		        }
		    }
		}

		for (int i = 0; i < AmountOfTicks - 1; i++) 
		{
			yield return new WaitForSeconds(TimeBetweenTicks);
			if (target != null && target.HasHealthComponent)
			{
				if (!target.HasAnimatorHandler || !target.AnimatorHandler.IsDead)
				{
					target.HealthComponent.ChangeHealth(-AmountOfDamagePerTick, _entity, EDamageType.DT_Skill);
				}
			}
		}
			
		// Runs after the last tick: server stop first, then the stop RPC.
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
