/// <summary>
/// How serious a tripwire or level action set-up problem is, least serious first.
/// </summary>
public enum ErrorSeverityLevel
{
    ESL_Message,
    ESL_Warning,
    ESL_Error,
}
