/// <summary>
/// The settlement tier a research needs; tier 2 and 3 unlock after the settlement researches.
/// </summary>
public enum ResearchTier
{
    RT_Tier1,
    RT_Tier2,
    RT_Tier3,
}
