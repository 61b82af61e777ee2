/*
 * Passive damage to the effect's own entity each time the action runs, either a flat amount
 * reduced by armor or a percentage of maximum health. A target with no health component ends the
 * effect.
 */
using UnityEngine;

public class EntityEffectFlatDamageComponent : EntityEffectActionComponent
{
    [Header("Damage over time effects")]
    public bool bDamageIsPercentageMaxHealth;
    public bool bIgnoreArmor;
    public bool bCanAttackBuildings;
    [Range(0.0f, 200.0f)]
    public float fDamageDone;

    private EntityHealthComponent m_oTargetHealthComp;
    public EntityHealthComponent oTargetHealthComp
    {
        get
        {
            if (m_oTargetHealthComp == null)
            {
                m_oTargetHealthComp = oEntity.HealthComponent;
            }
            return m_oTargetHealthComp;
        }
    }

    #region EntityEffectActionComponent Implementation
    public override void DoAction(EntityEffectTriggerComponent trigger)
    {
        if (oTargetHealthComp == null)
        {
            // The whole effect ends, not just this component, when the entity has no health to
            // change.
            oEffect.KillEffect();
            return;
        }
        // Without bCanAttackBuildings set, a building target makes this component remove itself
        // without dealing damage.
        if (!bCanAttackBuildings && oTargetHealthComp.gameObject.GetComponent<EntityBuildingComponent>() != null)
        {
            Destroy(this);
            return;
        }
        // Armor works as a percentage cut: 10 damage against armor 20 gives -(10 - 10 * 20 / 100)
        // = -8 health.
        float fArmor = bIgnoreArmor ? 0 : oTargetHealthComp.GetArmorValue();
        if (bDamageIsPercentageMaxHealth)
        {
            // Percentage mode does not use armor: fDamageDone 2 on a maximum health of 500 removes
            // 10.
            oTargetHealthComp.ChangeHealth(-(oTargetHealthComp.GetMaxHealth() * (fDamageDone / 100.0f)),
                    oEffect.oSource, EDamageType.DT_Passive);
        }
        else
        {
            oTargetHealthComp.ChangeHealth(-(fDamageDone - fDamageDone * fArmor / 100.0f),
                    oEffect.oSource, EDamageType.DT_Passive);
        }
    }
    #endregion
}
