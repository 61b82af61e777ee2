/*
 * When triggered, ends the owning effect, first cleaning up its entity as well when
 * bDestroyentityAswell is set.
 */
using UnityEngine;

public class EntityEffectDestroyThisComponent : EntityEffectActionComponent
{
    public bool bDestroyentityAswell;

    public override void DoAction(EntityEffectTriggerComponent trigger)
    {
        if (bDestroyentityAswell)
            oEntity.CleanupEntity();
        oEffect.KillEffect();
    }
}
