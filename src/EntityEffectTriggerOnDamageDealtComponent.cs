/*
 * On the server, listens to the owner weapon's deal-damage event. It runs every linked action when
 * a hit passes three filters: the damage-type bitmask, the target's unit-type bitmask, and whether
 * the target is allied or an enemy.
 */
using UnityEngine;

public class EntityEffectTriggerOnDamageDealtComponent : EntityEffectTriggerComponent
{
	[Header("Damage dealt filters")]
	public bool bTriggerOnDamageTargetAllied = true;
	public bool bTriggerOnDamageTargetEnemy = true;
	[BitMask(typeof(UnitEntityType))]
	public UnitEntityType eEntityTypesToListenTo;
	[BitMask(typeof(EDamageType))]
	public EDamageType eDamageTypesToListenTo = EDamageType.Player_Ranged | EDamageType.Player_Melee;
	private EntityWeaponComponent m_oWeaponcomp;

	/// <summary>
	/// Fetched once from the owning entity and cached on first use.
	/// </summary>
	public EntityWeaponComponent oWeaponcomp
	{
		get
		{
			if (m_oWeaponcomp == null)
			{
				m_oWeaponcomp = oEffect.oEntity.WeaponComponent;
			}

			return m_oWeaponcomp;
		}
	}
	
	public override void ServerSideInit()
	{
		base.ServerSideInit();
		oWeaponcomp.EventOnDealDamage.AddListener(OnDealDamage);
	}


	protected void OnDealDamage(BaseEntity target, float damage, EDamageType type)
	{
		if (!Utility.CompareSourceToBitmask(type, eDamageTypesToListenTo))
		{
			return;
		}

		if (target != null)
		{
			// oSource is set before the unit-type check, so a rejected target still remains as the
			// source.
			oSource = target;
			if (!Utility.CompareSourceToBitmask(oSource.UnitEntityType, eEntityTypesToListenTo))
			{
				return;
			}

			if ((oSource.IsAllied(oEntity) && bTriggerOnDamageTargetAllied) ||
			    (!oSource.IsAllied(oEntity) && bTriggerOnDamageTargetEnemy))
			{
				foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
				{
					oAction.DoAction(this);
				}
			}
		}
	}
}
