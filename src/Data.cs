/*
 * Static access point for game-wide settings assets loaded from Resources, and the trigger for the
 * layer, difficulty and region tables. The static constructor runs Init before any member is first
 * used, and the inited flag keeps Init from running again; the getters also call Init when the
 * flag is unset. Particle settings are not loaded directly but taken from the Local Game Settings
 * asset once it is loaded.
 */
using UnityEngine;

public static class Data
{
    static bool inited;

    public const int MAX_PLAYERS = 6;

    static UISettings uiSettings;

    static DebugSettings debugSettings;

    static CrowdControlParticleSettings m_oParticleSettings;

    static BuildTypeData buildTypeData;

    public static UnitAttackSpeedStats unitAttackSpeedStats;

    static BuildOrderDisplayData buildOrderDisplayData;

    static LocalGameSettings localGameSettings;

    static LevelTypeData levelSettings;

    static MatchMakerSettings matchmakerSettings;

    static SoundData soundData;

    static Data()
    {
        Init();
    }

    public static UISettings UISettings
    {
        get
        {
            if (!inited)
                Init();

            return uiSettings;
        }
    }

    public static DebugSettings DebugSettings
    {
        get
        {
            if (!inited)
                Init();

            return debugSettings;
        }
    }

    public static CrowdControlParticleSettings oParticleSettings
    {
        get
        {
            if (!inited)
                Init();

            return m_oParticleSettings;
        }
    }


    public static BuildTypeData BuildTypeData
    {
        get
        {
            if (!inited)
                Init();

            return buildTypeData;
        }
    }

    public static BuildType ActiveBuildType
    {
        get { return BuildTypeData.ActiveBuildType; }
    }
    
    public static UnitAttackSpeedStats UnitAttackSpeedStats
    {
        get
        {
            if (!inited)
                Init();

            return unitAttackSpeedStats;
        }
    }

    public static BuildOrderDisplayData BuildOrderDisplayData
    {
        get
        {
            if (!inited)
                Init();

            return buildOrderDisplayData;
        }
    }

    public static LocalGameSettings LocalGameSettings
    {
        get
        {
            if (!inited)
                Init();

            return localGameSettings;
        }
    }

    public static LevelTypeData LevelSettings
    {
        get
        {
            if (!inited)
                Init();

            return levelSettings;
        }
    }
    
    public static MatchMakerSettings MatchMakerSettings
    {
        get
        {
            if(!inited)
                Init();

            return matchmakerSettings;
        }
    }

    public static SoundData SoundData
    {
        get
        {
            return soundData;
        }
    }

    /// <summary>
    /// Cheats follow the active build type from the build type asset.
    /// </summary>
    public static bool allowCheating
    {
        get
        {
            return ActiveBuildType.CheatsEnabled;
        }
    }

    public static void Init()
    {
        if (!inited)
        {
            // The flag is set before loading, so the LocalGameSettings getter used below returns
            // the loaded field instead of starting Init again.
            inited = true;

            // These static tables are filled before the assets load and are rebuilt only when Init
            // actually runs.
            LayerData.Init();
            DifficultyTypeData.Init();
            RegionTypeData.Init();

            if (uiSettings == null)
                uiSettings = Resources.Load<UISettings>("Data/UISettings");

            if (debugSettings == null)
                debugSettings = Resources.Load<DebugSettings>("Data/DebugSettings");

            if (localGameSettings == null)
                localGameSettings = Resources.Load<LocalGameSettings>("Data/Local Game Settings");

            if (buildTypeData == null)
                buildTypeData = Resources.Load<BuildTypeData>("Data/BuildTypeData");

            if (unitAttackSpeedStats == null)
                unitAttackSpeedStats = Resources.Load<UnitAttackSpeedStats>("Data/UnitAttackSpeedData");

            if (buildOrderDisplayData == null)
                buildOrderDisplayData = Resources.Load<BuildOrderDisplayData>("Data/BuildOrderDisplayData");

            if (levelSettings == null)
                levelSettings = Resources.Load<LevelTypeData>("Data/LevelTypeData");
            
            if (matchmakerSettings == null)
            {
                matchmakerSettings = Resources.Load<MatchMakerSettings>("Data/MatchMakerSettings");
                // The matchmaker asset gets its own init right after it loads, and only on that
                // first load.
                matchmakerSettings.init();
            }

            if(soundData == null)
            {
                soundData = Resources.Load<SoundData>("Data/SoundData");
            }

            if(m_oParticleSettings == null)
            {
                // Depends on localGameSettings having been loaded above; moving this before that
                // load would leave it null.
                m_oParticleSettings = LocalGameSettings.oCrowdControlParticleSettings;
            }
        }
    }
}
