/*
 * Game state for playing a level: its constructor publishes itself as the static Instance, through
 * which LevelCollectionManager.Instance and other code reach it, and it lazily owns the level's
 * entity collection. Entering subscribes to Unity's sceneLoaded to set SceneIsLoaded; exiting
 * unsubscribes, clears the loaded flags, hides the objectives and notification windows and stops
 * music. It also wraps entity registration with UI refresh and campaign notification, drives one
 * shared background music session, moves on to the next level id when a level is completed, and
 * caches the terrain lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AI;

public class LevelGameState : GameState
{
    /// <summary>
    /// Instance is assigned at construction, so a new level state replaces the previous one for all
    /// static access before it is even entered.
    /// </summary>
    public LevelGameState(LevelType levelType)
    {
        Debug.Log("Starting LevelGameState with leveltype: " + levelType.sceneName);
        Instance = this;
        this.levelType = levelType;
    }

    [HideInInspector] public UIRenderType UiRenderType;

    public enum UIRenderType
    {
        RT_All,
        RT_BarsOnly,
        RT_None
    }

    /// <summary>
    /// Created on first access; Unity compares a destroyed object equal to null, so a destroyed
    /// parent is recreated on the next access.
    /// </summary>
    private GameObject _miniMapQuadParent;
    public GameObject MiniMapQuadParent
    {
        get
        {
            if (_miniMapQuadParent == null)
            {
                _miniMapQuadParent = new GameObject("MiniMapQuadParent");
            }
            return _miniMapQuadParent;
        }
    }

    public override AsyncOperation OnStateEnter()
    {
        // Removed again in OnStateExit; without that, a later scene load would still set this
        // state's SceneIsLoaded.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        return base.OnStateEnter();
    }

    public override void OnStateExit()
    {
        // Both loaded flags are cleared before leaving, so nothing reads the old level as loaded
        // during the next load.
        SceneIsLoaded = false;
        WarpartyNetworkBehaviour.s_levelHasLoaded = false;

        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;

        ObjectivesWindow.Instance.Hide();
        NotificationWindow.Instance.ClearAndHide();
        StopSceneMusic();
    }

    public void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
		if (Data.DebugSettings.sceneManagementNotifications)
		{
			Debug.Log("OnLevelWasLoaded");
		}
        SceneIsLoaded = true;
    }

    public bool SceneIsLoaded { get; private set; }
    //--------------------------------------------------------------------------------

    private static AudioSourceSession _backgroundMusic;
    public bool bEnemyDetectionDisabled = false;
    private LevelCollectionManager _levelCollection;
    protected GameObject hudGameObject;
    /// <summary>
    /// Created on first access and kept for the life of this state object, so each new level state
    /// starts with an empty collection.
    /// </summary>
    public LevelCollectionManager LevelCollection
    {
        get
        {
            if (_levelCollection == null)
            {
                _levelCollection = new LevelCollectionManager();
            }
            return _levelCollection;
        }
    }
    /// <summary>
    /// Raises the UI flags, registers the entity, then tells campaign objectives about it only in
    /// campaign mode with a live objective manager.
    /// </summary>
    public void AddEntity(BaseEntity entity)
    {
        SelectionInfoUI.ShouldRefreshSelection = true;
        ActionButtonPanelUI.ShouldRefreshSelection = true;
        LevelCollection.AddEntity(entity);
        if (GameState.campaignMode && CampaignObjectiveManager.Instance)
            CampaignObjectiveManager.Instance.SendRecruitToActiveCampaignObjectives(entity);
    }
    public void RemoveEntity(BaseEntity entity)
    {
        SelectionInfoUI.ShouldRefreshSelection = true;
        ActionButtonPanelUI.ShouldRefreshSelection = true;
        LevelCollection.RemoveEntity(entity);
    }

    public List<BuildingLocationMarker> aLocalBuildLocations = new List<BuildingLocationMarker>();

    public int SmartQueueAmount = 5;

    /// <summary>
    /// Fades out whatever is playing, then starts the level track with a 3 second fade-in; nothing
    /// new plays without a music id or with music disabled.
    /// </summary>
    public void PlaySceneMusic()
    {
        FadeOutSceneMusic();
        if (levelType != null && levelType.musicID.Length > 0 && SettingsSave.Instance.musicEnabled)
        {
            _backgroundMusic = SoundManager.Instance.PlaySound(levelType.musicID, GameCamera.MainCamera.transform.position, true, true);
            if (_backgroundMusic != null)
            {
                _backgroundMusic.FadeIn(3.0f);
            }
        }
    }

    /// <summary>
    /// Same start as PlaySceneMusic but with no fade-out of a previous track and no fade-in.
    /// </summary>
    public void StartSceneMusicImmediate()
    {
        if (levelType != null && levelType.musicID.Length > 0 && SettingsSave.Instance.musicEnabled)
        {
            _backgroundMusic = SoundManager.Instance.PlaySound(levelType.musicID, GameCamera.MainCamera.transform.position, true, true);
        }
    }

    /// <summary>
    /// The field is cleared at once, so a later Stop or fade does not reach the track that is still
    /// fading out.
    /// </summary>
    public virtual void FadeOutSceneMusic()
    {
        if (_backgroundMusic != null)
        {
            _backgroundMusic.FadeOut(2.0f);
            _backgroundMusic = null;
        }
    }

    public void StopSceneMusic()
    {
        if (_backgroundMusic != null)
        {
            _backgroundMusic.Stop();
            _backgroundMusic = null;
        }
    }

    public LevelType levelType { get; private set; }
    public static LevelGameState Instance { get; private set; }

    /// <summary>
    /// The next level is looked up by levelId + 1; finishing level 3 asks for save id 4, and if
    /// that exists the settings manager readies its scene and the method returns.
    /// </summary>
    public void SetLevelComplete()
    {
        WindowManager.Instance.OpenLoadingWindow(false, false);

        LevelType nextLevelType = Data.LevelSettings.GetLevelTypeBySaveId(levelType.levelId + 1);
        if (nextLevelType != null)
        {
            WarpartyPUNGameSettingsManager.Instance.ReadyNextMission(nextLevelType.sceneName);
            return;
        }

        // An empty direct-load level name picks the lobby path; any other name sends the player to
        // the main menu.
        if (GameLauncher.DIRECT_LOAD_LEVEL_NAME.Length == 0)
        {
            // non-coop story and character select mode
            GoBackToLobbyWindow();
        }
        else
        {
            // main menu -> StoryLevel
            // coop -> StoryLevel
            GoBackToMainMenu();
        }
    }

    private void GoBackToLobbyWindow()
    {
        Debug.LogWarning("We need to handle GoBackToLobbyWindow");
    }

    private void GoBackToMainMenu()
    {
        // Only a local player that is a HumanPlayer is sent back; otherwise nothing happens.
        if (WarpartyPlayer.Local is HumanPlayer humanPlayer)
            humanPlayer.GoToMainMenu();
    }

    /// <summary>
    /// Matches by GameObject reference against the markers registered in aLocalBuildLocations.
    /// </summary>
    public bool IsBuildLocation(GameObject go)
    {
        foreach (BuildingLocationMarker oBuildLocation in aLocalBuildLocations)
        {
            if (oBuildLocation.gameObject == go)
            {
                return true;
            }
        }
        return false;
    }
    //--------------------------------------------------------------------------------

    // changes the level by reloading it
    private AsyncOperation ChangeLevel(LevelType levelType, bool doPreInitLevel)
    {
        // Stores the new level type first; a null type reloads the active scene by name, and both
        // paths load additively.
        this.levelType = levelType;
        if (levelType == null)
        {
            return Master.LoadSceneAsync(SceneManager.GetActiveScene().name, LoadSceneMode.Additive);
        }
        else
        {
            return Master.LoadSceneAsync(levelType.sceneName, LoadSceneMode.Additive);
        }
    }

    private Terrain m_oTerrain;
    /// <summary>
    /// Looked up with FindObjectOfType on first use and again after the cached terrain is
    /// destroyed.
    /// </summary>
    public Terrain oTerrain
    {
        get
        {
            if (m_oTerrain == null)
            {
                m_oTerrain = GameObject.FindObjectOfType<Terrain>();
            }
            return m_oTerrain;
        }
    }

    /// <summary>
    /// Computed on every read from the cached terrain; a terrain at (-500, 0, -500) sized 1000 by
    /// 1000 gives (-500, -500, 1000, 1000).
    /// </summary>
    public Vector4 vTerrainBorder
    {
        get
        {
            // Returns x, z, width and depth.
            return new Vector4(oTerrain.transform.position.x, oTerrain.transform.position.z, oTerrain.terrainData.size.x, oTerrain.terrainData.size.z);
        }
    }
}
