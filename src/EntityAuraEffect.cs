/*
 * An aura carried by an entity effect. Each time DoAction runs, it checks every entity in the
 * level against the effect's entity and applies oAuraEffectToApply to newly qualifying ones within
 * fRange. It also takes the effect off tracked ones that have moved out of range.
 * aAffectedEntities records who holds the aura, so an entity is given it once and not again while
 * it stays in range. When the carrying entity dies, the server ends the aura's effect on every
 * tracked entity, and ClientSideInit attaches a disabled range marker that OnNetworkDestroy
 * removes.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class EntityAuraEffect : EntityEffectActionComponent
{
    [Header("Visual settings")]
    public Texture2D texRangeIndicator;
    protected GameObject oRangeProjector;

    [Header("Aura settings")]
    [Tooltip("the range from the object for an aura to apply, a value of 0 means that this aura is global")]
    public float fRange = 5.0f;
    public AffectedDesc oAffectedDesc = new AffectedDesc();

    [Tooltip("The effect to apply")]
    [NotNull]
    public EntityEffect oAuraEffectToApply;

    /// <summary>
    /// Entities this aura has applied its effect to and not yet taken it off by distance.
    /// </summary>
    protected List<BaseEntity> aAffectedEntities = new List<BaseEntity>();

    #region WarpartyNetworkBehaviour Implementation
    public override void ClientSideInit()
    {
        base.ClientSideInit();

        if (texRangeIndicator && oEntity)
        {
            // The marker radius adds the entity's own radius, so with fRange 5 and radius 1 the
            // circle is drawn at 6.
            oRangeProjector = Utility.AttachCircleRangeMarker(fRange + oEntity.Radius, oEntity.gameObject,
                texRangeIndicator, oEntity.GetTeamColor()).gameObject;
            oRangeProjector.name = "EffectRangeProjector";
            oRangeProjector.GetComponent<Projector>().enabled = false;
        }
    }
    public override void ServerSideInit()
    {
        oEntity.EventOnDeath.AddListener(OnEntityDied);
    }
    #endregion

    #region EntityEffectActionComponent Implementation
    public override void DoAction(EntityEffectTriggerComponent trigger)
    {
        List<BaseEntity> aAllEntities = LevelCollectionManager.Instance.aAllEntities;
        for (int i = aAllEntities.Count() - 1; i >= 0; i--)
        {
            // Entities failing oAffectedDesc are skipped entirely, including ones already tracked.
            if (oAffectedDesc.IsAffected(oEntity, aAllEntities[i]))
            {
                // A range of 0 or less makes the aura global: every qualifying entity gets it and
                // none is removed by distance. With fRange 5, an untracked entity at distance 4
                // gets the effect, while a tracked one at distance 6 goes to the branch below.
                if (!aAffectedEntities.Contains(aAllEntities[i]) && ( fRange <= 0.0f || oEntity.DistanceToEntity(aAllEntities[i]) <= fRange))
                {
                    aAllEntities[i].ApplyEntityEffect(oAuraEffectToApply, oEntity);
                    aAffectedEntities.Add(aAllEntities[i]);
                }
                else if (aAffectedEntities.Contains(aAllEntities[i]) && fRange > 0.0f && oEntity.DistanceToEntity(aAllEntities[i]) > fRange)
                {
                    // The effect is looked up on the target by oAuraEffectToApply's name, and the
                    // entity is untracked even when no such effect is found.
                    EntityEffect oEntityEffect = aAllEntities[i].GetEffectByName(oAuraEffectToApply.sName);
                    if (oEntityEffect != null)
                    {
                        oEntityEffect.KillEffect();
                    }
                    aAffectedEntities.Remove(aAllEntities[i]);
                }
            }
        }
    }
    #endregion

    #region Unity delegates

    public void OnEntityDied(BaseEntity source, BaseEntity killSource)
    {
        if (isServer)
        {
            foreach (BaseEntity oAffectedEntity in aAffectedEntities)
            {
                // Null entities and ones already marked for cleanup are skipped.
                if (oAffectedEntity && !oAffectedEntity.bMarkedForCleanup)
                {
                    EntityEffect oEffect = oAffectedEntity.GetEffectByName(oAuraEffectToApply.sName);
                    if (oEffect)
                    {
                        oEffect.KillEffect();
                    }
                }
            }
        }
    }


    #endregion
    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
        if (oRangeProjector)
            Destroy(oRangeProjector);
    }
}
