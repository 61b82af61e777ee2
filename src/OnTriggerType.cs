/// <summary>
/// Which trigger-volume message fires a dialog or objective.
/// </summary>
public enum OnTriggerType
{
    TT_TriggerEnter,
    TT_TriggerExit,
    TT_TriggerStay,
}
