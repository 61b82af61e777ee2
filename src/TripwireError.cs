using UnityEngine;

/// <summary>
/// One problem found in the set-up of a tripwire or level action (CheckForErrors).
/// </summary>
public class TripwireError
{
    public string errorMessage;
    public ErrorSeverityLevel severityLevel = ErrorSeverityLevel.ESL_Error;
    /// <summary>
    /// The object that has the problem.
    /// </summary>
    public GameObject tripwireErrorTarget;

    public override string ToString()
    {
        return severityLevel + ": " + errorMessage + (tripwireErrorTarget != null ? " (" + tripwireErrorTarget.name + ")" : "");
    }
}
