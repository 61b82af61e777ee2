/// <summary>
/// What a level action does to a switchable object.
/// </summary>
public enum ESwitchSetting
{
    ESS_Toggle,
    ESS_Enable,
    ESS_Disable,
}
