/*
 * On the server, listens to the entity's take-damage event and runs every linked action when a hit
 * passes the damage-type filter and the source rules. A null source needs
 * bTriggerOnDamageSourceNull; any other source must pass the unit-type bitmask and the allied or
 * enemy flag.
 */
using UnityEngine;

public class EntityEffectTriggerOnDamageTakenComponent : EntityEffectTriggerComponent
{
	[Header("Damage taken filters")]
	public bool bTriggerOnDamageSourceAllied = true;
	public bool bTriggerOnDamageSourceEnemy = true;
	public bool bTriggerOnDamageSourceNull = true;
	[BitMask(typeof(UnitEntityType))]
	public UnitEntityType eEntityTypesToListenTo;
	[BitMask(typeof(EDamageType))]
	public EDamageType eDamageTypesToListenTo = EDamageType.Player_Ranged | EDamageType.Player_Melee;
	
	public override void ServerSideInit()
	{
		base.ServerSideInit();
		oEffect.oEntity.GetComponent<EntityHealthComponent>().EventOnTakeDamage.AddListener(OnDamageTaken);
	}

	/// <summary>
	/// Removing the listener stops later damage from firing actions once the effect is cleaned up.
	/// </summary>
	public override void ServerCleanupEffect()
	{
		base.ServerCleanupEffect();
		oEffect.oEntity.GetComponent<EntityHealthComponent>().EventOnTakeDamage.RemoveListener(OnDamageTaken);
	}

	protected void OnDamageTaken(BaseEntity source, float iAmount, EDamageType damagetype)
	{
		if (!Utility.CompareSourceToBitmask(damagetype, eDamageTypesToListenTo))
		{
			return;
		}

		// With a null source and the flag off, neither branch runs, so nothing fires.
		if (source == null && bTriggerOnDamageSourceNull)
		{
			oSource = null;
			foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
			{
				oAction.DoAction(this);
			}
		}
		else if (source != null)
		{
			oSource = source;
			if (!Utility.CompareSourceToBitmask(source.UnitEntityType, eEntityTypesToListenTo))
			{
				return;
			}

			if ((oSource.IsAllied(oEntity) && bTriggerOnDamageSourceAllied) ||
			    (!oSource.IsAllied(oEntity) && bTriggerOnDamageSourceEnemy))
			{
				foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
				{
					oAction.DoAction(this);
				}
			}
		}
	}
}
