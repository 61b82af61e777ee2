/*
 * Holds PS4 per-region constants for default ages and parental control levels. ConsoleSettings is
 * a settings asset holding the active Switch and PS4 regions and an events XML for Xbox. Instance
 * loads the asset lazily from Data/ConsoleSettings on first access and keeps it in a static field.
 * If loading fails, it logs an error, returns null, and tries again on the next access.
 */
using UnityEngine;

namespace PlatformRegion
{    
    public class PS4DefaultAges
    {
        public const int SCE_ASIA = 0;
        public const int SCEJ = 0;
        public const int SCEA = 10;
        public const int SCEE = 12;
        public const int SCEK = 0;
    }

    public class PS4ParentalControlLevels
    {
        public const int SCE_ASIA = 0;
        public const int SCEJ = 0;
        public const int SCEA = 4;
        public const int SCEE = 5;
        public const int SCEK = 0;
    }
}

[CreateAssetMenu(fileName = "ConsoleSettings", menuName = "Data/ConsoleSettings", order = 1)]
public class ConsoleSettings : ScriptableObject
{   
    #region Variables
    [SerializeField]
    [Header("Nintendo specific")]
    private PlatformRegion.SwitchRegion ActiveSwitchRegion;

    [Header("XBox specific")]
    public TextAsset eventsXML;

    [SerializeField]
    [Header("PS4 specific")]
    private PlatformRegion.PS4Region ActivePS4Region = PlatformRegion.PS4Region.SCEE;

    /// <summary>
    /// Shared by every caller of Instance and stays null until a load succeeds.
    /// </summary>
    private static ConsoleSettings _instance;
    #endregion Variables

    #region Properties
    public static ConsoleSettings Instance
    {
        get
        {
            // The Unity null check also treats a destroyed asset as missing, which triggers a
            // reload.
            if (_instance == null)
            {
                _instance = ResourceLoadHelper.Load<ConsoleSettings>("Data/ConsoleSettings");
                if (_instance == null)
                {
                    Debug.LogError("We tried to load the local game settings but we either failed or we found none");
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Changes the loaded asset in memory, so every reader of Instance sees the new region.
    /// </summary>
    public void SetPS4Region(PlatformRegion.PS4Region region)
    {
        ActivePS4Region = region;
    }

    public PlatformRegion.PS4Region ps4Region
    {
        get { return ActivePS4Region; }
    }

    public void SetSwitchRegion(PlatformRegion.SwitchRegion region)
    {
        ActiveSwitchRegion = region;
    }

    public PlatformRegion.SwitchRegion switchRegion
    {
        get 
        { 
            return ActiveSwitchRegion; 
        }
    }
    #endregion Properties
}
