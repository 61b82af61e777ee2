/*
 * Runs a list of level actions in turn on the server, each after its own delay counted from the
 * previous action. DoAction starts a run from INITIAL and stores the trigger, Update fires the due
 * actions with it, and ChangeState resets the counters or destroys the component. At the end of
 * the list infiniteLoop wraps round, repeatable returns to INITIAL to wait for the next DoAction,
 * and otherwise the plan removes itself.
 */
using UnityEngine;

public class ActionPlan : LevelAction
{
	#region INSPECTORSETTINGS
	[Header("Actionplan settings")]
	//Should this plan repeat infinitely?
	[Tooltip("Should this actionplan loop infinitely?")]
	public bool infiniteLoop;
	//Do this plan multiple times?
	[Tooltip("Can this actionplan be performed multiple times?")]
	public bool repeatable;
	//The actions to start
	[HideInInspector]
	public ActionItem[] plan;
	//Should we wait for actions before starting the next one?
	[HideInInspector]
	public bool dontWait;
	#endregion
	#region INTERNALSTUFF
	private State state;
	/// <summary>
	/// Seconds since the last action fired. It is set back to 0 after each one, so leftover time is
	/// dropped and every delay counts from the previous action.
	/// </summary>
	float timeTowardsNextAction;
	int currentSpawnIndex;
    ITrigger trigger;
    #endregion
    #region FUNCTIONALITY
    protected override void  Update ()
	{
		base.Update ();

		if(!WarpartyNetworkBehaviour.isServer)
			return;

		if(state == State.EXECUTING_PLAN)
		{
			timeTowardsNextAction += Time.deltaTime;
			// Several actions can fire in one frame. With delays 1, 0 and 2, item 0 fires once a
			// second has passed, item 1 fires in the same pass because 0 >= 0, and item 2 waits
			// two more seconds.
			while(timeTowardsNextAction >= plan[currentSpawnIndex].delay)
			{
				if(plan[currentSpawnIndex].levelAction != null)
					plan[currentSpawnIndex].levelAction.DoAction(trigger, instantSequence);

				timeTowardsNextAction = 0;
				currentSpawnIndex++;
				if(plan.Length <= currentSpawnIndex)
				{
					if(infiniteLoop)
					{
						// An infinite loop wraps round and waits for the next frame, so a plan whose
						// delays are all zero still leaves the while loop.
						currentSpawnIndex = 0;
						break;
					}
					else
					{
						if(repeatable)
						{
							currentSpawnIndex = 0;
							// A repeatable plan idles in INITIAL until DoAction is called again.
							ChangeState(State.INITIAL);
							break;
						}
						else
						{
							ChangeState(State.DONE);
							break;
						}
					}
						
				}
			}
		}
	}
	#endregion
	#region INTERFACE
	public override void DoAction (ITrigger trigger, bool instantSequence)
	{
        base.DoAction (trigger, instantSequence);
		// While a run is in progress, calls do nothing beyond base.DoAction.
		if(state == State.INITIAL)
		{
			if(plan == null || plan.Length == 0)
			{
				if(enableDebugLogs)
				{
					Debug.LogWarning("Trying to execute a null plan for => "+gameObject.name);
				}
				return;
			}
            this.trigger = trigger;
            ChangeState(State.EXECUTING_PLAN);
		}
	}

	public void Stop()
	{
		if(state == State.EXECUTING_PLAN)
		{
			// Stop ends a run the same way as reaching the end of the list, except that an
			// infinite loop also returns to INITIAL instead of wrapping round.
			if(repeatable || infiniteLoop)
			{
				currentSpawnIndex = 0;
				ChangeState(State.INITIAL);
			}
			else
			{
				ChangeState(State.DONE);
			}
		}
	}

	void ChangeState(State newState)
    {
        // Destroy(this) removes only this component, at the end of the frame, so its Update stops
        // running.
        if (newState == State.DONE)
        {
            //Destroy the event
            Destroy(this);
        }
        else if (newState == State.EXECUTING_PLAN)
        {
            timeTowardsNextAction = 0;
            currentSpawnIndex = 0;
        }
        state = newState;
    }

    public override System.Collections.Generic.List<TripwireError> CheckForErrors ()
	{
		System.Collections.Generic.List<TripwireError> oErrors = base.CheckForErrors ();

		if (plan == null)
			oErrors.Add(new TripwireError(){errorMessage = "Actionplan is null", severityLevel = ErrorSeverityLevel.ESL_Warning, tripwireErrorTarget = gameObject});
		else
		{
			if (plan.Length < 1)
				oErrors.Add(new TripwireError(){errorMessage = "Actionplan has no actions", severityLevel = ErrorSeverityLevel.ESL_Warning, tripwireErrorTarget = gameObject});
			else
			{
				foreach (ActionItem oAction in plan)
				{
					if (oAction == null)
						oErrors.Add (new TripwireError () {errorMessage = "action in actionplan is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = gameObject});
					else if (oAction.levelAction == null)
						oErrors.Add (new TripwireError () {errorMessage = "levelaction in actionplan is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = gameObject});
				}
			}
		}

		return oErrors;
	}

	public override void Skip ()
	{
		base.Skip ();

		// The zeroed delays stay in the plan. The remaining actions fire on the next Update, and
		// any later run of a repeatable or looping plan also has no waits.
		foreach(ActionItem a in plan)
		{
			if (a != null)
				a.delay = 0;
		}
	}
	#endregion

	#region INTERNALCLASSES

	enum State
	{
		INITIAL,
		EXECUTING_PLAN,
		DONE
	}
	#endregion
}
