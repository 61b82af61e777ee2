/*
 * Level action that passes its integer, as text, to one objective's FormatTextAndIcons and then
 * refreshes the objectives window.
 */
using UnityEngine;

public class UpdateObjectiveValueAction : LevelAction
{
    [Header("increase or decrease value by a number")]
    public int value;
    public Objective targetObjective;

    public override void DoAction(ITrigger trigger, bool instantSequence = false)
    {
        base.DoAction(trigger, instantSequence);

        if (targetObjective != null)
        {
            if (enableDebugLogs)
            {
                OutputDebugLog("UpdateObjectiveValueAction update objective: " + targetObjective.name + " to value:  " + value);
            }
            targetObjective.FormatTextAndIcons(value.ToString());
        }
        else
        {
            OutputDebugLogwarning("Attempted to update objective but it was null");
        }
        // The window is refreshed even when no objective is set.
        ObjectivesWindow.Instance.FormatText();
    }
}
