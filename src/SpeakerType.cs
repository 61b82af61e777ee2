/// <summary>
/// Who speaks a campaign dialog line; UISettings maps each speaker to a portrait.
/// </summary>
public enum SpeakerType
{
    ST_None,
    ST_Narrator,
    ST_MikaChieftain,
    ST_CharChieftain,
    ST_SageChieftain,
    ST_Villager,
    ST_Enemy,
}
