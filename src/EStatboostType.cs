/// <summary>
/// How the values of a stat list are applied: type_Additive lists are offsets added to the base
/// (neutral 0), type_Multiplicative lists are factors (neutral 1). StatBoost and BuildingStatBoost
/// keep their own nested enum with the same two values.
/// </summary>
public enum EStatboostType
{
    type_Additive,
    type_Multiplicative,
}
