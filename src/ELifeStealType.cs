/// <summary>
/// How a weapon's life steal value is read.
/// </summary>
public enum ELifeStealType
{
    /// <summary>
    /// A percentage of the damage dealt.
    /// </summary>
    LST_DamagePercentage,
    /// <summary>
    /// A fixed amount per hit.
    /// </summary>
    LST_FlatAmount,
    /// <summary>
    /// A percentage of the attacker's own max health per hit.
    /// </summary>
    LST_MaxHealth,
}
