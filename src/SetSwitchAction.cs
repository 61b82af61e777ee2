/*
 * Applies one setting to every switch in a list when triggered: toggle each one, or force all of
 * them on or off. Toggle flips each switch from its own state, so switches that start out of step
 * stay out of step. CheckForErrors flags a null list or null entries as errors and an empty list
 * as a warning.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetSwitchAction : LevelAction
{
    [Header("Switch settings")]
    [Tooltip("switch set type")]
    public ESwitchSetting eSwitchSetting;

    [Tooltip("List of switches to set")]
    public List<TripwireSwitch> aSwitches;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        // A null entry logs a warning and is skipped rather than stopping the rest of the list.
        foreach(var _switch in aSwitches)
        {
            if(_switch != null)
            {
                switch (eSwitchSetting)
                {
                    case ESwitchSetting.ESS_Toggle:
                        _switch.Toggle();
                    break;
                
                    case ESwitchSetting.ESS_Enable:
                        // Set raises the switch's change event only when the value actually
                        // differs, so enabling an already enabled switch is silent, while Toggle
                        // always raises it.
                        _switch.Set(true);
                    break;

                    case ESwitchSetting.ESS_Disable:
                        _switch.Set(false);
                    break;
                }
            }
            else
            {
                Debug.LogWarning("Attempting to toggle switch null", this);
            }
        }
    }

    public override List<TripwireError> CheckForErrors()
    {
        List<TripwireError> _ret = base.CheckForErrors();

        if(aSwitches == null)
        {
            _ret.Add(new TripwireError(){ errorMessage = "aSwitches is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
        }
        else if(aSwitches.Count < 1)
        {
            _ret.Add(new TripwireError(){ errorMessage = "no switches have been assigned", severityLevel = ErrorSeverityLevel.ESL_Warning, tripwireErrorTarget = this.gameObject});
        }
        else
        {
            foreach (var _switch in aSwitches)
            {
                if(_switch == null)
                {
                    _ret.Add(new TripwireError(){ errorMessage = "switch " + aSwitches.IndexOf(_switch) + " is null", severityLevel = ErrorSeverityLevel.ESL_Error, tripwireErrorTarget = this.gameObject});
                }
            }
        }

        return _ret;
    }
}
