/// <summary>
/// The kind of a building or world object. A bitmask: each kind is one bit. The twelve player
/// buildings hold the low twelve bits (AchievementTracker filters them with 4095); resources and
/// capture points come after them. ET_None (0) is "not a building".
/// </summary>
[System.Flags]
public enum BuildingEntityType
{
    ET_None = 0,

    ET_Settlement = 1 << 0,
    ET_House = 1 << 1,
    ET_Farm = 1 << 2,
    ET_GatherHut = 1 << 3,
    ET_Barracks = 1 << 4,
    ET_Stables = 1 << 5,
    ET_MedicHut = 1 << 6,
    ET_BerserkerHut = 1 << 7,
    ET_WatchTower = 1 << 8,
    ET_TradePost = 1 << 9,
    ET_GonSmithery = 1 << 10,
    ET_GonTotem = 1 << 11,

    ET_Crystal = 1 << 12,
    ET_BerryBush = 1 << 13,
    ET_CapturePoint = 1 << 14,
    ET_CapturePointVision = 1 << 15,

    /// <summary>
    /// The twelve player buildings.
    /// </summary>
    ET_AllBuildings = ET_Settlement | ET_House | ET_Farm | ET_GatherHut | ET_Barracks | ET_Stables | ET_MedicHut |
                      ET_BerserkerHut | ET_WatchTower | ET_TradePost | ET_GonSmithery | ET_GonTotem,

    /// <summary>
    /// Every kind, resources and capture points included.
    /// </summary>
    Everything = ET_AllBuildings | ET_Crystal | ET_BerryBush | ET_CapturePoint | ET_CapturePointVision,
}
