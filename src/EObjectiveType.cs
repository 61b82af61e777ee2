/// <summary>
/// Whether a campaign objective is needed to win the mission or optional.
/// </summary>
public enum EObjectiveType
{
    EOT_Objective,
    EOT_OptionalObjective,
}
