using UnityEngine;

/// <summary>
/// Raises healing absorption and lowers regen for the effect's lifetime; RemoveEffect applies
/// exactly the inverse amounts.
/// </summary>
public class BlowgunnerAttackEffect : WeaponAttackEffect
{
    public byte AbsorbHealingAmount;
    public byte RegenReduction;
    public override void InitiateEffect(BaseEntity entity)
    {
        base.InitiateEffect(entity);
        AffectedEntity.HealthComponent.AbsorbHealingAmount += this.AbsorbHealingAmount;
        // Byte arithmetic wraps: regen 2 minus reduction 5 becomes 253.
        AffectedEntity.HealthComponent.SetHealthRegen((byte)(AffectedEntity.HealthComponent.HealthRegen - RegenReduction));
    }
    protected override void RemoveEffect()
    {
        base.RemoveEffect();
        AffectedEntity.HealthComponent.AbsorbHealingAmount -= AbsorbHealingAmount;
        AffectedEntity.HealthComponent.SetHealthRegen((byte)(AffectedEntity.HealthComponent.HealthRegen + RegenReduction));
    }
}
