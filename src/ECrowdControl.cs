/// <summary>
/// The crowd-control state an effect or a hit puts an entity in. CC_None (0) is "free".
/// </summary>
public enum ECrowdControl
{
    CC_None = 0,

    /// <summary>
    /// Cannot move, attack or take orders.
    /// </summary>
    CC_Stun,
    /// <summary>
    /// Flees and does not attack.
    /// </summary>
    CC_Fear,
    /// <summary>
    /// Cannot use skills or abilities.
    /// </summary>
    CC_Silence,
    /// <summary>
    /// Attacks whatever is nearest and ignores orders.
    /// </summary>
    CC_Berserk,
    /// <summary>
    /// A building stops producing, shooting, spawning and generating resources.
    /// </summary>
    CC_BuildingDisable,
}
