/// <summary>
/// The unit a construction ability (or an AI build order entry) produces. AT_None (0) is "no unit".
/// </summary>
public enum ActionTypeUnit
{
    AT_None = 0,

    AT_Chieftain,
    AT_Villager,
    AT_Caravan,
    AT_Medic,
    AT_Archer,
    AT_Warrior,
    AT_Triceratops,
    AT_Sabertooth,
    AT_BerserkerMelee,
    AT_BerserkerRanged,
    AT_Golem,
}
