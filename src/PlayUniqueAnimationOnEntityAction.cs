/*
 * After the base bookkeeping, walks the target spawns and reads each spawned entity's animator
 * handler into a local variable. When the loop ends, that variable holds the handler of the last
 * spawn with an entity, or null if there is none.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public class PlayUniqueAnimationOnEntityAction : LevelAction
{
    [Header("Play Animation settings")]
    public List<SpawnObjectTarget> oTargetSpawns = new List<SpawnObjectTarget>();
    public List<EntityAnimatorEventHandler> oTargetEventHandlers = new List<EntityAnimatorEventHandler>();

    public int animID;
    public bool bCommandCanCancelUnique;
    public bool bCrowdControlCanCancelUnique;
    public bool bDamageCanCancelUnique;
    public bool bUnlockAfterNotify;

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);
        
        EntityAnimatorEventHandler oEventHandler = null;

        foreach (SpawnObjectTarget spawn in oTargetSpawns)
        {
            if (spawn != null && spawn.oSpawnedEntity != null)
            {
                oEventHandler = spawn.oSpawnedEntity.AnimatorHandler;
            }
        }
    }
}
