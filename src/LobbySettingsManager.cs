/*
 * Keeps one shared set of lobby match settings (map, permissions, player cap, resources,
 * villagers, scores, fog of war, game mode, host) in step across a Photon room and drives the move
 * from lobby to match. Each setting has a property whose setter runs an On...Changed handler only
 * when the value differs. That handler copies the value into LobbySettingsHook and, on clients
 * with a lobby UI, refreshes LobbyWindow. The host's dropdowns call Cmd... methods, which name
 * [PunRPC] methods that assign the property and publish lobby data to SteamConnect. Starting a
 * game verifies connections, counts down in chat, starts the level state, loads the play scene and
 * converts lobby players into game players.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LobbySettingsManager : WarpartyNetworkBehaviour, IPunObservable
{
    private static LobbySettingsManager _Instance;
    /// <summary>
    /// Falls back to FindObjectOfType on first read, so callers get a scene instance even if Awake
    /// has not yet assigned one; the result stays null when none exists.
    /// </summary>
    public static LobbySettingsManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = FindObjectOfType<LobbySettingsManager>();
            }
            return _Instance;
        }
        set { _Instance = value; }
    }

    /// <summary>
    /// Set true as soon as the countdown starts and synchronized to observers through
    /// OnPhotonSerializeView.
    /// </summary>
    public bool GameStarted;

    private int _maxSecondsToWait = 20;

    /// <summary>
    /// May hold entries whose objects have been destroyed; UpdateAiLobbyPlayer and
    /// DestroyAiLobbyPlayer prune those null entries as they walk the list.
    /// </summary>
    public List<AIWarpartyLobbyPlayer> AiPlayers = new List<AIWarpartyLobbyPlayer>();

    #region Networked Variables
    /// <summary>
    /// Writer and reader must keep the same value order and types; reordering or changing a cast on
    /// one side misaligns every later field.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        if (stream.IsWriting)
        {
            stream.SendNext(selectedMapID);
            stream.SendNext(lobbyLeaderName);
            stream.SendNext(permissionsID);
            stream.SendNext(maxPlayersID);
            stream.SendNext(ResourceType);
            stream.SendNext(VillagerAmount);
            stream.SendNext(ShowScores);
            stream.SendNext(FogOfWar);
            stream.SendNext(GameMode);
            stream.SendNext(GameStarted);

            stream.SendNext(HostConnection);
            stream.SendNext(HostConnection);
        }
        if (stream.IsReading)
        {
            // Assigning through the public properties rather than the backing fields makes
            // received changes fire the same change handlers that local changes fire.
            selectedMapID = (int)stream.ReceiveNext();
            lobbyLeaderName = (string)stream.ReceiveNext();
            permissionsID = (byte)stream.ReceiveNext();
            maxPlayersID = (byte)stream.ReceiveNext();
            ResourceType = (byte)stream.ReceiveNext();
            VillagerAmount = (byte)stream.ReceiveNext();
            ShowScores = (byte)stream.ReceiveNext();
            FogOfWar = (byte)stream.ReceiveNext();
            GameMode = (byte)stream.ReceiveNext();
            GameStarted = (bool)stream.ReceiveNext();
            HostConnection = (Player)stream.ReceiveNext();
        }
    }
    #endregion

    #region Syncvars
    int m_selectedMapID = 100;
    /// <summary>
    /// Setter runs OnSelectedMapChanged only when the value differs, then stores it; assigning the
    /// same id again does nothing beyond the store.
    /// </summary>
    public int selectedMapID
    {
        get { return m_selectedMapID; }
        set
        {
            if (value != m_selectedMapID)
            {
                OnSelectedMapChanged(value);
            }
            m_selectedMapID = value;
        }
    }
    /// <summary>
    /// Resolves the current map id to a level definition on every read; PlayersPerTeam,
    /// maxPlayersOnMap and sceneName further down all depend on this lookup.
    /// </summary>
    public LevelType selectedLeveltype
    {
        get { return Data.LevelSettings.GetLevelTypeBySaveId(selectedMapID); }
        set
        {
            // A null level is stored as map id -1.
            selectedMapID = (value != null) ? value.levelId : -1;
        }
    }

    string m_lobbyLeaderName = string.Empty;
    public string lobbyLeaderName
    {
        get { return m_lobbyLeaderName; }
        set
        {
            if (value != m_lobbyLeaderName)
            {
                OnLobbyLeaderNameChanged(value);
            }
            m_lobbyLeaderName = value;
        }
    }

    /// <summary>
    /// Every byte setting starts at 255, so the first received or assigned value other than 255
    /// triggers its change handler.
    /// </summary>
    byte m_permissionsID = 255;
    public byte permissionsID
    {
        get
        {
            return m_permissionsID;
        }
        set
        {
            if (value != m_permissionsID)
            {
                OnPermissionsIDChanged(value);
            }
            m_permissionsID = value;
        }
    }

    byte m_maxPlayersID = 255;
    public byte maxPlayersID
    {
        get
        {
            return m_maxPlayersID;
        }
        set
        {
            if (value != m_maxPlayersID)
            {
                OnMaxPlayersIDChanged(value);
            }
            m_maxPlayersID = value;
        }
    }

    /// <summary>
    /// Reinterprets the raw synchronized byte as the hook's enum without any range check.
    /// </summary>
    public LobbySettingsHook.ResourceIncreaseType ResourceIncreaseType
    {
        get { return (LobbySettingsHook.ResourceIncreaseType)ResourceType; }
    }

    byte m_ResourceType = 255;
    public byte ResourceType
    {
        get
        {
            return m_ResourceType;
        }
        set
        {
            if (value != m_ResourceType)
            {
                OnResourceTypeIDChanged(value);
            }
            m_ResourceType = value;
        }
    }

    byte m_VillagerAmount = 255;
    public byte VillagerAmount
    {
        get
        {
            return m_VillagerAmount;
        }
        set
        {
            if (value != m_VillagerAmount)
            {
                OnVillagerAmountIDChanged(value);
            }
            m_VillagerAmount = value;
        }
    }

    byte m_ShowScores = 255;
    public byte ShowScores
    {
        get
        {
            return m_ShowScores;
        }
        set
        {
            if (value != m_ShowScores)
            {
                OnShowScoresIDChanged(value);
            }
            m_ShowScores = value;
        }
    }

    byte m_FogOfWar = 255;
    public byte FogOfWar
    {
        get
        {
            return m_FogOfWar;
        }
        set
        {
            if (value != m_FogOfWar)
            {
                OnFogOfWarIDChanged(value);
            }
            m_FogOfWar = value;
        }
    }

    byte m_GameMode = 255;
    public byte GameMode
    {
        get
        {
            return m_GameMode;
        }
        set
        {
            if (value != m_GameMode)
            {
                OnGameModeIDChanged(value);
            }
            m_GameMode = value;
        }
    }
    


    Player m_HostConnection;
    /// <summary>
    /// Player is compared by reference here, so a different Player object for the same person still
    /// counts as a change and rebuilds the lobby window links.
    /// </summary>
    public Player HostConnection
    {
        get
        {
            return m_HostConnection;
        }
        set
        {
            if (value != m_HostConnection)
            {
                OnHostConnectionChanged(value);
            }

            m_HostConnection = value;
        }
    }
    #endregion

    #region Start
    /// <summary>
    /// Instantiates the networked prefab only when neither a registered nor a scene instance
    /// exists; otherwise it returns the existing one.
    /// </summary>
    public static LobbySettingsManager Init()
    {
        if (Instance == null)
        {
            Instance = WarpartyPUNUtility.PUNInstantiate<LobbySettingsManager>(
                WarpartyPUNManager.s_lobbySettingsManagerPrefab
            );
        }

        return Instance;
    }

    /// <summary>
    /// Host Player.
    /// </summary>
    public WarpartyLobbyPlayer HostPlayer
    {
        // Linear scan of human lobby players for the one whose AssignedConnection equals
        // HostConnection; returns null when none matches, including while HostConnection is still
        // unset.
        get
        {
            foreach (var lobbyPlayer in WarpartyLobbyPlayer.AllHuman)
            {
                if (lobbyPlayer.AssignedConnection == HostConnection)
                {
                    return lobbyPlayer;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Returns False if you have a server running that does not have any UI (e.g. headless server)
    /// </summary>
    bool usingLobbyUI
    {
        get
        {
            // Only the headless room type counts as having no lobby UI; every other room type
            // gates UI calls on isClient as well.
            return WarpartyPUNRoomManager.CurrentRoomType != WarpartyPUNRoomManager.PUNRoomType.RT_Headless;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Registers this object as the singleton so later Instance reads skip the scene search.
        Instance = this;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (isClient)
        {
            SetupLobbyWindowLinks();
        }

        // The change handlers are called directly afterwards because a setter skips its handler
        // when the value is unchanged, which would leave the window showing stale values.
        maxPlayersID = LobbySettingsHook.MaxPlayerCount;
        OnLobbyLeaderNameChanged(lobbyLeaderName);
        OnMaxPlayersIDChanged(maxPlayersID);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        SetMatchSettings();
    }

    /// <summary>
    /// Repeats the UI refresh from OnStartClient without touching the lobby window links.
    /// </summary>
    void SetUI()
    {
        maxPlayersID = LobbySettingsHook.MaxPlayerCount;
        OnLobbyLeaderNameChanged(lobbyLeaderName);
        OnMaxPlayersIDChanged(maxPlayersID);
    }

    /// <summary>
    /// This is only called for server on itself
    /// </summary>
    public void CmdSetMatchSettings()
    {
        // The string must match the [PunRPC] method name below; renaming one without the other
        // breaks the call.
        Command("PUNCmdSetMatchSettings");
    }

    [PunRPC]
    public void PUNCmdSetMatchSettings()
    {
        SetMatchSettings();
    }

    public void SetMatchSettings()
    {
        // Pushes every setting from LobbySettingsHook through its Cmd path so each one reaches the
        // synchronized property and the Steam lobby data, then starts the periodic ping
        // publishing.
        CmdUpdateLobbyLeaderName(LobbySettingsHook.LobbyLeaderName);
        CmdUpdatePermissionsID((byte)LobbySettingsHook.CurrentLobbyType);
        CmdUpdateMaxPlayersID(LobbySettingsHook.MaxPlayerCount);
        CmdUpdateDropdownMapIndex(LobbySettingsHook.MapID);
        CmdUpdateResourceType((byte)LobbySettingsHook.CurrentResourceIncreaseType);
        CmdUpdateVillagerAmount(LobbySettingsHook.StartVillagerAmount);
        CmdUpdateShowScores(LobbySettingsHook.ShowScores);
        CmdUpdateFogOfWar((byte)LobbySettingsHook.FogOfWar);
        CmdUpdateGameMode((byte)LobbySettingsHook.GameModeId);
        // Starting by name ties this call to the ChangePing method name.
        StartCoroutine("ChangePing");
    }
    #endregion

    #region Update

    void Update()
    {
        if (isServer)
        {
            // Only the server picks a host connection.
            CheckHostConnection();
        }

        // Re-copies the map id into the hook every frame, so any other write to
        // LobbySettingsHook.MapID is overwritten on the next Update.
        if (selectedMapID != LobbySettingsHook.MapID)
        {
            LobbySettingsHook.MapID = selectedMapID;
        }
    }

    /// <summary>
    /// Check if a HostConnection has been set.
    /// </summary>
    public void CheckHostConnection()
    {
        // Falls back to the first lobby player in WarpartyLobbyPlayer.All; with no players the
        // host stays null and the check repeats next frame.
        if (HostConnection == null && WarpartyLobbyPlayer.All.Count > 0)
        {
            HostConnection = WarpartyLobbyPlayer.All[0].AssignedConnection;
        }
    }
    #endregion

    #region Changed Events
    void OnSelectedMapChanged(int id)
    {
        // Writes the backing field ahead of the setter's own store, so code reached from the UI
        // call below already reads the new map id.
        m_selectedMapID = id;
        LobbySettingsHook.MapID = id;
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.CheckIfStartButtonCanBeActivated();
        }
    }

    void OnLobbyLeaderNameChanged(string name)
    {
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.UpdateLeadername(name);
        }
    }

    void OnPermissionsIDChanged(byte id)
    {
        // The byte is cast straight to the lobby type enum, so the permission id and the enum
        // values must share a numbering.
        LobbySettingsHook.CurrentLobbyType = (LobbySettingsHook.LobbyType)id;
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.UpdatePermissions(id);
        }
    }

    void OnMaxPlayersIDChanged(byte id)
    {
        LobbySettingsHook.MaxPlayerCount = id;
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.UpdateMaxPlayers(id);
        }
    }

    void OnResourceTypeIDChanged(byte id)
    {
        LobbySettingsHook.CurrentResourceIncreaseType = (LobbySettingsHook.ResourceIncreaseType)id;
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.UpdateResourceType(id);
        }
    }

    void OnVillagerAmountIDChanged(byte id)
    {
        LobbySettingsHook.StartVillagerAmount = id;
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.UpdateVillagerAmount(id);
        }
    }

    void OnShowScoresIDChanged(byte id)
    {
        LobbySettingsHook.ShowScores = id; ;
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.UpdateShowScores(id);
        }
    }

    void OnFogOfWarIDChanged(byte id)
    {
        LobbySettingsHook.FogOfWar = (LobbySettingsHook.FogOfWarType) id;
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.UpdateFogOfWarType(id);
        }
    }
    
    void OnGameModeIDChanged(byte id)
    {
        LobbySettingsHook.GameModeId = (LobbySettingsHook.GameMode)id;
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.UpdateGameModeId(id);
        }
    }

    void OnHostConnectionChanged(Player newConnection)
    {
        m_HostConnection = newConnection;
        if (isClient && usingLobbyUI)
        {
            SetupLobbyWindowLinks();
        }
    }
    #endregion

    #region Client Functions

    public void CmdUpdateDropdownMapIndex(int levelID)
    {
        Command("PUNCmdUpdateDropdownMapIndex", levelID);
    }

    [PunRPC]
    public void PUNCmdUpdateDropdownMapIndex(int levelID)
    {
        selectedMapID = levelID;
        if (isClient)
        {
            // Publishes the map id as Steam lobby data only on client instances.
            SteamConnect.Instance.SetLobbyData("MapIndex", selectedMapID);
        }
    }

    #region Permissions
    public void CmdUpdatePermissionsID(byte id)
    {
        Command("PUNCmdUpdatePermissionsID", id);
    }

    [PunRPC]
    public void PUNCmdUpdatePermissionsID(byte id)
    {
        // Setting the property first fires OnPermissionsIDChanged, which updates the hook and UI
        // before listing visibility is worked out.
        permissionsID = id;

        // The room stays listed unless a permission entry with this id is marked FriendsOnly; an
        // id with no matching entry, or an empty permission list, leaves it listed.
        bool isRoomListable = true;
        foreach (var permissionType in Data.MatchMakerSettings.GetAllMatchPermissions())
        {
            if ((byte)permissionType.ID == id)
            {
                if (permissionType.FriendsOnly)
                {
                    isRoomListable = false;
                }
            }
        }

        // The same listed flag goes to both the Photon room and the Steam lobby so the two never
        // disagree.
        WarpartyPUNManager.RoomManager.SetRoomListed(isRoomListable);

        LobbySettingsHook.CurrentLobbyType = (LobbySettingsHook.LobbyType) id;
        
        SteamConnect.Instance.SetLobbyListed(isRoomListable);
    }
    #endregion

    #region MaxPlayers
    /// <summary>
    /// Client
    /// </summary>
    /// <param name="id">index of the enum for the max players.</param>
    public void CmdUpdateMaxPlayersID(byte id)
    {
        Command("PUNCmdUpdateMaxPlayersID", id);

    }

    /// <summary>
    /// Server
    /// </summary>
    [PunRPC]
    public void PUNCmdUpdateMaxPlayersID(byte id)
    {
        // Here the id is the player count itself, taken from MatchMakerSettings.MaxPlayerSize by
        // the dropdown handler, and it is also written to Steam as PlayerSize.
        maxPlayersID = id;
        LobbySettingsHook.MaxPlayerCount = id;
        SteamConnect.Instance.SetLobbyData("PlayerSize", maxPlayersID);
    }
    #endregion

    #region Resources
    /// <summary>
    /// Client
    /// </summary>
    /// <param name="id"></param>
    public void CmdUpdateResourceType(byte id)
    {
        Command("PUNCmdUpdateResourceType", id);
    }

    /// <summary>
    /// Server
    /// </summary>
    /// <param name="id"></param>
    [PunRPC]
    public void PUNCmdUpdateResourceType(byte id)
    {
        ResourceType = id;
        LobbySettingsHook.CurrentResourceIncreaseType = (LobbySettingsHook.ResourceIncreaseType)id;
        SteamConnect.Instance.SetLobbyData("ResourceIncreaseType", ResourceType);
    }
    #endregion

    #region VillagerAmount
    public void CmdUpdateVillagerAmount(byte amount)
    {
        Command("PUNCmdUpdateVillagerAmount", amount);
    }

    [PunRPC]
    public void PUNCmdUpdateVillagerAmount(byte amount)
    {
        VillagerAmount = amount;
        LobbySettingsHook.StartVillagerAmount = VillagerAmount;
        SteamConnect.Instance.SetLobbyData("VillagerAmount", VillagerAmount);
    }
    #endregion

    #region Ping
    public void CmdUpdatePingAmount()
    {
        Command("PUNCmdUpdatePingAmount");
    }

    [PunRPC]
    public void PUNCmdUpdatePingAmount()
    {
        // Publishes this instance's current Photon round-trip time; ChangePing calls the Cmd path
        // for this every two seconds.
        SteamConnect.Instance.SetLobbyData("PingAmount", PhotonNetwork.GetPing());
    }
    #endregion
    #region Scores
    public void CmdUpdateShowScores(byte amount)
    {
        Command("PUNCmdUpdateShowScores", amount);
    }

    [PunRPC]
    public void PUNCmdUpdateShowScores(byte amount)
    {
        ShowScores = amount;
        LobbySettingsHook.ShowScores = ShowScores;
        SteamConnect.Instance.SetLobbyData("ShowScores", ShowScores);
    }
    #endregion
    
    #region FogOfWar
    public void CmdUpdateFogOfWar(byte amount)
    {
        Command("PUNCmdUpdateFogOfWar", amount);
    }

    [PunRPC]
    public void PUNCmdUpdateFogOfWar(byte amount)
    {
        FogOfWar = amount;
        // Unlike the other settings, fog of war is not written to Steam lobby data.
        LobbySettingsHook.FogOfWar = (LobbySettingsHook.FogOfWarType)FogOfWar;
    }
    #endregion
    
    #region GameMode
    public void CmdUpdateGameMode(byte amount)
    {
        Command("PUNCmdUpdateGameMode", amount);
    }

    [PunRPC]
    public void PUNCmdUpdateGameMode(byte amount)
    {
        GameMode = amount;
        LobbySettingsHook.GameModeId = (LobbySettingsHook.GameMode)GameMode;
        // Steam receives the enum converted to int rather than the raw byte.
        SteamConnect.Instance.SetLobbyData("GameMode", (int)LobbySettingsHook.GameModeId);
    }
    #endregion

    #region LobbyName
    public void CmdUpdateLobbyLeaderName(string name)
    {
        Command("PUNCmdUpdateLobbyLeaderName", name);
    }

    [PunRPC]
    public void PUNCmdUpdateLobbyLeaderName(string name)
    {
        // Only the synchronized property changes; the lobby leader name is not written to Steam
        // lobby data.
        lobbyLeaderName = name;
    }
    #endregion
    #endregion

    #region Start Game Countdown
    public void StartGameCountdown(int countdown = 3)
    {
        // Set before any check, so it stays true even if the connection check later aborts the
        // countdown.
        GameStarted = true;

        foreach (var player in WarpartyLobbyPlayer.AllHuman)
        {
            player.RpcDisableAllLobbyButtons();
        }
        HostPlayer.SendMessageChat(Language.Get("GAME_STARTING"), false);
        countdownSeconds = countdown;
        // Offline rooms skip the connection check and countdown and start at once.
        if (!WarpartyPUNManager.IsCurrentlyOffline)
        {
            StartCoroutine(CountdownSequence());
        }
        else
        {
            StartGame();
        }

        // Unlisting happens whether the countdown is still running or the game has already
        // started.
        WarpartyPUNManager.RoomManager.SetRoomListed(false);
    }

    public int countdownSeconds;

    /// <summary>
    /// Maps each Photon player to whether it answered the latest connection test; entries are
    /// overwritten but never removed, so a player who left keeps its last value.
    /// </summary>
    Dictionary<Player, bool> dicVerifiedConnection = new Dictionary<Player, bool>();

    IEnumerator CountdownSequence()
    {
        // Marks every current player false and broadcasts the test; replies arrive through
        // PUNCmdReceiveConnectedNoticeFromClient and flip entries to true.
        ReceiveConnectionTestFromAllPlayers();
        float connectionStartTime = Time.realtimeSinceStartup;
        // Polls in real time at fixed-step intervals until every entry is true or 1.5 seconds have
        // passed.
        while ((dicVerifiedConnection.Any(e => !e.Value) && (connectionStartTime + 1.5f) > Time.realtimeSinceStartup))
        {
            yield return new WaitForSecondsRealtime(Time.fixedDeltaTime);
        }

        // Only a non-local unverified player aborts the start; when it does, every unverified
        // entry has its connection closed.
        if (dicVerifiedConnection.Any(e => !e.Key.IsLocal && !e.Value))
        {
            foreach (var item in dicVerifiedConnection)
            {
                if (!item.Value)
                {
                    PhotonNetwork.CloseConnection(item.Key);
                }
            }
            Debug.Log("Stopping gamestart countdown");
            yield break;
        }

        // With countdown 3 this posts "3", waits one second (2 left), posts "2", waits (1 left),
        // posts "1", waits, reaches 0 and calls StartGame; a countdown of 0 or less never starts
        // the game.
        while (countdownSeconds > 0)
        {
            HostPlayer.SendMessageChat(countdownSeconds.ToString(), false);
            yield return new WaitForSeconds(1);
            countdownSeconds--;
            if (countdownSeconds == 0)
            {
                StartGame();
            }
        }
    }

    /// <summary>
    /// Marks every player as unverified and asks all of them to confirm their connection.
    /// </summary>
    void ReceiveConnectionTestFromAllPlayers()
    {
        // Uses the full Photon player list, including the local player, so the local reply is also
        // awaited.
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            dicVerifiedConnection[player] = false;
        }
        RPC("PUNRpcVerifyConnection");
    }

    [PunRPC]
    protected void PUNRpcVerifyConnection()
    {
        // Each receiving instance replies with its own local Player as the verified key.
        Command("PUNCmdReceiveConnectedNoticeFromClient", PhotonNetwork.LocalPlayer);
    }

    [PunRPC]
    protected void PUNCmdReceiveConnectedNoticeFromClient(Player connection)
    {
        // A reply from a player not in the current test still adds a true entry.
        dicVerifiedConnection[connection] = true;
    }
    #endregion

    #region START
    void StartGame()
    {
        // The scene name is read before the blocker is destroyed and the init RPC is sent, so
        // every peer gets the same level.
        string levelSceneName = selectedLeveltype.sceneName;

        // Removes an object named "Blocker" if one exists; nothing happens when it is missing.
        GameObject blocker = GameObject.Find("Blocker");
        if (blocker != null)
        {
            Destroy(blocker.gameObject);
        }

        RpcInitLevelGameState(levelSceneName, DifficultyTypeData.normal.SaveId);

        //local server
        if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
        {
            // A headless server also runs the level state setup itself with the same level and
            // normal difficulty.
            InitLevelGameState(levelSceneName, DifficultyTypeData.normal.SaveId);
        }

        // The scene load waits for the coroutine so the init RPC goes out before it.
        StartCoroutine(DelayedLoadPlayScene());
    }

    IEnumerator DelayedLoadPlayScene()
    {
        // Waits one frame before loading the play scene.
        yield return null;

        // Save the lobby location, because the "SelectedLeveltype" might be destroyed between scene transitions (language)
        string levelSceneName = selectedLeveltype.sceneName;

        // When Photon does not sync scenes automatically, clients are told explicitly which scene
        // to load; PUNRpcSyncLevel ignores the call on the server.
        if (!PhotonNetwork.AutomaticallySyncScene)
        {
            RPC("PUNRpcSyncLevel", levelSceneName);
        }

        WarpartyPUNManager.Instance.LoadPlayScene(levelSceneName);

        WarpartyPUNGameSettingsManager.Init();

        // Runs after the scene load is requested and the game settings manager is created.
        TranformLobbyPlayersToGameplayers();
    }

    [PunRPC]
    public void PUNRpcSyncLevel(string levelSceneName)
    {
        // The server loads the play scene itself in DelayedLoadPlayScene, so it returns here.
        if (isServer)
        {
            return;
        }

        Debug.Log("[LobbysettingsManager] received a load level (" + levelSceneName + ") command on the client");
        WarpartyPUNManager.Instance.LoadPlayScene(levelSceneName);
    }

    public void RpcInitLevelGameState(string levelName, int difficultyID)
    {
        RPC("PUNRpcInitLevelGameState", levelName, difficultyID);
    }

    [PunRPC]
    public void PUNRpcInitLevelGameState(string levelName, int difficultyID)
    {
        InitLevelGameState(levelName, difficultyID);
    }

    public void InitLevelGameState(string levelName, int difficultyID)
    {
        WindowManager.Instance.CloseActiveWindow();
        // Ranked games and all other games open the loading window with opposite flag pairs; a
        // missing profile counts as not ranked.
        if (PlayerProfileData.Instance != null && PlayerProfileData.Instance.rankedGame)
        {
            WindowManager.Instance.OpenLoadingWindow(true, false);
        }
        else
        {
            WindowManager.Instance.OpenLoadingWindow(false, true);
        }


        // The level is looked up by scene name rather than by map id.
        GameState.ChangeGameState(new LevelGameState(Data.LevelSettings.GetLevelType(levelName)));

        // The Steam lobby is left once the level state has been set.
        SteamConnect.Instance.LeaveSteamLobby();
    }
    #endregion

    #region PlayerCapacity
    /// <summary>
    /// Checks if a team can still add a player.
    /// </summary>
    /// <returns></returns>
    public bool HasReachedMaxAmountOfPlayersInTeam(int teamId)
    {
        // Counts game players, AI included, whose team number equals teamId.
        int teamCapacity = 0;
        foreach (var player in WarpartyLobbyPlayer.AllGamePlayers)
        {
            if (player.teamNumber == teamId)
            {
                teamCapacity++;
            }
        }

        // True only when the team holds more than PlayersPerTeam: with 2 per team, 2 members gives
        // false and 3 gives true.
        return teamCapacity > selectedLeveltype.PlayersPerTeam;
    }

    /// <summary>
    /// Checks if a map can still add a player.
    /// This includes AI's.
    /// </summary>
    /// <returns></returns>
    public bool HasReachedMaxAmountOfPlayers()
    {
        // Unlike the team check this is inclusive: with 4 allowed on the map, 4 game players
        // already reports full.
        return WarpartyLobbyPlayer.AllGamePlayers.Count >= selectedLeveltype.maxPlayersOnMap;
    }
    #endregion

    #region AI 
    /// <summary>
    /// Add AI Player slot to the game.
    /// </summary>
    public void AddAI(AI_PlayerManager.DifficultyLevel aiType, Transform parent, ChooseFactionType faction = ChooseFactionType.FactionType_Random)
    {
        // A full map shows a message window and creates nothing.
        if (HasReachedMaxAmountOfPlayers())
        {
            WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("NO_MORE_SPACE"), Language.Get("OK_CONFIRM"), null));
            return;
        }

        // The AI lobby player is created with the local Photon player as its instantiation data.
        WarpartyLobbyPlayer profileData = WarpartyPUNUtility.PUNInstantiate<WarpartyLobbyPlayer>(
            WarpartyPUNManager.s_AIlobbyPlayerPrefab,
            0,
            new System.Object[] { PhotonNetwork.LocalPlayer }
        );

        AIWarpartyLobbyPlayer AIProfileData = profileData.GetComponent<AIWarpartyLobbyPlayer>();
        // The new AI id is one above the highest id among live AI entries; with none it becomes 1,
        // and with ids 1 and 3 present it becomes 4.
        AIProfileData.Initialize(AiPlayers.Where(a => a != null).Select(a => (int)a.profileID).DefaultIfEmpty(0).Max() + 1, aiType, 1, true, -1);

        // Current team is too full, find a different one to be added to or delete the AI Player because there are no free teams.
        if (HasReachedMaxAmountOfPlayersInTeam(AIProfileData.teamNumber))
        {
            // Linear search a free team
            for (int i = 1; i < selectedLeveltype.MaxAmountOfTeams + 1; i++)
            {
                // The loop does not stop at the first free team, so the highest-numbered team that
                // is not full wins.
                if (!HasReachedMaxAmountOfPlayersInTeam(i))
                {
                    AIProfileData.teamNumber = (byte)i;
                }
            }

            // Are there no free teams?
            if (HasReachedMaxAmountOfPlayersInTeam(AIProfileData.teamNumber))
            {
                // Destroyed locally and never added to AiPlayers when no team has room.
                AIProfileData.DestroyAILobbyPlayerLocally();
                return;
            }
            else
            {
                AIProfileData.UpdateLobbyPlayer();
            }
        }

        // A random faction choice leaves the faction set by Initialize untouched.
        AiPlayers.Add(AIProfileData);
        if (faction != ChooseFactionType.FactionType_Random)
        {
            AIProfileData.factionType = faction;
        }
    }

    /// <summary>
    /// Client adding an AI that was created on the server.
    /// </summary>
    public void AddClientAI(int playerID, AI_PlayerManager.DifficultyLevel aiType, int team, int colorIdx, Transform parent)
    {
        // Unlike AddAI, no instantiation data is passed and no capacity check runs, since the
        // server already placed this AI.
        WarpartyLobbyPlayer profileData = WarpartyPUNUtility.PUNInstantiate<WarpartyLobbyPlayer>(
            WarpartyPUNManager.s_AIlobbyPlayerPrefab,
            0,
            null
        );

        AIWarpartyLobbyPlayer AIProfileData = profileData.GetComponent<AIWarpartyLobbyPlayer>();

        // The server's id, team and color are kept as given.
        AIProfileData.Initialize(playerID, aiType, team, false, colorIdx);
        AiPlayers.Add(AIProfileData);
    }

    /// <summary>
    /// Updates AI Lobby Player
    /// </summary>
    /// <param name="playerID">AI's ID</param>
    /// <param name="aiType">DifficultyLevel</param>
    /// <param name="team">Team</param>
    /// <param name="colorIdx">Player color</param>
    /// <param name="factionType">if allowed to change</param>
    /// <param name="parent">Content parent</param>
    public void UpdateAiLobbyPlayer(int playerID, AI_PlayerManager.DifficultyLevel aiType, int team, int colorIdx, ChooseFactionType factionType, Transform parent)
    {
        // Walks backwards so RemoveAt on a destroyed entry does not shift entries not yet visited.
        for (int i = AiPlayers.Count - 1; i >= 0; i--)
        {
            // Removes AI players that have already been destroyed.
            if (AiPlayers[i] == null)
            {
                AiPlayers.RemoveAt(i);
                continue;
            }

            // The id is cut to a byte before comparing, so ids above 255 match by their low 8
            // bits.
            if (AiPlayers[i].profileID == (byte)playerID)
            {
                AiPlayers[i].AiType = aiType;
                AiPlayers[i].teamNumber = (byte)team;
                AiPlayers[i].playerColorIndex = (byte)colorIdx;
                AiPlayers[i].FactionType = factionType;
                AiPlayers[i].UpdateLobbyPlayer();
                return;
            }
        }

        // An unknown id on a non-server instance creates a local AI entry; on the server an
        // unknown id is ignored.
        if (!isServer)
        {
            AddClientAI(playerID, aiType, team, colorIdx, parent);
        }
    }

    /// <summary>
    /// An AI player has been removed locally.
    /// </summary>
    public void DestroyedAiLobbyPlayer(int id)
    {
        // Removes only the first match found from the end of the list.
        for (int i = AiPlayers.Count - 1; i >= 0; i--)
        {
            // Has no null check, unlike the other AI loops.
            if (AiPlayers[i].profileID == (ulong)id)
            {
                AiPlayers.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// An AI player is going to be removed remotely.
    /// </summary>
    public void DestroyAiLobbyPlayer(int id)
    {
        // Backwards walk so null pruning does not skip entries.
        for (int i = AiPlayers.Count - 1; i >= 0; i--)
        {
            if (AiPlayers[i] == null)
            {
                AiPlayers.RemoveAt(i);
                continue;
            }

            if (AiPlayers[i].profileID == (ulong)id)
            {
                // Every entry with a matching id is asked to destroy itself, but it stays in the
                // list here.
                AiPlayers[i].DestroyAILobbyPlayer();
            }
        }
    }
    #endregion

    #region Setup Permissions Buttons
    void SetupLobbyWindowLinks()
    {
        // Non-client and headless instances have no lobby window to link.
        if (!isClient || WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
        {
            return;
        }

        // Leave and chat buttons are linked for every client, leader or not.
        LobbyWindow.instance.LinkLeaveLobbyButton(OnLeaveLobbyClicked);
        LobbyWindow.instance.LinkChatSendButton(OnChatSendClicked);

        // Only for Lobby Leader - Which is the instance with authority handling the logic (before the object is transfered)
        if (WarpartyLobbyPlayer.Local != null && WarpartyLobbyPlayer.Local.OwnedByCurrentHost && isServer)
        {
            // Online and headless rooms expose the permissions and max-players dropdowns; offline
            // and campaign rooms only deactivate their local dropdown set.
            switch (WarpartyPUNRoomManager.CurrentRoomType)
            {
                case WarpartyPUNRoomManager.PUNRoomType.RT_Online:
                case WarpartyPUNRoomManager.PUNRoomType.RT_Headless:
                    LobbyWindow.instance.DeactivateDropdownsInOnlineGame();
                    LobbyWindow.instance.EnablePermissionsDropDown(OnPermissionsChangedInDropDown);
                    LobbyWindow.instance.EnableMaxPlayersDropDown(OnMaxPlayersChangedInDropDown);
                    break;
                case WarpartyPUNRoomManager.PUNRoomType.RT_Offline:
                case WarpartyPUNRoomManager.PUNRoomType.RT_Campaign:
                    LobbyWindow.instance.DeactivateDropdownsInLocalGame();
                    break;
                default:
                    break;
            }

            LobbyWindow.instance.EnableLobbySettings(OnStartClicked);
            LobbyWindow.instance.EnableMapDropDown(OnMapChangedInDropDown);
            LobbyWindow.instance.EnableResourceTypeDropDown(OnResourceTypeChangedInDropDown);
            LobbyWindow.instance.EnableVillagerAmountDropdown(OnVillagerAmountChangedInDropdown);
            LobbyWindow.instance.EnableShowScoresDropdown(OnShowScoresChangedInDropdown);
            LobbyWindow.instance.EnableFogOfWarDropdown(OnFogOfWarChangedInDropdown);
            LobbyWindow.instance.EnableGameModesDropdown(OnGameModeChangedInDropdown);
        }
        else
        {
            LobbyWindow.instance.DeactivateDropdownsOnClient();
            LobbyWindow.instance.DisableLobbySettings();
        }

        foreach (WarpartyLobbyPlayer lobbyPlayer in WarpartyPUNRoomManager.LobbyPlayers)
        {
            // Every lobby player's ready button is enabled except the one owned by the current
            // host.
            lobbyPlayer.EnableReadyButton(!lobbyPlayer.OwnedByCurrentHost);
        }
    }

    #region Map
    void OnMapChangedInDropDown(int id)
    {
        // Ignores the dropdown index and reads the window's current map save id instead; the byte
        // cast keeps only the low 8 bits, so 300 would be sent as 44.
        CmdUpdateDropdownMapIndex((byte)LobbyWindow.instance.GetCurrentMapSaveID());
    }
    #endregion

    #region Permissions
    void OnPermissionsChangedInDropDown(int id)
    {
        // The hook is updated locally before the command runs, so this instance sees the new type
        // at once.
        LobbySettingsHook.CurrentLobbyType = (LobbySettingsHook.LobbyType)id;

        CmdUpdatePermissionsID((byte) id);
    }
    #endregion

    #region MaxPlayers
    void OnMaxPlayersChangedInDropDown(int id)
    {
        // Converts the dropdown index into a player count through MatchMakerSettings.MaxPlayerSize
        // before sending it.
        CmdUpdateMaxPlayersID((byte) Data.MatchMakerSettings.MaxPlayerSize[id]);
    }
    #endregion

    #region ResourceType
    void OnResourceTypeChangedInDropDown(int id)
    {
        CmdUpdateResourceType((byte)id);
    }
    #endregion

    #region VillagerAmount
    void OnVillagerAmountChangedInDropdown(int id)
    {
        // Shifts the dropdown index by two: index 0 sends 2 and index 3 sends 5.
        CmdUpdateVillagerAmount((byte)(id + 2));
    }
    #endregion

    #region Scores
    void OnShowScoresChangedInDropdown(int id)
    {
        CmdUpdateShowScores((byte)id);
    }
    #endregion

    #region FogOfWar
    void OnFogOfWarChangedInDropdown(int id)
    {
        CmdUpdateFogOfWar((byte)id);
    }
    #endregion
    
    #region GameMode
    void OnGameModeChangedInDropdown(int id)
    {
        CmdUpdateGameMode((byte)id);
    }
    #endregion

    public void OnStartClicked()
    {
        // Starting is allowed only on the server instance; elsewhere it logs an error and returns.
        if (!isServer)
        {
            Debug.LogError("LobbySettingsManager.OnStartClicked has been called on a non-server instance");
            return;
        }

        StartGameCountdown();
    }

    IEnumerator ChangePing()
    {
        // Runs until the coroutine is stopped or its object goes away, publishing ping every two
        // seconds.
        while(true)
        {
            CmdUpdatePingAmount();
            yield return new WaitForSeconds(2f);
        }
    }
    #endregion

    #region ONCLICK EVENTS

    #region Chat
    void OnChatSendClicked()
    {
        string text = LobbyWindow.instance.chatInputField.text;

        // Empty or null input sends nothing and leaves the field as it is.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        WarpartyLobbyPlayer.Local.SendMessageChat(text, true);

        // The field is cleared only after the message has been handed to the local lobby player.
        LobbyWindow.instance.chatInputField.text = string.Empty;
    }
    #endregion

    #region Leave
    public void OnLeaveLobbyClicked()
    {
        // The local lobby player is removed first, on host and client alike.
        WarpartyLobbyPlayer.Local.RemoteDestroy();
        if (isServer)
        {
            // Walks backwards so players removed from AllHuman while kicking do not shift ones not
            // yet visited; the host's own player is skipped.
            for (int i = WarpartyLobbyPlayer.AllHuman.Count - 1; i > -1; i--)
            {
                WarpartyLobbyPlayer lobbyPlayer = WarpartyLobbyPlayer.AllHuman[i];
                if (lobbyPlayer != HostPlayer)
                {
                    lobbyPlayer.KickPlayer();
                }
            }

            // Only AI players still registered are unregistered.
            for (int i = WarpartyLobbyPlayer.AllAi.Count - 1; i > -1; i--)
            {
                AIWarpartyLobbyPlayer lobbyPlayer = WarpartyLobbyPlayer.AllAi[i];
                if (lobbyPlayer.Registered)
                {
                    WarpartyPUNRoomManager.UnregisterLobbyPlayer(lobbyPlayer, true);
                }
            }
        }

        // Spawn locations are checked through the command path before the room is left.
        Command("PUNCmdCheckClearSpawnLocations");
        WarpartyPUNRoomManager.LeaveRoom();
    }

    [PunRPC]
    public void PUNCmdCheckClearSpawnLocations()
    {
        WarpartyPUNRoomManager.Instance.CheckClearSpawnLocations();
    }
    
    protected void TranformLobbyPlayersToGameplayers()
    {
        // The local lobby player is converted first, then every remaining one.
        WarpartyLobbyPlayer localLobbyPlayer = WarpartyLobbyPlayer.Local;

        //Client (the headless server has no lobby player of its own)
        if (isClient && localLobbyPlayer != null)
        {
            // Unregisters the local player before transferring it, as the loop below does for
            // registered players.
            WarpartyPUNRoomManager.UnregisterLobbyPlayer(localLobbyPlayer, false);
            localLobbyPlayer.TransferLobbyPlayerToGamePlayer();
        }

        // Always takes the first entry, so the loop ends only if TransferLobbyPlayerToGamePlayer
        // removes that player from the lobby player collection.
        while (WarpartyLobbyPlayer.NumLobbyPlayers > 0)
        {
            var lobbyPlayer = WarpartyLobbyPlayer.All[0];
            if (lobbyPlayer.Registered)
            {
                WarpartyPUNRoomManager.UnregisterLobbyPlayer(lobbyPlayer, false);
            }
            lobbyPlayer.TransferLobbyPlayerToGamePlayer();
        }
    }
    #endregion
    #endregion
}
