/*
 * On the server, runs every linked action at fixed intervals through a coroutine, and optionally
 * once more at the moment of application. ResetEffect stops the running loop and starts the timing
 * over.
 */
using System.Collections;
using UnityEngine;

public class EntityEffectTickTriggerComponent : EntityEffectTriggerComponent
{
	[Header("Tick settings")]
	public float fTimeBetweenTicks = 0.2f;
	public bool bTickAtApplication = true;
	protected Coroutine tickRoutine;

	public override void ServerSideInit()
	{
		base.ServerSideInit();
		if (WarpartyNetworkBehaviour.isServer)
		{
			if (bTickAtApplication)
			{
				Tick();
			}
			
			tickRoutine = StartCoroutine(TickRepeater());
		}
	}
		

	private IEnumerator TickRepeater()
	{
		while (true)
		{
			if (WarpartyNetworkBehaviour.isServer)
			{
				// Because fTimeBetweenTicks is read on each pass, a changed interval applies from
				// the next wait.
				var CoroutineDelay = new WaitForSeconds(fTimeBetweenTicks);
				yield return CoroutineDelay;
				Tick();
			}
			else
			{
				break;
			}
		}
	}

	protected void Tick()
	{
		// Timed ticks have no causing entity, so the actions see a null source.
		oSource = null;
		foreach (EntityEffectActionComponent oAction in aEffectActionsToTrigger)
		{
			oAction.DoAction(this);
		}
	}
	
	//Reset the effect, regardless of != null laziness bypass
	public override void ResetEffect()
	{
		base.ResetEffect();
		
		if (tickRoutine != null)
		{
			StopCoroutine(tickRoutine);
		}
		
		if (bTickAtApplication)
		{
			Tick();
		}

		// StartCoroutine fails on an inactive or disabled behaviour, so the loop is restarted only
		// when active.
		if (isActiveAndEnabled)
		{
			tickRoutine = StartCoroutine(TickRepeater());
		}

	}
}
