/// <summary>
/// The armour class of a damageable entity, used to pick a weapon's damage ratio. A bitmask, so a
/// stat boost can target several categories; Cat_All holds every category and is also the key of
/// the ratio used when a weapon has none for the target's own category.
/// </summary>
[System.Flags]
public enum EDamageableCategory
{
    Cat_Neutral = 1 << 0,
    Cat_Building = 1 << 1,
    Cat_Unit_Melee = 1 << 2,
    Cat_Unit_Ranged = 1 << 3,
    Cat_Unit_Mounted = 1 << 4,
    Cat_Unit_MountedRanged = 1 << 5,
    Cat_Unit_Player = 1 << 6,
    Cat_Unit_Large = 1 << 7,
    Cat_Unit_Beast = 1 << 8,

    Cat_All = Cat_Neutral | Cat_Building | Cat_Unit_Melee | Cat_Unit_Ranged | Cat_Unit_Mounted |
              Cat_Unit_MountedRanged | Cat_Unit_Player | Cat_Unit_Large | Cat_Unit_Beast,
}
