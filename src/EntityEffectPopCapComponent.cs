/*
 * On the server, asks the owner's population manager to recalculate its cap when the effect starts
 * and again at cleanup. It does nothing when the entity has no owner.
 */
using UnityEngine;

public class EntityEffectPopCapComponent : EntityEffectComponent
{
    public int iPopCapIncrease;

    public override void ServerSideInit()
    {
        base.ServerSideInit();
        if (oEntity.GetOwner() != null)
        {
            oEntity.GetOwner().oPopManager.RecalculatePopulationCap();
        }
    }

    public override void ServerCleanupEffect()
    {
        base.ServerCleanupEffect();
        if (oEntity.GetOwner() != null)
        {
            oEntity.GetOwner().oPopManager.RecalculatePopulationCap();
        }
    }
}
