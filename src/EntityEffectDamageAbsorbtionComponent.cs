/*
 * A damage shield on an effect. The server sets its starting value, incoming damage is subtracted
 * from it, and only the overflow is passed back to the caller. The remaining value is sent to
 * clients through Photon serialization.
 */
using Photon.Pun;
using UnityEngine;

public class EntityEffectDamageAbsorbtionComponent : EntityEffectComponent
{
	[Header("Damage shield effects")]
	public float fShieldValue = 50;
	public bool bDestroyEffectOnShieldDepleted = true;
	[SerializeField]
	protected float fShieldValueRemaining;
	public bool bShieldValueIsPercentageMaxHealth = false;
	
	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
		
		if (stream.IsWriting)
		{
			stream.SendNext(fShieldValueRemaining);
		}

		if (stream.IsReading)
		{
			fShieldValueRemaining = (float) stream.ReceiveNext();
		}
	}

	public override void ServerSideInit()
	{
		base.ServerSideInit();
		if (bShieldValueIsPercentageMaxHealth)
		{
			// Here fShieldValue acts as a fraction of max health, e.g. max health 400 and 0.25
			// give 100 shield.
			fShieldValueRemaining = oEntity.HealthComponent.GetMaxHealth() * fShieldValue;
		}
		else
		{
			fShieldValueRemaining = fShieldValue;
		}
	}

	public virtual float GetShieldValue()
	{
		return fShieldValueRemaining;
	}
	
	public virtual void AbsorbDamage(ref byte fDamageref)
	{
		// Example: 30 shield and 50 damage leave −20, so 20 damage is written back through the ref
		// and the shield is set to 0. Otherwise the whole hit is absorbed.
		fShieldValueRemaining -= fDamageref; 
		
		if (fShieldValueRemaining < 0)
		{
			fDamageref = (byte) Mathf.Abs(fShieldValueRemaining);
			fShieldValueRemaining = 0;
			if (bDestroyEffectOnShieldDepleted)
			{
				oEffect.KillEffect();
			}	
		}
		else
		{
			fDamageref = 0;
		}
	}
}
