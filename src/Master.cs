/*
 * Persistent game controller that boots shared data, saves and scenes in Awake, finishes setup in
 * a coroutine once preloaded scenes are ready, and then drives the per-frame updates of the sound,
 * game state, window and alert managers. It also holds static scene-loading helpers, cursor state,
 * and the campaign or survival launch sequence that creates a Photon room and the local human
 * player before loading the play scene. Steam lobby invites flow through
 * HandleSteamLobbyInviteAccept, AttemptJoinLobbyOnMainMenuLoaded and JoinLobbyWithDesc, which
 * compare build versions before joining the matching Photon room.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using Steamworks;

using Photon.Pun;

/// <summary>
/// Main controller, do not modify! Add more control code in other components.
/// </summary>

public class Master : MonoBehaviour
{
	/// <summary>
	/// Static flag kept in step with Unity's focus callbacks, so any code can read it without a
	/// Master reference.
	/// </summary>
	public static bool IsFocussedOnApplication = true;
	public static string NEXT_LEVEL_NAME = string.Empty;

    /// <summary>
    /// Unity calls this when the window gains or loses focus; regaining focus also re-applies the
    /// normal cursor.
    /// </summary>
    public virtual void OnApplicationFocus(bool focusState)
    {
        if (focusState)
        {
            ApplicationIsFocus();
        }
        else
        {
            ApplicationLostFocus();
        }
    }

    public void ApplicationLostFocus()
    {
        IsFocussedOnApplication = false;
    }
    
    public void ApplicationIsFocus()
    {
        IsFocussedOnApplication = true;

        // SetCursor skips the call when this texture was the last one applied, so repeated focus
        // changes do not reset the cursor each time.
        SetCursor(Data.LocalGameSettings.csNormalCursor);
    }

    static void Initialize()
    {
    }

    /// <summary>
    /// Handler signature for sceneLoaded; it receives the loaded scene's build index.
    /// </summary>
    public delegate void LevelEvent(int levelId);
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    private LevelEvent _levelLoadedHandlers = null;
    /// <summary>
    /// Custom accessors make subscribe and unsubscribe atomic: each loops until no other thread
    /// changed the handler list between reading it and writing the combined or reduced delegate.
    /// </summary>
    public event LevelEvent sceneLoaded
    {
        add
        {
            LevelEvent expectedHandlers;
            LevelEvent previousHandlers;
            do
            {
                expectedHandlers = _levelLoadedHandlers;
                // CompareExchange stores the new delegate only if the field still equals
                // expectedHandlers and returns what it found, so a mismatch means another update
                // won and the loop retries with the fresh value.
                previousHandlers = System.Threading.Interlocked.CompareExchange(ref _levelLoadedHandlers, (LevelEvent)Delegate.Combine(expectedHandlers, value), expectedHandlers);
            }
            while (previousHandlers != expectedHandlers);
        }
        remove
        {
            LevelEvent expectedHandlers;
            LevelEvent previousHandlers;
            do
            {
                expectedHandlers = _levelLoadedHandlers;
                // Delegate.Remove returns null when the last handler goes, leaving the field null
                // as SceneLoaded's null check expects.
                previousHandlers = System.Threading.Interlocked.CompareExchange(ref _levelLoadedHandlers, (LevelEvent)Delegate.Remove(expectedHandlers, value), expectedHandlers);
            }
            while (previousHandlers != expectedHandlers);
        }
    }

    /// <summary>
    /// While true, SetCursor leaves the cursor untouched; ToggleCursorVisibility keeps it the
    /// inverse of Cursor.visible.
    /// </summary>
    public static bool hideCursor = false;
    public static bool HIDE_GUI_DEBUG = false;

    /// <summary>
    /// Instance RNG used by SequentiallyLoadLevel to pick a random faction; it is created in Awake,
    /// so Awake must run before any level load.
    /// </summary>
    private System.Random _rnd;

    /// <summary>
    /// Game camera object captured in SceneLoaded; while it is null, SceneUnloaded switches audio
    /// back to the UI camera.
    /// </summary>
    GameObject activeCamera;

    private RewiredStandaloneInputModuleCustom _rewiredStandaloneinputModule = null;
    public RewiredStandaloneInputModuleCustom RewiredStandaloneinputModule
    {
        get
        {
            // Looked up on the current EventSystem the first time it is read and cached
            // afterwards; if the component is missing, the lookup repeats on each access.
            if(_rewiredStandaloneinputModule == null)
            {
                _rewiredStandaloneinputModule = EventSystem.current.GetComponent<RewiredStandaloneInputModuleCustom>();
            }

            return _rewiredStandaloneinputModule;
        }
    }

    public bool foundCommandlineSteamLobbyID { get; private set; } = false;
    public ulong commandLineSteamLobbyID { get; private set; } = 0;
    /// <summary>
    /// Order matters here: Data.Init and the main save load run before anything reads settings, and
    /// the UI scene is either released from its pending async load or loaded additively only when
    /// it is not already loaded.
    /// </summary>
    void Awake()
    {
        // Seeds both the System.Random used for faction picks and Unity's global RNG from the
        // clock, so runs differ.
        _rnd = new System.Random(DateTime.Now.Second);
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        // Publishes this instance so GameState code can reach the controller.
        GameState.master = this;

		Input.simulateMouseWithTouches = false;
		// Keeps the controller alive across single-mode scene loads, so its update loop and event
		// subscriptions persist.
		DontDestroyOnLoad(this);
        
        Data.Init();
        AdvancedPlayerPrefs.LoadMainSave(); //This must be before, or OverrideStandardsSettings will be called with the non save settings
        Stats.Load();

        if(PreLoading.asyncUISceneLoading != null)
        {//Just flip the scene activation switch
            // PreLoading started the UI scene load without activating it; allowing activation lets
            // it finish, and DoSetup waits for it.
            PreLoading.asyncUISceneLoading.allowSceneActivation = true;
        }
        else
        {//Just load the ui scene if it has not already been loaded
            if(!SceneManager.GetSceneByName(Data.LevelSettings.UIScene.sceneName).isLoaded)
            {//Load the scene if it has not already been loaded
                LoadScene(Data.LevelSettings.UIScene.sceneName, LoadSceneMode.Additive);
            }
        }
        

        // Subscribe to scene loaded events
        SceneManager.sceneLoaded += SceneLoaded;
        // Both handlers stay subscribed for the life of this persistent object.
        SceneManager.sceneUnloaded += SceneUnloaded;
        string[] args = System.Environment.GetCommandLineArgs();

        // Index 0 is the executable path, so scanning starts at 1.
        for (int i = 1; i < args.Length; ++i)
        {
            string text = args[i];
            if (text.Contains("connect_lobby"))
            {
                // The argument after one containing connect_lobby is parsed as the lobby ID and
                // joined at once, with JoinLobbyWithDesc as the callback.
                commandLineSteamLobbyID = ulong.Parse(args[i + 1]);
                SteamConnect.Instance.JoinLobby(commandLineSteamLobbyID, JoinLobbyWithDesc);
            }
        }
    }

    void Start()
    {
        // Setup runs as a coroutine so it can wait several frames for preloaded scenes before
        // touching UI objects.
        LevelCoroutineHelper.BeginCoroutine(DoSetup());
    }

    /// <summary>
    /// Waits for any preloaded game and UI scenes, then sets up sound, settings, frame rate,
    /// language, selection color and Steam hooks, picks the starting state, and finally clears the
    /// PreLoading handles.
    /// </summary>
    System.Collections.IEnumerator DoSetup()
    {
        if(PreLoading.asyncGameSceneLoading != null)
        {
            while(!PreLoading.asyncGameSceneLoading.isDone)
            {
                yield return null;
            }
        }

        if(PreLoading.asyncUISceneLoading != null)
        {
            while(!PreLoading.asyncUISceneLoading.isDone)
            {
                yield return null;
            }

            // After the async load reports done, the open scenes are scanned each frame until one
            // carries the UI scene's name, so the canvas lookups below can find their objects.
            bool uiSceneLoaded = false;

            while(!uiSceneLoaded)
            {
                for(int i = 0; i < SceneManager.sceneCount;++i)
                {
                    Scene csScene = SceneManager.GetSceneAt(i);
                    if(csScene.name == Data.LevelSettings.UIScene.sceneName)
                    {
                        uiSceneLoaded = true;
                        break;
                    }
                }
                if(!uiSceneLoaded)
                {
                    yield return null;
                }
            }
        }
		SoundManager.Instance.Initialize();

        //Temporarily load settings in delay
        SettingsSave.Load();
        //Set the correct base framerate
        Application.targetFrameRate = SettingsSave.Instance.maxFPS;
        //Language should be manual, without the A.PP.Save file coppying
        Language.SwitchLanguage(SettingsSave.Instance.selectedLanguage);
        
        //Set the large selection color
        Data.LocalGameSettings.cSelectionLineColor = Data.LocalGameSettings.selectionLineColors[SettingsSave.Instance.selectionColor];
        
        // Invites accepted while the game runs arrive through this event and go to
        // HandleSteamLobbyInviteAccept.
        SteamConnect.Instance.onRuntimeSteamInviteAccepted.AddListener(HandleSteamLobbyInviteAccept);

        //Start Steam Callback stuff
        StartCoroutine(SteamConnect.Instance.UpdateStats());
        
        // Both canvases are looked up in the now loaded UI scene and marked DontDestroyOnLoad so
        // they survive level changes.
        DontDestroyOnLoad(GameObject.Find("Canvas"));
        DontDestroyOnLoad(GameObject.Find("Canvas-Dynamic"));

        // A scene started directly as a campaign, skirmish or test level goes straight into a
        // LevelGameState, and SceneLoaded is called by hand so its camera and active-scene
        // handling run for the already loaded scene.
        LevelType csLevelType = Data.LevelSettings.GetLevelType(SceneManager.GetActiveScene().name);
        if(csLevelType != null && (csLevelType.mapType == LevelType.MapType.Campaign || csLevelType.mapType == LevelType.MapType.Skirmish || csLevelType.mapType == LevelType.MapType.Test))
        {
            string sLevelSceneName = csLevelType != null ? csLevelType.sceneName : GameLauncher.DIRECT_LOAD_LEVEL_NAME;
            GameState.campaignMode = true;
            GameState.ChangeGameState(new LevelGameState(csLevelType));
            SceneLoaded(SceneManager.GetSceneByName(sLevelSceneName), LoadSceneMode.Single);
        }
        else
        {
            // Other scenes start either with the intro video or, when the build type disables it,
            // in the main menu state with its window.
            if(Data.BuildTypeData.ActiveBuildType.ShowCutScene)
            {
                WindowManager.Instance.OpenSecondaryWindow(new VideoWindow(Data.LevelSettings.game.CutScenePath, Data.LevelSettings.game.SubtitlesInfo, string.Empty, false));
            }
            else
            {
                GameState.ChangeGameState(new MainMenuGameState());
                WindowManager.Instance.OpenWindow(new MainMenuWindow());
            }
        }

        //Set Cursor Lock state
        Cursor.lockState = SettingsSave.Instance.LockCursorEnabled == true ? CursorLockMode.Confined : CursorLockMode.None;

		// The FPS overlay is added only for build types that enable it.
		if(Data.ActiveBuildType.FpsCounterEnabled) {
			AddFPSCounter();
		}
        ControlsPanel.LoadAllMaps();

        // A failed Photon manager init is only logged, and setup carries on.
        if (!WarpartyPUNManager.Init())
        {
            Debug.LogError("Failed to init the pun manager");
        }

		// Clearing the handles lets later checks of these fields take the non-preloaded paths.
		PreLoading.asyncUISceneLoading = null;
		PreLoading.asyncGameSceneLoading = null;
    }

    /// <summary>
    /// Runs for each scene Unity loads and once by hand from DoSetup: it notifies sceneLoaded
    /// subscribers with the build index, captures the game camera while a game state exists and
    /// mutes the UI camera's audio, makes the lobby scene active and protects the UI canvas from
    /// unloading.
    /// </summary>
    public void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Send events
        if (null != _levelLoadedHandlers)
        {
            _levelLoadedHandlers(scene.buildIndex);
        }

        if (GameState.Instance != null && GameCamera.MainCamera != null)
        {
            activeCamera = GameCamera.MainCamera.transform.gameObject;
            UIManager.Instance.EnableUICameraAudioSource(false);
        }
		// Set Active Scene at game start
		if (scene.name == Data.LevelSettings.lobbyScene.sceneName)
		{
			SetActiveScene (scene.buildIndex);
		}

		//Keep the UI camera culling things correctly by marking it as DontDestroyOnLoad if scenes don't destroy it themselves
        if (scene.name == Data.LevelSettings.UIScene.sceneName)
        {
            DontDestroyOnLoad(GameObject.Find("Canvas"));
        }
	}

    /// <summary>
    /// When no game camera is known, unloading any scene other than Wiki_Page_Showcase turns the UI
    /// camera's audio source back on.
    /// </summary>
    void SceneUnloaded(Scene scene)
    {
		// Switch Audio Listener to the UI scene on main menu
        if (activeCamera == null && scene.name != "Wiki_Page_Showcase")
        {
            //force audiolistenter on
            UIManager.Instance.EnableUICameraAudioSource(true);
        }
    }


    /// <summary>
    /// Central tick: sound and game state update only when their instances exist, while the window
    /// and alert managers are called every frame.
    /// </summary>
    void Update()
    {
        if (SoundManager.Instance != null)
        {
			SoundManager.Instance.Update();
        }

        if (GameState.Instance != null)
        {
            GameState.Instance.Update();
        }
        WindowManager.Instance.Update();
        AlertManager.Instance.Update();
    }

    void FixedUpdate()
    {
        // WindowManager gets its fixed-step tick here as well as its per-frame one.
        WindowManager.Instance.FixedUpdate(); // Window manager needs FixedUpdate for Unity Camera Script
    }

	/// <summary>
	/// Creates an FPSInfo object marked DontDestroyOnLoad so it stays through level changes.
	/// </summary>
	void AddFPSCounter()
	{
		GameObject fpsGameObject = new GameObject("FPSinfo");
		DontDestroyOnLoad(fpsGameObject);
		FPSInfo fpsInfo = fpsGameObject.AddComponent<FPSInfo>();
	}

    //************ STATIC LEVEL LOAD METHODS ***********
    public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single)
    {
        // For additive loads an already loaded copy of the scene is unloaded first, so it is not
        // opened twice.
        if (mode == LoadSceneMode.Additive)
        {
            if (SceneManager.GetSceneByName(name).isLoaded)
            {
                SceneManager.UnloadSceneAsync(name);
            }
        }

        SceneManager.LoadScene(name, mode);
    }

    public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
    {
        return SceneManager.LoadSceneAsync(name, mode);
    }
    public static void UnLoadScene(string name)
    {
        SceneManager.UnloadSceneAsync(name);
    }
    /// <summary>
    /// Looks the scene up by build index and activates it only if valid; otherwise logs a warning.
    /// </summary>
    public static void SetActiveScene(int sceneID)
    {
		if (SceneManager.GetSceneByBuildIndex (sceneID).IsValid()) {
			SceneManager.SetActiveScene (SceneManager.GetSceneByBuildIndex (sceneID));
		}else {
			Debug.LogWarning("INVALID SetActiveScene sceneID " + sceneID);
		}
    }

    /// <summary>
    /// Maps the profile's faction state to a faction choice; any state not listed stays
    /// FactionType_Random and is resolved in SequentiallyLoadLevel. Sage maps to
    /// FactionType_FactionSuzn.
    /// </summary>
    public void LoadCampaignLevel(string levelSceneName)
    {
        GameState.campaignMode = true;

        ChooseFactionType faction = ChooseFactionType.FactionType_Random;
		switch (PlayerProfileData.Instance.CurrentFactionState) {
		case PlayerProfileData.FactionState.Char:
			faction = ChooseFactionType.FactionType_FactionChar;
			break;
		case PlayerProfileData.FactionState.Mika:
			faction = ChooseFactionType.FactionType_FactionMika;
			break;
		case PlayerProfileData.FactionState.Sage:
			faction = ChooseFactionType.FactionType_FactionSuzn;
			break;
		}
			
        StartCoroutine(SequentiallyLoadLevel(levelSceneName, false, faction));
    }

    /// <summary>
    /// Starts the same level sequence with the caller's faction choice.
    /// </summary>
    public void LoadCustomMapSurvival(string levelSceneName, ChooseFactionType type)
    {

        StartCoroutine(SequentiallyLoadLevel(levelSceneName, true, type));
    }

    /// <summary>
    /// Marks the load as coming from a save and takes the first entry with IsPlayer; with none the
    /// coroutine ends without loading. The saved faction and player data are passed on so color,
    /// spawn index and name are restored.
    /// </summary>
    public IEnumerator LoadLevelSave(string levelSceneName, List<SaveGame.PlayerData> playersData)
    {
        GameState.loadFromSave = true;
        SaveGame.PlayerData humanPlayerData = playersData.Find(x => x.IsPlayer);
        if (humanPlayerData == null)
        {
            yield break;
        }
        yield return SequentiallyLoadLevel(levelSceneName, false, humanPlayerData.factionType, humanPlayerData);
    }

    /// <summary>
    /// Steps run in order: show the loading window, remember the level name, close the active
    /// window, leave any room and create a campaign room, switch to LevelGameState, wait for
    /// offline mode and a current room, then set up game settings, spawn the human player and load
    /// the play scene.
    /// </summary>
    IEnumerator SequentiallyLoadLevel(string levelSceneName, bool isSurvival = false, ChooseFactionType type = ChooseFactionType.FactionType_FactionMika, SaveGame.PlayerData playerData = null)
    {
        if (!WindowManager.Instance.IsLoadingWindowVisible) WindowManager.Instance.OpenLoadingWindow(false, true);
        GameLauncher.DIRECT_LOAD_LEVEL_NAME = levelSceneName;

		WindowManager.Instance.CloseActiveWindow();

        if(WarpartyPUNRoomManager.InRoom)
        {
            WarpartyPUNRoomManager.LeaveRoom();
        }
        WarpartyPUNRoomManager.CreateRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Campaign);

		GameState.ChangeGameState(new LevelGameState(Data.LevelSettings.GetLevelType(levelSceneName)));

        // Waits frame by frame, with no time limit, until Photon is in offline mode and then has a
        // current room.
        while (!PhotonNetwork.OfflineMode)
            yield return null;

        while (PhotonNetwork.CurrentRoom == null)
            yield return null;

        WarpartyPUNGameSettingsManager.Init();

		if (type == ChooseFactionType.FactionType_Random)
        {
			int faction;
			// Next(n) returns 0 to n-1: with Sage enabled randomMax is 3 and all three factions
			// can come up, otherwise it is 2 and only Mika or Char. For example, Next(3) returning
			// 2 picks FactionType_FactionSuzn.
			int randomMax = Data.ActiveBuildType.SageEnabled ? 3 : 2;

            faction = _rnd.Next(randomMax);
			switch (faction) {
			case 0:
				type = ChooseFactionType.FactionType_FactionMika;
				break;
			case 1:
				type = ChooseFactionType.FactionType_FactionChar;
				break;
			case 2:
				type = ChooseFactionType.FactionType_FactionSuzn;
				break;
			}
		}

		// The placeholder is overwritten by the Steam persona name just below.
		string sPlayerName = "PlaceHolderName";
		ulong nProfileID = 0;
		sPlayerName = SteamConnect.Instance.GetPersonalName();
		nProfileID = SteamConnect.Instance.GetPersonalSteamIDAsUlong();

		// The human player is spawned through Photon from the human player prefab, with init data
		// built from the local Photon player, the Steam name and ID, and the chosen faction.
		WarpartyPlayer csHumanPlayer = WarpartyPUNUtility.PUNInstantiate<WarpartyPlayer>(WarpartyPUNManager.s_humanPlayerPrefab, 0, WarpartyLobbyPlayer.CreateInitDataPackage(PhotonNetwork.LocalPlayer, sPlayerName, 0, nProfileID, 0, 1, 0, type));

        // Color, spawn slot and name are copied from saved data only when restoring a save.
        if(playerData != null && GameState.loadFromSave)
        {
            csHumanPlayer.cPlayerColor = playerData.Color;
            csHumanPlayer.spawnLocationIndex = playerData.spawnLocationIndex;
            csHumanPlayer.playerName = playerData.Name;
        }

        WarpartyPUNManager.Instance.LoadPlayScene(levelSceneName);
    }

	private void OnApplicationPause(bool pauseStatus)
	{
		
	}

	/// <summary>
	/// Last applied cursor settings; _firstTimeToEnter lets the first SetCursor call through before
	/// any comparison.
	/// </summary>
	private static CursorSettings _prevSettings;
	private static bool _firstTimeToEnter = true;



	public static void SetCursor(CursorSettings settings)
	{
		// Nothing changes without a texture or while the cursor is hidden, and the same texture
		// twice in a row is skipped.
		if (settings.texCursor == null || hideCursor) return;
		
		if (!_firstTimeToEnter && _prevSettings.texCursor == settings.texCursor) return;

		// vHotspot is scaled by the texture size, so it is a fraction of the image: (0.5, 0.5) on
		// a 32 by 32 texture gives a hotspot of (16, 16).
		Cursor.SetCursor(settings.texCursor, new Vector2(settings.vHotspot.x * settings.texCursor.width, settings.vHotspot.y * settings.texCursor.height), CursorMode.Auto);
        _prevSettings = settings;
		_firstTimeToEnter = false;
	}

	/// <summary>
	/// Updates both Unity's cursor visibility and hideCursor, so SetCursor stops changing the
	/// texture while hidden.
	/// </summary>
	public static void ToggleCursorVisibility(bool visible)
	{
		Cursor.visible = visible;
        hideCursor = !visible;
	}

	/// <summary>
	/// Lobby from an accepted invite waiting to be joined; AttemptJoinLobbyOnMainMenuLoaded
	/// consumes and clears it.
	/// </summary>
	public static SteamConnect.LobbyDescription cachedLobbyDescription { get; private set; }= null;
	public static void ClearLobbyDescriptionCache()
	{
		cachedLobbyDescription = null;
	}

	//If on the main menu this will attempt to join the lobby
	//If not on the main menu this will cache the lobby desc
	//If already in a lobby when this is called it will cache it and leave
	void HandleSteamLobbyInviteAccept(SteamConnect.LobbyDescription lobbyDesc)
	{
		if(!SteamConnect.SteamIsActive) { return; }
		// A null description only logs a warning; it is still cached, and
		// AttemptJoinLobbyOnMainMenuLoaded then skips it.
		if(lobbyDesc == null)
		{
			Debug.LogWarning("Attempted to accept an empty lobby for some reason.");
		}

		cachedLobbyDescription = lobbyDesc;

		if (WarpartyPUNRoomManager.InRoom)
		{
			WarpartyPUNRoomManager.LeaveRoom(); //Leaving a room will trigger the callback that causes us to join a new room, so don't try to create a new room if we were already in one.
		}
        else
        {
			AttemptJoinLobbyOnMainMenuLoaded();
        }
	}

	//If there is a cached lobby desc this will check the steamID against the latest variation to see if it is valid
	public static void AttemptJoinLobbyOnMainMenuLoaded()
	{
		// The cache is cleared whether or not a refresh was requested, so each invite is tried at
		// most once; the refreshed description is handed to JoinLobbyWithDesc.
		if(cachedLobbyDescription != null)
		{
			SteamConnect.Instance.RequestDataRefreshForLobby(cachedLobbyDescription, JoinLobbyWithDesc);
		}
		cachedLobbyDescription = null;
	}

	//This needs to be this to be static so it can be called as a delegate from other scripts
	//If we have a request from the overlay we will just call join
	//Otherwise we need to go through the LobbyBrowser's JoinSteamLobbyWithDescription code
	public static void JoinLobbyWithDesc(SteamConnect.LobbyDescription lobbyDesc)
	{

		// Joins the Steam lobby only if not already in one.
		if (!SteamConnect.Instance.HasLobby())
			SteamConnect.Instance.JoinLobby(lobbyDesc, null);

		Debug.Log("TODO: We should probably make sure that pun is properly started before attempting to join lobbies");

		if (lobbyDesc != null)
		{
			// Compares the version stored on the lobby under the key Version with this build; on a
			// mismatch the message names whichever side is older and the join stops.
			BuildVersion lobbyAppVersion = new BuildVersion(Steamworks.SteamMatchmaking.GetLobbyData(lobbyDesc.lobbyID, "Version"));
			BuildVersion appVersion = new BuildVersion(Application.version);
			if (lobbyAppVersion.versionNumberString != appVersion.versionNumberString)
			{
				if (lobbyAppVersion < appVersion)
				{
					WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("INVITE_FAILED_HOST_HAS_OUTDATED_VERSION"), Language.Get("CONTINUE")));
				}
				else
				{
					WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("INVITE_FAILED_YOU_HAVE_AN_OUTDATED_VERSION"), Language.Get("CONTINUE")));
				}
				return;
			}

			// Closes the main menu window and hides the MainMenu UI before entering the lobby.
			if (MainMenuWindow.instance != null && MainMenuWindow.instance.Visible)
			{
				MainMenuWindow.instance.Close();
			}

			UIManager.Instance.ActivateMenu("MainMenu", false);
			HandleSteamLobbyEntered(lobbyDesc);
		}
		else
		{
			// A null description shows a failed-join message instead.
			WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("PUBLIC_LOBBY_JOINED_FAILED_ATTEMPT_MESSAGE"), Language.Get("CONTINUE")));
		}
	}


	/// <summary>
	/// Second version check, against the description's appVersion: on any mismatch the player sees
	/// a host-older, player-older, or, when neither compares greater, a build-type mismatch
	/// message, and the Steam lobby is left.
	/// </summary>
	static void HandleSteamLobbyEntered(SteamConnect.LobbyDescription lobbyDesc)
	{
		if (!SteamConnect.SteamIsActive) { return; }

		BuildVersion appVersion = new BuildVersion(UnityEngine.Application.version);
		BuildVersion lobbyAppVersion = new BuildVersion(lobbyDesc.appVersion);
		if (lobbyDesc.appVersion != UnityEngine.Application.version)
		{
			if (appVersion > lobbyAppVersion)
			{
				WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("LOBBY_JOIN_HOST_OUT_OF_DATE"), Language.Get("CONTINUE")));
			}
			else if (appVersion < lobbyAppVersion)
			{
				WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("LOBBY_JOIN_PLAYER_OUT_OF_DATE"), Language.Get("CONTINUE")));
			}
			else
			{
				WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("LOBBY_MISMATCHED_BUILDTYPES"), Language.Get("CONTINUE")));
			}
			SteamConnect.Instance.LeaveSteamLobby();
			return;
		}

		if (lobbyDesc == null)
		{
			WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("PUBLIC_LOBBY_JOIN_ATTEMPT_FAILED_MESSAGE"), Language.Get("CONTINUE")));
			return;
		}

		// With matching versions, joins the Photon online room named in the description in its
		// cloud region and opens the lobby window.
		WarpartyPUNRoomManager.JoinRoom(WarpartyPUNRoomManager.PUNRoomType.RT_Online, lobbyDesc.PUNRoomName, lobbyDesc.cloudRegion);
		WindowManager.Instance.OpenWindow(new LobbyWindow(false));
	}

	/// <summary>
	/// OnGUI is called for rendering and handling GUI events.
	/// This function can be called multiple times per frame (one call per event).
	/// </summary>
	void OnGUI()
	{
		// All immediate-mode window drawing is delegated to WindowManager.
		WindowManager.Instance.OnGUI();
	}
}
