/// <summary>
/// A level action that runs when a watched value (health, a tripwire count, a script variable)
/// crosses a threshold; Utility.CheckThreshHolds does the test.
/// </summary>
[System.Serializable]
public struct ThreshHoldAction
{
    public EThreshHoldType threshHoldCrossType;
    /// <summary>
    /// The threshold is a percentage of the watched value's maximum (an entity's max health);
    /// without a known maximum it is used as it is.
    /// </summary>
    public bool bValueIsPercentage;
    public int iThreshHoldValue;
    public LevelAction oLevelActionOnThreshHold;
}
