/*
 * A server-side stealth timer for an effect. Taking damage, or any change of animator state,
 * either ends the whole effect or, when the cancel flag is set instead, restarts the timer.
 * ShouldBeStealthed returns true once fTimeTillBackToStealth seconds have passed with no such
 * break.
 */
using UnityEngine;
using UnityEngine.Events;

public class EntityEffectStealthComponent : EntityEffectComponent
{
	public bool bDestroyEffectOnDamageTaken = true;
	public bool bDestroyEffectOnActionTaken = true;
	public bool bCancelStealthOnDamageTaken = true;
	public bool bCancelStealthOnActionTaken = true;
	public float fTimeTillBackToStealth = 3;
	protected float fLastStealthBreakTimeStamp;

	public override void ServerSideInit()
	{
		base.ServerSideInit();

		// Starting the timer at init means stealth begins only after the delay; e.g. init at 10 s
		// with a delay of 3 gives stealth after 13 s.
		fLastStealthBreakTimeStamp = Time.time;
		oEffect.oEntity.HealthComponent.EventOnTakeDamage.AddListener(OnDamageTaken);
		oEffect.oEntity.AnimatorHandler.EventChangedAnimatorState.AddListener(OnChangedAnimState);
	}

	public void OnChangedAnimState(EntityAnimatorEventHandler.EAnimatorState prevState, EntityAnimatorEventHandler.EAnimatorState currentState, EntityAnimatorEventHandler oComp)
	{
		if (bDestroyEffectOnActionTaken)
		{
			oEffect.KillEffect();
		}else if (bCancelStealthOnActionTaken)
		{
			fLastStealthBreakTimeStamp = Time.time;
		}
	}

	protected void OnDamageTaken(BaseEntity source, float iAmount, EDamageType damagetype)
	{
		if (bDestroyEffectOnDamageTaken)
		{
			oEffect.KillEffect();
		}else if (bCancelStealthOnDamageTaken)
		{
			fLastStealthBreakTimeStamp = Time.time;
		}
	}

	public override void ServerCleanupEffect()
	{
		base.ServerCleanupEffect();
		// Unhooking here stops the effect from being killed, or its timer reset, after it has
		// ended.
		oEffect.oEntity.HealthComponent.EventOnTakeDamage.RemoveListener(OnDamageTaken);
		oEffect.oEntity.AnimatorHandler.EventChangedAnimatorState.RemoveListener(OnChangedAnimState);
	}

	public bool ShouldBeStealthed()
	{
		return fLastStealthBreakTimeStamp + fTimeTillBackToStealth < Time.time;
	}
}
