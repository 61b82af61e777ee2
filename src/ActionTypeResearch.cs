/// <summary>
/// The research a construction ability performs. AT_None (0) is "not a research"; research data
/// (DataResearchData, build order display entries) name the others.
/// </summary>
public enum ActionTypeResearch
{
    AT_None = 0,

    /// <summary>
    /// Strengthens a player's town defences; registering it counts towards the defence achievements.
    /// </summary>
    AT_TownDefenseBoost,
}
