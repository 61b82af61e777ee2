/*
 * Gives an allied unit a buff, marked by the HasElderMedicBuff flag on its health component.
 * UseAbility refuses targets that already carry the flag. ServerUseAbility sets the flag, starts
 * the base timed stop and subscribes to the caster's own death. ServerStopAbility, reached by the
 * timer or by that death, unsubscribes and clears the flag. _targettedEntity links use to stop.
 */
using UnityEngine;

public class AbilityElderMedic : UnitActiveAbility
{
	/// <summary>
	/// Target whose flag is cleared on stop; null while the ability is inactive.
	/// </summary>
	private BaseEntity _targettedEntity;

	public override void UseAbility(BaseEntity target)
	{
		// Keeps a second medic from reapplying the buff while one is active.
		if (target.HealthComponent.HasElderMedicBuff)
			return;

		base.UseAbility(target);
	}

	protected override void ServerUseAbility(BaseEntity target)
	{
		base.ServerUseAbility(target);
		this._targettedEntity = target;

		if (this._targettedEntity && this._targettedEntity.HasHealthComponent)
		{
			this._targettedEntity.HealthComponent.HasElderMedicBuff = true;
		    StartCoroutine(StopAbilityInTime());
        }

		// The caster's death ends the buff early. This listener is added even when the target had
		// no health component and no timer was started.
		this._entity.EventOnDeath.AddListener(this.OnElderMedicDeath);
	}

	private void OnElderMedicDeath(BaseEntity entity, BaseEntity source)
	{
		ServerStopAbility();
		RpcStopAbility();
	}

	protected override void ClientUseAbility(BaseEntity target)
	{
		base.ClientUseAbility(target);
		var go = Instantiate(EffectToPlayOnActivate, target.transform);
		// Timed by Duration and not removed by ClientStopAbility, so the effect can outlast an
		// early stop.
		Destroy(go, Duration);
	}

	protected override void ClientStopAbility()
	{
		base.ClientStopAbility();
	}

	protected override void ServerStopAbility()
	{
		base.ServerStopAbility();
		// Unsubscribing keeps a later death from stopping a finished ability again.
		this._entity.EventOnDeath.RemoveListener(this.OnElderMedicDeath);

		if (this._targettedEntity && this._targettedEntity.HasHealthComponent)
			this._targettedEntity.HealthComponent.HasElderMedicBuff = false;

		this._targettedEntity = null;
	}

	public override void HandleTargetableAbility()
	{
		RaycastHit hit;
		Ray ray = GameCamera.MainCamera.ScreenPointToRay(Input.mousePosition);

		if (Physics.Raycast(ray, out hit, 1000f, 1 << LayerMask.NameToLayer("Entity")))
		{
			BaseEntity target = hit.collider.GetComponent<BaseEntity>();

			// Accepts any allied entity other than the caster. There is no visibility or building
			// check here.
			if (target && target != this._entity && target.IsAllied(this._entity))
			{
				HumanPlayer.ShouldShowCursor = true;
				if (InputController.Instance.GetButtonDown("SelectBuildSkill"))
				{
					// Uses the same nearest-caster choice as the damage abilities: same type, off
					// cooldown, strictly closer. No alert is shown.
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

}
