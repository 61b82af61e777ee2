/// <summary>
/// Where a health change comes from. A bitmask, so effect triggers can listen to several kinds
/// ([BitMask] eDamageTypesToListenTo); a health change itself always carries one kind.
/// DT_None (0) is an untyped change (heals, scripted damage).
/// </summary>
[System.Flags]
public enum EDamageType
{
    DT_None = 0,

    /// <summary>
    /// A weapon's auto attack.
    /// </summary>
    DT_Attack = 1 << 0,
    /// <summary>
    /// Skills, abilities and god powers.
    /// </summary>
    DT_Skill = 1 << 1,
    /// <summary>
    /// Effects over time, auras and other passive sources.
    /// </summary>
    DT_Passive = 1 << 2,
    /// <summary>
    /// Damage reflected back to an attacker (thorns).
    /// </summary>
    DT_Return = 1 << 3,
    /// <summary>
    /// Melee hits of a player-controlled unit.
    /// </summary>
    Player_Melee = 1 << 4,
    /// <summary>
    /// Ranged hits of a player-controlled unit.
    /// </summary>
    Player_Ranged = 1 << 5,
}
