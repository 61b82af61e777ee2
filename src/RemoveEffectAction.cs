/*
 * Removes named effects from entities chosen by one of four targeting methods. DoAction first
 * collects targets: the listed entities and spawned entities, the nearest qualifying entity with
 * health in range, every qualifying entity in range, or the unit exposed by an IUnitTrigger. Each
 * candidate is filtered through oAffectedDesc relative to the local player. It then looks up each
 * listed effect by name on each target and kills the active instance it finds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine;

public class RemoveEffectAction : LevelAction
{
    [Header("Remove effect settings")]
    [Tooltip("List of effects to remove from the qualifying entities")]
    public List<EntityEffect> aEffectsToRemove = new List<EntityEffect>();
    /// <summary>
    /// Only the two range-based methods read this value. With a range of 0, only entities at
    /// distance 0 from this object pass the filter.
    /// </summary>
    [Tooltip("Distance to affect with the effect, a range of 0 or lower is only the triggering entity")]
    public float fRangeToAffect;
    public AffectedDesc oAffectedDesc;
    public ETargettingMethod eTargettingMethod = ETargettingMethod.TM_TriggeringUnit;
    public List<BaseEntity> oDirectEntityTargets = new List<BaseEntity>();
    public List<SpawnObjectTarget> oSpawnTargets = new List<SpawnObjectTarget>();

    public override void DoAction(ITrigger trigger, bool instantSequence)
    {
        base.DoAction(trigger, instantSequence);

        List<BaseEntity> targetEntities = new List<BaseEntity>();

        switch (eTargettingMethod)
        {
            case ETargettingMethod.TM_AllInList:
                // Affected checks use the local player as the viewpoint, so the same description
                // can select different entities depending on which player runs it.
                foreach(BaseEntity oTarget in oDirectEntityTargets.Where(e => {return oAffectedDesc.IsAffected(WarpartyPlayer.Local, e);}))
                {
                    targetEntities.Add(oTarget);
                }
                foreach(SpawnObjectTarget oSpawnTarget in oSpawnTargets.Where(e => {return oAffectedDesc.IsAffected(WarpartyPlayer.Local, e.oSpawnedEntity);}))
                {
                    targetEntities.Add(oSpawnTarget.oSpawnedEntity);
                }
            break;
            case ETargettingMethod.TM_ClosestAffectedTarget:
                // Starting at MaxValue lets the first candidate win. With candidates at 3 and 5
                // inside a range of 6, the one at 3 is chosen.
                float fTargetMinDist = float.MaxValue;
                BaseEntity closestTarget = null;
                foreach (BaseEntity oTarget in LevelCollectionManager.Instance.aAllEntities.Where(e => { return e.DistanceToPoint(transform.position) <= fRangeToAffect && oAffectedDesc.IsAffected(WarpartyPlayer.Local, e); }))
                {
                    if (oTarget.HealthComponent != null)
                    {
                        // The comparison is strict, so on equal distances the candidate found
                        // first is kept.
                        if (closestTarget == null || oTarget.DistanceToPoint(transform.position) < fTargetMinDist)
                        {
                            closestTarget = oTarget;
                            fTargetMinDist = oTarget.DistanceToPoint(transform.position);
                        }
                    }
                }

                if (closestTarget != null)
                {
                    targetEntities.Add(closestTarget);
                }

            break;
            case ETargettingMethod.TM_AllAffectedTargets:
                foreach (BaseEntity oTarget in LevelCollectionManager.Instance.aAllEntities.Where(e => { return e.DistanceToPoint(transform.position) <= fRangeToAffect && oAffectedDesc.IsAffected(WarpartyPlayer.Local, e); }))
                {
                    targetEntities.Add(oTarget);
                }
            break;

            case ETargettingMethod.TM_TriggeringUnit:
                // A trigger that is not an IUnitTrigger, including null, yields no target for this
                // method.
                if (trigger is IUnitTrigger)
                {
                    Entity_Unit triggeringUnit = ((IUnitTrigger)trigger).TriggeringUnit;
                    if (triggeringUnit != null && oAffectedDesc.IsAffected(WarpartyPlayer.Local, triggeringUnit))
                    {
                        targetEntities.Add(triggeringUnit);
                    }
                }
            break;
        }

        // An empty target list, for example because nothing is in range, leaves every entity
        // untouched and only reports a warning.
        if (targetEntities.Count > 0)
        {
            //process all entities got from the targeting method
            foreach (BaseEntity oTarget in targetEntities)
            {
                foreach (EntityEffect oEffect in aEffectsToRemove)
                {
                    if (oEffect != null)
                    {
                        OutputDebugLog("applying " + oEffect.sName + " to " + oTarget.FullNetworkedName);

                        // The listed effect acts as a template matched by sName; only the instance
                        // GetEffectByName returns is killed, and targets without it are skipped.
                        EntityEffect oActiveEffect = oTarget.GetEffectByName(oEffect.sName);
                        if(oActiveEffect != null)
                        {
                            oActiveEffect.KillEffect();
                        }
                    }
                    else
                    {
                        OutputDebugLogwarning("Effect to apply was null");
                    }
                }
            }
        }
        else
        {
            OutputDebugLogwarning("Damaging nothing because no valid targets have been found");
        }
    }
}
