/*
 * Applies a list of entity effects to targets picked by one of four methods: the fixed lists, the
 * nearest entity or all entities within range of this object, or the unit behind the trigger.
 * DoAction first builds the target list, filtering every candidate through oAffectedDesc from the
 * local player's point of view. It then applies each non-null effect to each target, or logs a
 * warning when the list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ApplyEffectAction : LevelAction 
{
	#region INSPECTORSETTINGS
	/// <summary>
	/// Read only by the two range methods, which keep entities whose DistanceToPoint from this
	/// object's position is at most this value; the other methods ignore it.
	/// </summary>
	[Tooltip("Distance to affect with the effect, a range of 0 or lower is only the triggering entity")]
	public float fRangeToAffect;

	[Header("Effect application settings")]
	[Tooltip("List of effects to apply to the triggered entity")]
	public List<EntityEffect> aEffectsToApply = new List<EntityEffect>();

	public AffectedDesc oAffectedDesc;
	public ETargettingMethod eTargettingMethod = ETargettingMethod.TM_TriggeringUnit;
	public List<BaseEntity> oDirectEntityTargets = new List<BaseEntity>();
	public List<SpawnObjectTarget> oSpawnTargets = new List<SpawnObjectTarget>();
	#endregion

	#region INTERFACE
	public override void DoAction (ITrigger trigger, bool instantSequence)
	{
        base.DoAction(trigger, instantSequence);

		//Fill the list of targets
		List<BaseEntity> oTargetedEntities = new List<BaseEntity>();

        switch (eTargettingMethod)
        {
            case ETargettingMethod.TM_AllInList:
                //The unit list (as only alive units should be targetted)
                foreach (BaseEntity e in oDirectEntityTargets.Where(e => oAffectedDesc.IsAffected(WarpartyPlayer.Local, e)))
                {
                    oTargetedEntities.Add(e);
                }
                //And the spawn objects                
                foreach (SpawnObjectTarget o in oSpawnTargets.Where(e => oAffectedDesc.IsAffected(WarpartyPlayer.Local, e.oSpawnedEntity)))
                {
                    oTargetedEntities.Add(o.oSpawnedEntity);
                }
                break;
            //Affect only the closests unit or spawnobjecttarget
            case ETargettingMethod.TM_ClosestAffectedTarget:
                // Only entities with a HealthComponent can be picked. With candidates at 3, 5 and
                // 2 units, the one at 2 wins; on a tie the one found first stays.
                float fMaxDist = float.MaxValue;
                BaseEntity oToAffect = null;
                foreach (BaseEntity b in LevelCollectionManager.Instance.aAllEntities.Where(e => e.DistanceToPoint(transform.position) <= fRangeToAffect && oAffectedDesc.IsAffected(WarpartyPlayer.Local, e)))
                {
                    if (b.HealthComponent != null)
                    {
                        if (oToAffect == null || b.DistanceToPoint(transform.position) < fMaxDist)
                        {
                            oToAffect = b;
                            fMaxDist = b.DistanceToPoint(transform.position);
                        }
                    }
                }

                if (oToAffect != null)
                    oTargetedEntities.Add(oToAffect);
                break;
            //Affect all units within range
            case ETargettingMethod.TM_AllAffectedTargets:
                foreach (BaseEntity b in LevelCollectionManager.Instance.aAllEntities.Where(e => e.DistanceToPoint(transform.position) <= fRangeToAffect && oAffectedDesc.IsAffected(WarpartyPlayer.Local, e)))
                {
                    oTargetedEntities.Add(b);
                }
                break;
            //Affect the triggering unit if available
            case ETargettingMethod.TM_TriggeringUnit:
                // Only a trigger implementing IUnitTrigger supplies a unit; any other trigger
                // leaves the list empty.
                if (trigger is IUnitTrigger)
                {
                    Entity_Unit oUnit = ((IUnitTrigger)trigger).TriggeringUnit;
                    if (oUnit != null && oAffectedDesc.IsAffected(WarpartyPlayer.Local, oUnit))
                    {
                        oTargetedEntities.Add(oUnit);
                    }
                }
                break;
                
        }

        if (oTargetedEntities.Count > 0)
        {
            // Effects are applied in list order to each target in turn. A null entry is logged and
            // skipped without stopping the rest.
            foreach (BaseEntity oEntity in oTargetedEntities)
            {
                foreach (EntityEffect oEffect in aEffectsToApply)
                {
                    if (oEffect != null)
                    {
                        OutputDebugLog("applying " + oEffect.sName + " to " + oEntity.FullNetworkedName);
                        oEntity.ApplyEntityEffect(oEffect);
                    }
                    else
                    {
                        OutputDebugLogwarning("Effect to apply was null");
                    }
                }
            }
        }
        else
            OutputDebugLogwarning("Damaging nothing because no valid targets have been found");

	}
	#endregion

}
