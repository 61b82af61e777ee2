/*
 * On the server, fires one action when a unit enters this trigger box and another when it leaves.
 * It keeps a list of the units inside so threshold actions can respond to the count. Entering adds
 * the unit and listens for its death; leaving or dying removes it, and each change runs the
 * threshold check with the count before and after. With oneShot set, the first firing of either
 * action stops both handlers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class UnitTripwire : BaseTripwire, IUnitTrigger, IComponentTrigger, ITrigger
{
	public bool oneShot = false;
	private bool triggered = false;

	public LevelAction levelActionOnEnter;
	public LevelAction levelActionOnLeave;

	public List<ThreshHoldAction> aThreshHoldActions=new List<ThreshHoldAction>();

	/// <summary>
	/// Holds each unit once; its Count is the value the threshold actions see.
	/// </summary>
	protected List<BaseEntity> aEntitiesInside =new List<BaseEntity>();

	#region IUnitTrigger

	public Entity_Unit TriggeringUnit
	{
		get; protected set;
	}

	#endregion

	private void OnTriggerEnter(Collider collider)
	{
		OnTripwireEnter(collider);
	}

	private void OnTriggerExit(Collider collider)
	{
		OnTripWireLeave(collider);
	}

	protected virtual void OnTripwireEnter(Collider collider)
	{
		if(isServer==false)
		{
			return;
		}

		if (triggered && oneShot) return;
		// Units are tracked as inside only when an enter action is set; likewise, removal on leave
		// needs a leave action.
		if (levelActionOnEnter != null)
		{
			TriggeringUnit = collider.GetUnitEntity();
			if (TriggeringUnit != null)
			{
				if (enableDebugLogs)
				{
					Debug.Log("OnTripwire Unit: " + collider.transform.name);
				}
				triggered = true;
				levelActionOnEnter.DoAction(this, false);

				if(aEntitiesInside.Contains(TriggeringUnit)==false)
				{
					// The threshold check runs before the add: with two units inside, a third
					// gives CheckThreshHolds(2, 3).
					Utility.CheckThreshHolds(aEntitiesInside.Count, aEntitiesInside.Count+1, this, ref aThreshHoldActions);

					aEntitiesInside.Add(TriggeringUnit);
					TriggeringUnit.EventOnDeath.AddListener( OnEntityInsideDeath);
				}
			}
		}

		
	}

	protected virtual void OnTripWireLeave(Collider collider)
	{
		if (isServer == false)
		{
			return;
		}

		if (triggered && oneShot) return;
		if (levelActionOnLeave != null)
		{
			TriggeringUnit = collider.GetUnitEntity();
			if (TriggeringUnit != null)
			{
				if (enableDebugLogs)
				{
					Debug.Log("OnTripwire Unit: " + collider.transform.name);
				}
				triggered = true;
				levelActionOnLeave.DoAction(this, false);

				if (aEntitiesInside.Contains(TriggeringUnit))
				{
					Utility.CheckThreshHolds(aEntitiesInside.Count, aEntitiesInside.Count - 1, this, ref aThreshHoldActions);

					aEntitiesInside.Remove(TriggeringUnit);
					TriggeringUnit.EventOnDeath.RemoveListener(OnEntityInsideDeath);
				}
			}
		}
	}

	/// <summary>
	/// Removes a dead unit and steps the count down the same way leaving does.
	/// </summary>
	protected void OnEntityInsideDeath(BaseEntity source, BaseEntity killer)
	{
		if (aEntitiesInside.Contains(source))
		{
			Utility.CheckThreshHolds(aEntitiesInside.Count, aEntitiesInside.Count - 1, this, ref aThreshHoldActions);

			aEntitiesInside.Remove(source);
		}
	}

	public override List<TripwireError> CheckForErrors()
	{
		List<TripwireError> buffer = base.CheckForErrors();

		if (levelActionOnEnter == null && levelActionOnLeave == null)
		{
			buffer.Add(new TripwireError { errorMessage = "levelactions are null", severityLevel = ErrorSeverityLevel.ESL_Message, tripwireErrorTarget = gameObject });
		}

		return buffer;
	}

	#region IComponentTrigger

	public Component TriggeringComponent
	{
		get { return this; }
	}

	#endregion
}
