/*
 * Asset listing the game's levels alongside fixed special scenes, with filters by map type, game
 * mode, map state and competitive flag, and lookups by scene name, localized name and save id. The
 * map type and game mode filters read the list of the asset loaded by Data.LevelSettings, while
 * the others read this instance's list; both are the same when this is that asset. States are
 * compared with >=, so a level passes once its state reaches the required minimum.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LevelTypeData", menuName = "Data/LevelTypeData", order = 1)]
public class LevelTypeData : ScriptableObject
{
    public LevelType UIScene;
    public LevelType lobbyScene;
    public LevelType game;
    public LevelType mainMenu;
    public LevelType demoScene;
    public LevelType videoScene;

    [SerializeField]
    List<LevelType> LevelTypes = new List<LevelType>();

    public List<LevelType> GetLevelTypes()
    {
        return LevelTypes;
    }

    /// <summary>
    /// A level is kept only if its map type matches and its state reaches the active build type's
    /// minimum.
    /// </summary>
    public List<LevelType> GetAvailableLevelTypes(LevelType.MapType mapType, bool online = false)
    {
        List<LevelType> AvailableLevelTypes = new List<LevelType>();

        foreach (LevelType LevelType in Data.LevelSettings.LevelTypes)
        {
            if (LevelType.mapType == mapType && LevelType.currentMapState >=Data.ActiveBuildType.minimumMapState)
            {
                AvailableLevelTypes.Add(LevelType);
            }
        }
        return AvailableLevelTypes;
    }

    public List<LevelType> GetAvailableLevelTypesForGameMode(LobbySettingsHook.GameMode gameModeType)
    {
        List<LevelType> AvailableLevelTypes = new List<LevelType>();

        foreach (LevelType LevelType in Data.LevelSettings.LevelTypes)
        {
            if (LevelType.GameModeType == gameModeType && LevelType.currentMapState >= Data.ActiveBuildType.minimumMapState)
            {
                AvailableLevelTypes.Add(LevelType);
            }
        }
        return AvailableLevelTypes;
    }

    /// <summary>
    /// Campaign levels are skipped when the build disables the campaign, unless the scene name
    /// contains "tutorial" in any letter case.
    /// </summary>
    public List<LevelType> GetAvailableLevelTypes(LevelType.MapState mapState, bool onlyCompetitive = false)
    {
        List<LevelType> AvailableLevelTypes = new List<LevelType>();

        foreach (LevelType LevelType in LevelTypes)
        {
            if (LevelType.currentMapState >= mapState)
            {
                if (LevelType.mapType == LevelType.MapType.Campaign
                    && !Data.BuildTypeData.ActiveBuildType.CampaignEnabled
                    && !LevelType.sceneName.ToLower().Contains("tutorial"))
                    continue;
                if (onlyCompetitive && !LevelType.isCompetitiveMap)
                {
                    continue;
                }
                AvailableLevelTypes.Add(LevelType);
            }
        }
        return AvailableLevelTypes;
    }

    public LevelType GetLevelType(string sceneName)
    {
        foreach (LevelType level in LevelTypes)
        {
            if (level.sceneName == sceneName)
                return level;
        }

        // The special scenes are checked only after the list; demoScene and videoScene are never
        // matched here.
        if(sceneName == UIScene.sceneName)
        {
            return UIScene;
        }

        if (sceneName == lobbyScene.sceneName)
        {
            return lobbyScene;
        }
      
        if (sceneName == game.sceneName)
        {
            return game;
        }

        if (sceneName == mainMenu.sceneName)
        {
            return mainMenu;
        }

        // Any name not matched above logs a warning and returns null.
        if( sceneName != lobbyScene.sceneName
            && sceneName != game.sceneName
            && sceneName != UIScene.sceneName )
        {
            Debug.LogWarning("Scene " + sceneName + " is not yet added to LevelTypeData");
        }

        return null;
    }

    public LevelType GetLevelTypeByOfficalName(string officialName)
    {
        foreach (LevelType level in LevelTypes)
        {
            if (Language.Get(level.nameCode) == officialName)
                return level;
        }

        // Comparisons use the current language, so the result depends on the active localization.
        if ( officialName != Language.Get(lobbyScene.nameCode)
            && officialName != Language.Get(game.nameCode)
            && officialName != Language.Get(UIScene.nameCode))
        {
            Debug.LogWarning("officialName " + officialName + " is not yet added to LevelTypeData");
        }

        return null;
    }

    public LevelType GetLevelTypeBySaveId(int saveId)
    {
        foreach (LevelType level in LevelTypes)
        {
            if (level.levelId == saveId)
                return level;
        }

        return null;
    }

    public List<string> GetAllLobbyLevelNames()
    {
        List<string> names = new List<string>();
        foreach (LevelType LevelType in LevelTypes)
        {
            if (LevelType.mapType == LevelType.MapType.Skirmish)
            {
                string levelName = Language.Get(LevelType.nameCode);
                // When localization yields a text containing "missing" in any case, the raw scene
                // name is shown instead.
                if (levelName.ToLower().Contains("missing"))
                {
                    levelName = LevelType.sceneName;
                }
                names.Add(levelName);
            }
        }
        return names;
    }

    public void AddMissionObjectives(string sceneName, MissionObjectivesData missionObjectiveData)
    {
        // Every level with the matching scene name gets the data, and no match leaves the list
        // unchanged.
        for (int i = 0; i < LevelTypes.Count; i++)
        {
            if (LevelTypes[i].sceneName == sceneName)
            {
                var lvl = LevelTypes[i];
                lvl.MissionObjectiveData = missionObjectiveData;
                LevelTypes[i] = lvl;
             
            }
        }
    }
}
