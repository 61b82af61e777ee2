/// <summary>
/// The state of a campaign objective shown in the objectives window.
/// </summary>
public enum ObjectiveState
{
    Inactive,
    Active,
    Completed,
    Failed,
    Hidden,
}
