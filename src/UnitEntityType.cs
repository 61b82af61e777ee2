/// <summary>
/// The kind of a unit. A bitmask: each unit kind is one bit, and ET_AllSpawnableMilitaryUnits and
/// ET_AllWarpartyUnits combine them, so fields marked [BitMask] can hold several kinds and
/// Utility.CompareSourceToBitmask tests the overlap. ET_None (0) is "not a unit".
/// </summary>
[System.Flags]
public enum UnitEntityType
{
    ET_None = 0,

    ET_Chieftain = 1 << 0,
    ET_Villager = 1 << 1,
    ET_Caravan = 1 << 2,
    ET_Warrior = 1 << 3,
    ET_FireWarrior = 1 << 4,
    ET_Archer = 1 << 5,
    ET_PoisonArcher = 1 << 6,
    ET_Medic = 1 << 7,
    ET_TriceratopsRider = 1 << 8,
    ET_SaberToothRider = 1 << 9,
    ET_BerserkerMelee = 1 << 10,
    ET_BerserkerRange = 1 << 11,
    ET_Golem = 1 << 12,
    ET_SpecialUnit = 1 << 13,
    /// <summary>
    /// Scripted or neutral units that belong to no production line (campaign units, summons).
    /// </summary>
    ET_Generic = 1 << 14,
    /// <summary>
    /// Wild creatures that nobody owns; compared for equality, never combined.
    /// </summary>
    ET_All_NpcEnemies = 1 << 15,

    /// <summary>
    /// Every military unit that can be spawned: all fighting units except the chieftain, the
    /// workers and the caravan. Generic units are part of it (callers that want only trainable
    /// units leave ET_Generic out themselves).
    /// </summary>
    ET_AllSpawnableMilitaryUnits = ET_Warrior | ET_FireWarrior | ET_Archer | ET_PoisonArcher | ET_Medic |
                                   ET_TriceratopsRider | ET_SaberToothRider | ET_BerserkerMelee | ET_BerserkerRange |
                                   ET_Golem | ET_SpecialUnit | ET_Generic,

    /// <summary>
    /// Every fighting unit of a player's warparty, chieftain included; workers and caravans are not
    /// part of it (WarpartyPlayer counts those separately).
    /// </summary>
    ET_AllWarpartyUnits = ET_Chieftain | ET_AllSpawnableMilitaryUnits,
}
