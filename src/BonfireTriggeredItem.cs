/*
 * Shows a bonfire as lit or unlit by switching its child lights and particle systems, on top of
 * the enter-to-toggle behaviour it inherits. It also keeps one static count of lit bonfires shared
 * by all instances. When that count goes past three, it stops every achievement trigger for the
 * third Sage mission achievement from completing.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class BonfireTriggeredItem : TriggeredItem
{
    private Light[]     _lights;
    private ParticleSystem[]      _particleSystems;

    /// <summary>
    /// Shared by every bonfire and reset to zero in each Awake. It rises on each unlit-to-lit
    /// change and falls on each lit-to-unlit change.
    /// </summary>
    private static int ActivatedCount;

    private List<CompleteAchievementTrigger> _achievementTriggers;

    private void Awake()
    {
        _lights = GetComponentsInChildren<Light>();
        _particleSystems = GetComponentsInChildren<ParticleSystem>();

        // Makes the lights and flames match the serialized IsTriggered value. Because state equals
        // IsTriggered here, neither counting branch runs.
        ToggleTrigger(IsTriggered);

        ActivatedCount = 0;
        _achievementTriggers = FindObjectsOfType<CompleteAchievementTrigger>().ToList();
    }

    public override void ToggleTrigger(bool state)
    {
        // Only a real change of state is counted, so lighting an already lit bonfire again leaves
        // the count as it is.
        if(state && !IsTriggered)
        {
            ActivatedCount++;

            // For example, lighting a fourth bonfire takes the count from 3 to 4 and disables the
            // matching triggers.
            if(ActivatedCount > 3)
            {
                foreach(CompleteAchievementTrigger trigger in _achievementTriggers)
                {
                    //If the campaign pyre has already been lit, and someone lights a fourth one, this achievement trigger is disabled
                    if(trigger && trigger.achievementToComplete == AchievementManager.AchievementId.SAGE_MISSION_3_ACHIEVEMENT)
                    {
                        trigger.canComplete = false;
                    }
                }
            }
        }
        else if(!state && IsTriggered)
        {
            ActivatedCount--;

            if (ActivatedCount < 0)
                ActivatedCount = 0;
        }

        // The base call stores the new state, so it has to come after the checks above, which
        // compare against the old IsTriggered.
        base.ToggleTrigger(state);

        // Toggle light emission
        foreach (Light light in _lights)
        {
            light.enabled = state;
        }

        // Toggle flame object
        foreach (ParticleSystem flames in _particleSystems)
        {
            if (state)
            {
                // Passing true also plays or stops the child particle systems.
                flames.Play(true);
            }
            else
            {
                flames.Stop(true);
            }
        }
    }
}
