/// <summary>
/// The flat form of a StatBoost that is sent in RPCs: its stats and mode, without the type masks.
/// </summary>
[System.Serializable]
public struct NetworkedStatboost
{
    public StatBoost.EStatboostType eStatboostType;

    public float fAttackSpeed;
    public float fAttackDamage;
    public float fAttackRange;
    public float fMovementSpeed;
    public float fMaxHealth;
    public float fHealthRegen;
    public float fExperience;
    public float fArmor;
    public float fMaxEnergy;
    public float fEnergyRegen;
    public float fInteractionSpeed;
    public float fInteractionEffectiveness;
    public float fCritChance;
    public float fCritDamage;
    public float fMaxResources;
    public float fCostReduction;
    public float fCooldownReduction;
    public float fVisionRange;
}
