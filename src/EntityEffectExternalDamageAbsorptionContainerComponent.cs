/*
 * An aura that shares one shield pool among nearby entities. Each DoAction gives every matching
 * entity within fRange the aura effect, and its external absorption component points back here, so
 * damage on any of them drains this one pool. Entities that move out of range lose the effect.
 * When the owner dies or this component is destroyed, every tracked entity loses it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityEffectExternalDamageAbsorptionContainerComponent : EntityEffectActionComponent
{

	public EntityEffectExternalDamageAbsorbtionComponent oEffectToApplyAsAura;
	
	[Range(0, 200)]public float fShieldValue = 50;
	public bool bDestroyEffectOnShieldDepleted = true;
	/// <summary>
	/// The pool is stored as a byte, so it holds 0 to 255; fShieldValue's 0–200 range fits inside
	/// that.
	/// </summary>
	protected byte fShieldValueRemaining;
	[Header("Aura settings")]
	[Tooltip("the range from the object for an aura to apply, a value of 0 means that this aura is global")]
	public float fRange = 5;
	public AffectedDesc oAffectedDesc = new AffectedDesc();
	protected List<BaseEntity> aAffectedEntities = new List<BaseEntity>();
	
	public override void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
		
		if (stream.IsWriting)
		{
			stream.SendNext(fShieldValueRemaining);
		}

		if (stream.IsReading)
		{
			fShieldValueRemaining = (byte) stream.ReceiveNext();
		}
	}

	public float GetShieldValue()
	{
		return fShieldValueRemaining;
	}
	
	public override void ServerSideInit()
	{
		// The cast drops any fraction, e.g. 49.9 becomes 49.
		fShieldValueRemaining = (byte) fShieldValue;
		oEntity.EventOnDeath.AddListener(OnEntityDied);
	}

	public virtual void AbsorbDamage(ref byte fDamageref)
	{
		// The sum is computed as an int, so a hit larger than the pool goes negative instead of
		// wrapping. For example, 40 left and 60 damage give −20, so 20 damage passes through and
		// the pool empties.
		int iRemaining = fShieldValueRemaining - fDamageref;
		
		if (iRemaining < 0)
		{
			fDamageref = (byte) Mathf.Abs(iRemaining);
			fShieldValueRemaining = 0;
			if (bDestroyEffectOnShieldDepleted)
			{
				oEffect.KillEffect();
			}	
		}
		else
		{
			fShieldValueRemaining = (byte) iRemaining;
			fDamageref = 0;
		}
	}

	public override void DoAction(EntityEffectTriggerComponent trigger)
	{
		var potentialAffectedTargets = LevelCollectionManager.Instance.aAllEntities.Where(d =>
			oAffectedDesc.IsAffected(oEntity, d));

		foreach (BaseEntity target in potentialAffectedTargets)
		{
			if (!aAffectedEntities.Contains(target))
			{
				// A range of 0 or less skips the distance check, so the aura applies at any
				// distance.
				if (fRange <= 0 || oEntity.DistanceToEntity(target) <= fRange)
				{

					EntityEffectExternalDamageAbsorbtionComponent eff = 
						target.ApplyEntityEffect(oEffectToApplyAsAura.oEffect, oEntity)
							.GetComponent<EntityEffectExternalDamageAbsorbtionComponent>();

					// Without this link, the applied component's shield calls would have no pool
					// to read or drain.
					eff.container = this;

					aAffectedEntities.Add(target);
				}
			}else if (aAffectedEntities.Contains(target) && 
			          fRange > 0 && oEntity.DistanceToEntity(target) > fRange)
			{
				var ahEffect = target.GetEffectByName(oEffectToApplyAsAura.oEffect.sName);
				if (ahEffect != null)
				{
					ahEffect.KillEffect();
				}
				aAffectedEntities.Remove(target);
			}
		}
	}

	/// <summary>
	/// Only the server removes the effects here, and the tracked list keeps its entries.
	/// </summary>
	public void OnEntityDied(BaseEntity source, BaseEntity killSource)
	{
		if (WarpartyNetworkBehaviour.isServer)
		{
			foreach (BaseEntity entity in aAffectedEntities)
			{
				var ahEffect = entity.GetEffectByName(oEffectToApplyAsAura.oEffect.sName);
				if (ahEffect != null)
				{
					ahEffect.KillEffect();
				}
			}
		}
	}

	private void OnDestroy()
	{
		foreach (BaseEntity entity in aAffectedEntities)
		{
			var ahEffect = entity.GetEffectByName(oEffectToApplyAsAura.oEffect.sName);
			if (ahEffect != null)
			{
				ahEffect.KillEffect();
			}
		}
	}
}
