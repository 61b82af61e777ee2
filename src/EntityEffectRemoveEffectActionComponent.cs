/*
 * Strips the listed effects, matched by name, from every entity that matches oAffectedDesc
 * relative to the effect's entity and is strictly closer than fRange. The effect's entity itself
 * is included when bAffectUser is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityEffectRemoveEffectActionComponent : EntityEffectActionComponent
{
    public float fRange;

    [Header("Effect application settings")]
    public bool bAffectUser = true;

    public AffectedDesc oAffectedDesc = new AffectedDesc();

    public List<EntityEffect> oEntityEffectsToRemoveOnTrigger = new List<EntityEffect>();

    #region EntityEffectActionComponent Implementation
    public override void DoAction(EntityEffectTriggerComponent trigger)
    {
        List<BaseEntity> aEntitiesAffected = LevelCollectionManager.Instance.aAllEntities.Where(
          (BaseEntity d) => oAffectedDesc.IsAffected(oEntity, d) &&
              (oEntity.DistanceToEntity(d) < fRange || (d == oEntity && bAffectUser))).ToList();

        foreach (BaseEntity oEntityAffected in aEntitiesAffected)
        {
            foreach (EntityEffect effect in oEntityEffectsToRemoveOnTrigger)
            {
                // Null list entries are skipped; each remaining entry is looked up on the target
                // by sName, and that result is passed to RemoveEffect.
                if (effect != null)
                    oEntityAffected.RemoveEffect(oEntityAffected.GetEffectByName(effect.sName));
            }
        }
    }
    #endregion
}
