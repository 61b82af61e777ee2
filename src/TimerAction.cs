/*
 * Passes a trigger on to oLevelAction at most once per cooldown, giving itself as the trigger.
 * After forwarding, it ignores further triggers for fTimeDisabledAfterTriggered seconds, which
 * Update counts down.
 */
using RewiredConsts;
using UnityEngine;

public class TimerAction : LevelAction 
{
    [Header("Delay with timer Settings")]
    public float fTimeDisabledAfterTriggered = 5f;
    protected float fTimer;
    public LevelAction oLevelAction;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        if(fTimer <= 0)
        {
            oLevelAction.DoAction(this, instantSequence);
            fTimer = fTimeDisabledAfterTriggered;
        }
    }

    protected override void Update()
    {
        base.Update();

        if(fTimer > 0)
        {
            fTimer -= Time.deltaTime;
        }
    }
}
