/// <summary>
/// The god powers. PT_None (0) is "no power"; it is also the sound-table key for sounds that do not
/// belong to a power.
/// </summary>
public enum PowerType
{
    PT_None = 0,

    PT_Bulwark,
    PT_Meteor,
    PT_Thunder,
    PT_Harvest,
    PT_Warcry,
    PT_Ancestors,
    PT_DeathClaws,
    PT_Cannibalize,
    PT_Rally,
    PT_Immortality,
    PT_Mending,
    PT_Shatter,
    PT_Tornado,
    PT_Entanglement,
}
