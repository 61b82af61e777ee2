/// <summary>
/// The flat form of a BuildingStatBoost that is sent in RPCs: its stats and mode, without the type
/// masks.
/// </summary>
[System.Serializable]
public struct NetworkedBuildingStatboost
{
    public BuildingStatBoost.EStatboostType eStatboostType;

    public float fMaxHealth;
    public float fHealthRegen;
    public float fEfficiency;
    public float fSpeed;
    public float fArmor;
    public float fVision;
}
