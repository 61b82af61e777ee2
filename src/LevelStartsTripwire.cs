/*
 * Fires its level action once after the level has loaded: the coroutine polls the static loaded
 * flag each frame, then waits one more frame before calling the action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelStartsTripwire : BaseTripwire, ITrigger
{
	public LevelAction levelAction;

	protected override void Start()
	{
		StartCoroutine(WaitTillLevelLoaded());
	}

	protected IEnumerator WaitTillLevelLoaded()
	{
		while(s_levelHasLoaded==false)
		{
			yield return null;
		}
		yield return null;

		if(levelAction!=null)
		{
			if (enableDebugLogs)
			{
				Debug.Log("LevelStartsTripwire DoAction");
			}
			levelAction.DoAction(this, false);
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
