/// <summary>
/// The building a construction ability (or an AI build order entry) produces. A bitmask, so an AI
/// spawn location can accept several kinds ([BitMask]); AT_None (0) is "no building".
/// </summary>
[System.Flags]
public enum ActionTypeBuilding
{
    AT_None = 0,

    AT_Settlement = 1 << 0,
    AT_House = 1 << 1,
    AT_Farm = 1 << 2,
    AT_GatherHut = 1 << 3,
    AT_Barracks = 1 << 4,
    AT_Stable = 1 << 5,
    AT_MedicHut = 1 << 6,
    AT_BerserkerHut = 1 << 7,
    AT_WatchTower = 1 << 8,
    AT_TradePost = 1 << 9,
    AT_GonSmithery = 1 << 10,
    AT_GonTotem = 1 << 11,
}
