/*
 * Deals the damage described by oDamageDesc when triggered, then consumes iStacksConsumed stacks
 * from the owning effect, which can end the effect through its stack threshold. The weapon
 * component passed to the damage handler is chosen by eDamageSource. It comes from the effect's
 * source, its target, or the target's original spawning source.
 */
using UnityEngine;

public class EntityEffectDamageComponent : EntityEffectActionComponent
{
    [System.Serializable]
    public enum EDamageSource
    {
        EDS_EffectSource,
        EDS_EffectTarget,
        EDS_EffectTargetSpawnSource,
    }

    public EDamageSource eDamageSource;
    public DamageDesc oDamageDesc;

    [Header("Damage on next attack effect")]
    public int iStacksConsumed = 1;
    private EntityWeaponComponent m_oWeaponcomp;
    public EntityWeaponComponent oWeaponcomp
    {
        get
        {
            // The lookup repeats on each access until it yields a non-null component, then stays
            // fixed for the life of this component.
            if (m_oWeaponcomp == null)
            {
                switch (eDamageSource)
                {
                    case EDamageSource.EDS_EffectSource:
                        m_oWeaponcomp = oEffect.oSource.WeaponComponent;
                        break;
                    case EDamageSource.EDS_EffectTarget:
                        m_oWeaponcomp = oEffect.oEntity.WeaponComponent;
                        break;
                    case EDamageSource.EDS_EffectTargetSpawnSource:
                        m_oWeaponcomp = oEffect.oEntity.oOriginalSpawningSource.WeaponComponent;
                        break;
                }
            }
            return m_oWeaponcomp;
        }
    }
    #region EntityEffectActionComponent Implementation
  public override void DoAction(EntityEffectTriggerComponent trigger)
    {
        oDamageDesc.HandleDamage(oWeaponcomp, trigger.oSource, new Vector3());
        // With a threshold of 0, an effect at 1 stack consuming 1 reaches 0 and is killed.
        oEffect.SubstractStacks(iStacksConsumed);
    }

    #endregion
}
