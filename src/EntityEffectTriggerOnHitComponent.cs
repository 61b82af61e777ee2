/*
 * Filters like the damage-taken trigger but is fed by the health component's on-hit event. On the
 * server, each hit that passes the damage-type bitmask and the null, unit-type and allied or enemy
 * source rules runs every linked action.
 */
using UnityEngine;

public class EntityEffectTriggerOnHitComponent : EntityEffectTriggerComponent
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
		oEffect.oEntity.GetComponent<EntityHealthComponent>().EventOnHit.AddListener(OnHitTaken);
	}

	public override void ServerCleanupEffect()
	{
		base.ServerCleanupEffect();
		// Unsubscribing at cleanup stops hits from firing actions after the effect ends.
		oEffect.oEntity.GetComponent<EntityHealthComponent>().EventOnHit.RemoveListener(OnHitTaken);
	}

	protected void OnHitTaken(BaseEntity source, float iAmount, EDamageType damagetype)
	{
		if (!Utility.CompareSourceToBitmask(damagetype, eDamageTypesToListenTo))
		{
			return;
		}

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
			// The source is kept even when the unit-type check then rejects it.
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
