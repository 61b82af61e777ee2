/// <summary>
/// One step of an ActionPlan: the level action to run and how long to wait before it.
/// </summary>
[System.Serializable]
public class ActionItem
{
    /// <summary>
    /// Seconds after the previous step.
    /// </summary>
    public float delay;
    public LevelAction levelAction;
}
