/// <summary>
/// How a player's warparty behaves when it is not given orders.
/// </summary>
public enum EWarpartyBehaviourState
{
    /// <summary>
    /// Units engage enemies they detect.
    /// </summary>
    State_Aggressive,
    /// <summary>
    /// Units avoid fights and dodge away from attackers.
    /// </summary>
    State_DodgyPassive,
}
