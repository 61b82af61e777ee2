/*
 * Fires one level action when every listed switch has its bState set, and a second action whenever
 * a switch change leaves them not all set. On client start it checks the switches once, then
 * subscribes to each switch's change event. Every later change re-runs the same all-set check over
 * the whole list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ANDGateTripwire : BaseTripwire, ITrigger
{
	[Header("Tripwire settings")]
	public LevelAction	oLevelActionOnValid;
	public LevelAction	oLevelActionOnChangeButInvalid;
	
	[Header("Switch Settings")]
	public List<TripwireSwitch>	aSwitches=new List<TripwireSwitch>();
	
	public override void OnStartClient()
	{
		base.OnStartClient();
		
		if(CheckValid())
		{
			if(	oLevelActionOnValid != null	)
			{
				oLevelActionOnValid.DoAction(this, false);
			}
		}
		
		foreach(TripwireSwitch switchToListenTo in aSwitches)
		{
			switchToListenTo.EventOnSwitchChanged.AddListener(OnSwitchChanged);	
		}
	}

	/// <summary>
	/// Returns false at the first switch whose bState is false. An empty list passes, so with no
	/// switches the valid action fires at start if it is set.
	/// </summary>
	bool CheckValid()
	{
		foreach(TripwireSwitch switchToCheck in aSwitches)
		{
			if(switchToCheck.bState==false)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Runs on each switch change. The valid action fires on every change that ends all set, not
	/// only the first time.
	/// </summary>
	void OnSwitchChanged(bool bOldValue)
	{
		if( CheckValid() )
		{
			if(	oLevelActionOnValid !=null	)
			{
				oLevelActionOnValid.DoAction(this, false);
			}
		}
		else if( oLevelActionOnChangeButInvalid != null )
		{
			oLevelActionOnChangeButInvalid.DoAction(this, false);
		}
	}
		
	public override List<TripwireError> CheckForErrors()
	{
		List<TripwireError> buffer = base.CheckForErrors();

		if (oLevelActionOnValid == null && oLevelActionOnChangeButInvalid == null)
		{
			buffer.Add(new TripwireError { errorMessage = "levelactions are null", severityLevel = ErrorSeverityLevel.ESL_Message, tripwireErrorTarget = gameObject });
		}
		
		if(aSwitches.Count < 1)
		{
			buffer.Add(new TripwireError { errorMessage = "no switches to listen to", severityLevel = ErrorSeverityLevel.ESL_Message, tripwireErrorTarget = gameObject });
		}
		else
		{
			foreach(TripwireSwitch switchid in aSwitches)
			{
				if(switchid == null)
				{
					buffer.Add(new TripwireError { errorMessage = "switch is null", severityLevel = ErrorSeverityLevel.ESL_Message, tripwireErrorTarget = gameObject });
				}
			}
		}

		return buffer;
	}

}
