/*
 * For its lifetime, this weapon effect raises the target's absorb-healing amount and lowers its
 * health regen, then undoes both changes when the effect is removed.
 */
using UnityEngine;

public class BlowgunnerAttackEffect : WeaponAttackEffect
{
    public byte AbsorbHealingAmount;
    public byte RegenReduction;
    private byte appliedRegenReduction;
    public override void InitiateEffect(BaseEntity entity)
    {
        base.InitiateEffect(entity);
        AffectedEntity.HealthComponent.AbsorbHealingAmount += this.AbsorbHealingAmount;
        // The reduction is capped at the current regen so the byte arithmetic cannot wrap.
        appliedRegenReduction = (byte)Mathf.Min(AffectedEntity.HealthComponent.HealthRegen, RegenReduction);
        AffectedEntity.HealthComponent.SetHealthRegen((byte)(AffectedEntity.HealthComponent.HealthRegen - appliedRegenReduction));
    }
    protected override void RemoveEffect()
    {
        base.RemoveEffect();
        AffectedEntity.HealthComponent.AbsorbHealingAmount -= AbsorbHealingAmount;
        // The amount actually taken is added back, so the restore stays exact even when the cap
        // made it smaller than RegenReduction.
        AffectedEntity.HealthComponent.SetHealthRegen((byte)(AffectedEntity.HealthComponent.HealthRegen + appliedRegenReduction));
    }
}
