/*
 * Holds a networked integer for level scripting, plus two actions that change it. The Photon
 * stream sends iInt from the writing side and overwrites it on reading clients. SetValue and
 * ChangeValue both fire an increase or decrease action, pass the old and new values to the
 * threshold check, then store the value and refresh a linked objective's text. The two LevelAction
 * classes call them to add to the integer or set it.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class TripwireVariable : WarpartyNetworkBehaviour
{
	public abstract string GetString();
}

public class TripwireVariableInt : TripwireVariable, ITrigger
{
	public int iInt;

	public LevelAction oLevelActionOnIncrease;
	public LevelAction oLevelActionOnDecrease;

	public Objective objectiveToUpdate;

	public List<ThreshHoldAction> aThreshHoldActions = new List<ThreshHoldAction>();
	public override void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);

		if(stream.IsWriting)
		{
			stream.SendNext(iInt);
		}
		if(stream.IsReading)
		{
			iInt = (int)stream.ReceiveNext();
		}

	}
	public void SetValue(int iValue)
	{


		// Equal values do nothing. For example, with iInt at 3, SetValue(5) fires the increase
		// action, checks thresholds from 3 to 5, then stores 5.
		if (iInt != iValue)
		{
			if (iInt < iValue && oLevelActionOnIncrease != null)
			{
				oLevelActionOnIncrease.DoAction(this, false);
			}

			if (iInt > iValue && oLevelActionOnDecrease != null)
			{
				oLevelActionOnDecrease.DoAction(this, false);
			}

			// Both actions and the threshold check run before the assignment, so they still see
			// the old iInt.
			Utility.CheckThreshHolds(iInt, iValue, this, ref aThreshHoldActions);

			iInt = iValue;
			if (objectiveToUpdate != null)
			{
				objectiveToUpdate.FormatTextAndIcons(iInt.ToString());
				ObjectivesWindow.Instance.FormatText();
			}
		}
	}

	public void ChangeValue(int iChange)
	{

		if (iChange != 0)
		{
			if (iChange > 0 && oLevelActionOnIncrease != null)
			{
				oLevelActionOnIncrease.DoAction(this, false);
			}

			if (iChange < 0 && oLevelActionOnDecrease != null)
			{
				oLevelActionOnDecrease.DoAction(this, false);
			}

			Utility.CheckThreshHolds(iInt, iInt + iChange, this, ref aThreshHoldActions);

			iInt += iChange;
			if (objectiveToUpdate != null)
			{
				objectiveToUpdate.FormatTextAndIcons(iInt.ToString());
				ObjectivesWindow.Instance.FormatText();
			}
		}
	}

	public override string GetString()
	{
		return iInt.ToString();
	}
}

public class ChangeTripwireIntAction : LevelAction
{
	public TripwireVariableInt oTarget;
	
	[Header("Action settings")]
	public int iValue=1;
   	
   	public override void DoAction(ITrigger trigger, bool instantSequence)
   	{
		base.DoAction(trigger, instantSequence);

   		// A zero step is skipped here and again inside ChangeValue.
   		if(oTarget!=null && iValue!=0)
		{
			if(enableDebugLogs)
			{
				Debug.Log(name + " Adding " + iValue + " to " + oTarget.name);
			}
   			oTarget.ChangeValue(iValue);
   		}
   	}
}

public class SetTripwireIntAction : LevelAction
{
	public TripwireVariableInt oTarget;

	[Header("Action settings")]
	public int iValue = 1;

	public override void DoAction(ITrigger trigger, bool instantSequence)
	{
		base.DoAction(trigger, instantSequence);

		if (oTarget != null)
		{
			if(enableDebugLogs)
			{
				Debug.Log(name + " setting " + iValue + " to " + oTarget.name);
			}
			// SetValue ignores a value equal to the current one, so repeated sets fire nothing.
			oTarget.SetValue(iValue);
		}
	}
}
