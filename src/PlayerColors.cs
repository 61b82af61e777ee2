/// <summary>
/// The player colours, in the order of LocalGameSettings.aPlayercolors (cast to int to index it).
/// </summary>
public enum PlayerColors
{
    PC_Purple = 0,
    PC_Orange = 1,
    PC_Blue = 2,
    PC_Green = 3,
    PC_Cyan = 4,
    PC_Yellow = 5,
    PC_Red = 6,
    PC_Pink = 7,
    PC_LightGreen = 8,
}
