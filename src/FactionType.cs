/// <summary>
/// The faction an entity or player belongs to. A bitmask (StatBoost limits a boost to chieftain
/// factions with [BitMask]); FT_None (0) is "no faction", FT_All every playable faction.
/// </summary>
[System.Flags]
public enum FactionType
{
    FT_None = 0,

    FT_Mika = 1 << 0,
    FT_Char = 1 << 1,
    FT_Sage = 1 << 2,
    /// <summary>
    /// The wild dinosaurs; not playable, so it falls back to the other factions' data.
    /// </summary>
    FT_Dinos = 1 << 3,

    FT_All = FT_Mika | FT_Char | FT_Sage,
}
