/// <summary>
/// Which crossing of a threshold fires its action.
/// </summary>
public enum EThreshHoldType
{
    /// <summary>
    /// Rising to or past the threshold, or falling to or past it.
    /// </summary>
    ETHT_OnBoth,
    /// <summary>
    /// Only rising from below the threshold to or past it.
    /// </summary>
    ETHT_OnIncrease,
    /// <summary>
    /// Only falling from above the threshold to or past it.
    /// </summary>
    ETHT_OnDecrease,
}
