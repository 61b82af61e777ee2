/// <summary>
/// The faction a player picked in the lobby. FactionType_Random is resolved to one of the three
/// factions when the match starts.
/// </summary>
public enum ChooseFactionType
{
    FactionType_FactionMika,
    FactionType_FactionChar,
    FactionType_FactionSuzn,
    FactionType_Random,
}
