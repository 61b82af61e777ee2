/*
 * Level action that moves each listed objective to nextState, logs and skips null entries, then
 * refreshes the objectives window once after the loop.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpdateObjectiveAction : LevelAction
{
    [Header("Update objective action")]
    public ObjectiveState nextState = ObjectiveState.Active;
    public List<Objective> aTargetObjectives = new List<Objective>();

    public override void DoAction(ITrigger trigger, bool instantSequence = false)
    {
            base.DoAction(trigger, instantSequence);

            foreach (Objective obj in aTargetObjectives)
            {
                if (obj != null)
                {
                    OutputDebugLog("UpdateObjectiveAction update objective: " + obj.name + " to state: " + nextState);
                    obj.UpdateState(nextState);
                }
                else
                {
                    OutputDebugLogwarning("Attempted to update objective but it was null");
                }

            }
            // This runs even when the list is empty or every entry was null.
            ObjectivesWindow.Instance.FormatText();
    }
}
