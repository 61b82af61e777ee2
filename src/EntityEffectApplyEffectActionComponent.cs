/*
 * Applies each effect in oEntityEffectToApplyOnUse to every entity that matches oAffectedDesc
 * relative to the effect's entity and is strictly closer than fRange. The effect's entity itself
 * also qualifies at any distance when bAffectUser is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityEffectApplyEffectActionComponent : EntityEffectActionComponent
{
  public float fRange;

  [Header("Effect application settings")]
  public bool bAffectUser = true;
  public bool bTransferSource = true;

  public AffectedDesc oAffectedDesc = new AffectedDesc();

  public List<EntityEffect> oEntityEffectToApplyOnUse = new List<EntityEffect>();

  #region EntityEffectActionComponent Implementation
  public override void DoAction(EntityEffectTriggerComponent trigger)
  {
    List<BaseEntity> aEntitiesAffected = LevelCollectionManager.Instance.aAllEntities.Where(
          (BaseEntity d) => oAffectedDesc.IsAffected(oEntity, d) &&
              (oEntity.DistanceToEntity(d) < fRange || (d == oEntity && bAffectUser))).ToList();

    foreach (BaseEntity oEntityAffected in aEntitiesAffected)
    {
      Debug.Log("ApplyingEffects");
      foreach (EntityEffect oEntityEffectToApply in oEntityEffectToApplyOnUse)
      {
        // With bTransferSource, the listed effect's own oSource is passed on; otherwise the
        // carrying entity becomes the source.
        oEntityAffected.ApplyEntityEffect(oEntityEffectToApply, bTransferSource ? oEntityEffectToApply.oSource : oEntity);
      }
    }
  }
  #endregion
}
