/*
 * Describes one level as serializable data: the scene to load, team and player limits, game mode,
 * and cutscene videos with timed subtitles. It also holds menu art, text codes and the AI players
 * to spawn at start. The nested enums and the subtitle struct classify and time that data. The
 * constructor fills only a subset of the fields; the rest come from serialized values or their
 * defaults.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelType
{
    public string HeaderName;
    public string sceneName;
    public int levelId;
    public int maxPlayersOnMap;
    public bool IsIceMap;
    public bool IsIceForMika;
    public bool FocusCameraOnChieftainOnMapStart;
    /// <summary>
    /// Both video paths start empty rather than null for levels whose data never sets them.
    /// </summary>
    public string CutScenePath = string.Empty;
    public string CutSceneEndVideoPath = string.Empty;
    public MapType mapType;
    public CampaignType campaignType;
    public CampaignMissionTerrainState CampaignMissionTerrain;
    public List<Subtitles> SubtitlesInfo;

    public bool UseEndVideo;
    public List<Subtitles> SubtitlesEndVideoInfo;
    public LobbySettingsHook.GameMode GameModeType;

    public bool IsTutorial;
 
    public Sprite menuPicture;
    public string nameCode;
    public string descriptionCode;
    public string musicID;
    public int MaxAmountOfTeams;
    public int PlayersPerTeam;
    public List<AiToSpawnOnStart> AiToSpawn = new List<AiToSpawnOnStart>();
    public MapState currentMapState;
    public bool isCompetitiveMap;
    public MissionObjectivesData MissionObjectiveData;
    public GameObject MiniMapObjectWithSpawnPoints;
    public TalentCollection TalentOverride;
    public bool syncHeight;
	public bool disableMapForConsoleMultiplayer;
    public bool PlayableInDemo;

    /// <summary>
    /// Sets identity, limits, mode and presentation fields only. Flags such as IsIceMap, cutscene
    /// data and TalentOverride keep their defaults. With every default taken, a level is
    /// GM_Standard with two teams of two and two players on a Test map.
    /// </summary>
    public LevelType(int levelId, string sceneName, List<AiToSpawnOnStart> aiToSpawn, LobbySettingsHook.GameMode gameModeType = LobbySettingsHook.GameMode.GM_Standard, int maxAmountOfTeams = 2, int playersPerTeam = 2, int maxPlayersOnMap = 2, MapType mapType = MapType.Test, Sprite menuPicture = null, string nameCode = "", string descriptionCode = "", byte nextLevelID = 0, string musicID = "", MissionObjectivesData missionObjectiveData = null)
    {
        this.levelId = levelId;
        this.sceneName = sceneName;
        this.maxPlayersOnMap = maxPlayersOnMap;
        this.mapType = mapType;
        this.menuPicture = menuPicture;
        this.nameCode = nameCode;
        this.descriptionCode = descriptionCode;
        this.musicID = musicID;
        MissionObjectiveData = missionObjectiveData;
        this.GameModeType = gameModeType;
        this.MaxAmountOfTeams = maxAmountOfTeams;
        this.PlayersPerTeam = playersPerTeam;
        // The caller's list reference is stored, replacing the empty list from the field
        // initializer, so passing null leaves AiToSpawn null.
        this.AiToSpawn = aiToSpawn;
    }

    /// <summary>
    /// One AI slot created at level start, with its player, team and color ids, faction, and
    /// optional talent override.
    /// </summary>
    [System.Serializable]
    public class AiToSpawnOnStart
    {
        public byte PlayerId;
        public byte TeamId;
        public ChooseFactionType Faction;
        public string AiName;
        public byte ColorId;
        public bool IsVisibleForLocalPlayer;
        public TalentCollection TalentCollectionOverride;
        public bool StartAI;
        public bool allowChieftainProduction;
    }

    public enum MapType
	{
		Test,
		Architecture,
		Campaign,
		Skirmish
	}

	public enum MapState
	{
		MS_Testing,
		MS_Playable,
		MS_Decorating,
		MS_Complete
	}

	public enum CampaignType
	{
		All,
		Char,
		Mika,
		Sage,
	}

    public enum CampaignMissionTerrainState
    {
        CMTS_SingleTerrain,
        CMTS_MultipleTerrains
    }

    /// <summary>
    /// One subtitle line placed on a video timeline by its start time and duration.
    /// </summary>
    [System.Serializable]
    public struct Subtitles
    {
        public string subtitle;
        public float startTime;
        public float duration;
    }
}
