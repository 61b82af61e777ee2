/// <summary>
/// The minimap filter category of an entity. A bitmask, so a filter can show several categories.
/// </summary>
[System.Flags]
public enum EntityUIType
{
    ET_None = 0,

    ET_MilitaryEntities = 1 << 0,
    ET_EconomyEntities = 1 << 1,
}
