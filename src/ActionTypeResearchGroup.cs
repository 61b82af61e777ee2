/// <summary>
/// The group a research belongs to, used to show a player's researches grouped in the spectator
/// view. ATG_NONE (0) is "no group".
/// </summary>
public enum ActionTypeResearchGroup
{
    ATG_NONE = 0,
}
