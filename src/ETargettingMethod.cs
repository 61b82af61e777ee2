/// <summary>
/// Which entities a level action that applies or removes effects works on.
/// </summary>
public enum ETargettingMethod
{
    /// <summary>
    /// Every entity listed on the action.
    /// </summary>
    TM_AllInList,
    /// <summary>
    /// The nearest entity the action's filter accepts.
    /// </summary>
    TM_ClosestAffectedTarget,
    /// <summary>
    /// Every entity the action's filter accepts.
    /// </summary>
    TM_AllAffectedTargets,
    /// <summary>
    /// The unit that fired the trigger.
    /// </summary>
    TM_TriggeringUnit,
}
