/// <summary>
/// The research a construction ability performs. AT_None (0) is "not a research"; research data
/// (ResearchContainer, build order display entries) name the others.
/// </summary>
public enum ActionTypeResearch
{
    AT_None = 0,

    /// <summary>
    /// Strengthens a player's town defences; registering it counts towards the defence achievements.
    /// </summary>
    AT_TownDefenseBoost,

    /// <summary>
    /// The settlement upgrades I and II, which open the second and third tier.
    /// </summary>
    AT_SettlementUpgrade1,
    AT_SettlementUpgrade2,
}
