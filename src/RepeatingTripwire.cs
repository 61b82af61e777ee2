/*
 * Fires its level action every interval seconds, with the first call after initialDelay. If no
 * action is set when a call falls due, the GameObject is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class RepeatingTripwire : BaseTripwire, ITrigger
{
	public float interval = 1f;
	public float initialDelay;
	public LevelAction levelAction;
	
	float timePassed;

	protected override void Awake()
	{
		// Pre-loads the timer: with interval 1 and delay 0.3 it starts at 0.7, so the first call
		// comes 0.3 seconds in; a delay of 0 fires on the first frame.
		timePassed = interval - initialDelay;	
	}

	private void Update()
	{
		timePassed += Time.deltaTime;
		if(timePassed >= interval)
		{	
			timePassed -= interval;
			if(levelAction != null)
			{
				if (enableDebugLogs)
				{
					Debug.Log("RepeatingTripwire DoAction");
				}
				levelAction.DoAction(this, false);
			}
			else
			{
				Destroy(gameObject);
			}
		}	
	}
	
	public override List<TripwireError> CheckForErrors()
	{
		List<TripwireError> buffer = base.CheckForErrors();

		if (levelAction == null)
		{
			buffer.Add(new TripwireError { errorMessage = "levelaction is null", severityLevel = ErrorSeverityLevel.ESL_Message, tripwireErrorTarget = gameObject });
		}

		return buffer;
	}
}
