/*
 * Fires its level action when a unit collider enters this trigger box and again on every physics
 * step it stays inside. The unit is recorded as TriggeringUnit before each call.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ContinuousUnitTripwire : BaseTripwire, IUnitTrigger, IComponentTrigger, ITrigger
{
	public LevelAction levelAction;

	#region IUnitTrigger

	public Entity_Unit TriggeringUnit
	{
		get; protected set;
	}

	#endregion

	private void OnTriggerEnter(Collider collider)
	{
		OnTripwire(collider);
	}

	private void OnTriggerStay(Collider collider)
	{
		OnTripwire(collider);
	}

	protected virtual void OnTripwire(Collider collider)
	{
		if (levelAction != null)
		{
			// TriggeringUnit is overwritten on every contact with whatever GetUnitEntity returns,
			// and the action runs only when that result is non-null.
			TriggeringUnit = collider.GetUnitEntity();
			if (TriggeringUnit != null)
			{
				if (enableDebugLogs)
				{
					Debug.Log("OnTripwire Continuous Unit: " + collider.transform.name);
				}
				levelAction.DoAction(this, false);
			}
		}
	}

	#region IComponentTrigger
	public Component TriggeringComponent
	{
		get { return this; }
	}
	#endregion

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
