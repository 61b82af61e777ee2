/*
 * Manages Photon rooms for online, offline, campaign and headless matches. CreateRoom, JoinRoom
 * and RequestRoomList first run the WaitForCorrectNetworkState coroutine, which gets a Steam auth
 * ticket, disconnects or switches to offline mode as needed, sets player properties, and only then
 * runs the Photon operation in its callback. Photon callbacks then advance the static
 * CurrentRoomState, spawn the host lobby player one frame after room creation, and hand over or
 * clean up a leaving player's objects. Other components add themselves to the static lobby-player
 * and game-player registries kept here, and the manager also keeps per-room spawn-location
 * reservations. Failures and disconnects go to CleanExitToMainMenu, which tears everything down
 * and returns to the main menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// This WarpartyPUNRoomManager is responsible for managing Matches in the game.
/// This means either Offline, Multiplayer and Steam lobbies.
/// </summary>
[RequireComponent(typeof(WarpartyPUNManager))]
public class WarpartyPUNRoomManager : MonoBehaviourPunCallbacks
{
    #region Customroom property keys
    /// <summary>
    /// The version key is written as a player custom property. Headless rooms also expose it as a
    /// lobby-visible room property, so the filtered JoinRandomRoom can match rooms by exact version
    /// string.
    /// </summary>
    public const string PUNROOMPROPERTY_VERSION_KEY = "Version";
    /// <summary>
    /// The Steam ID and ticket keys are filled in WaitForCorrectNetworkState from SteamConnect, so
    /// they travel with the local player's custom properties.
    /// </summary>
    public const string PUNROOMPROPERTY_STEAMID = "SteamID";
    public const string PUNROOMPROPERTY_AUTHENTICATIONTICKET = "ticket";
    #endregion

    public bool renderConnectionState;
    public ulong currentSteamLobbyID;

    /// <summary>
    /// Maps a spawn location index to the playerNumber that holds it, so each location has at most
    /// one holder. RequestSpawnLocation updates it. CheckClearSpawnLocations empties it once no
    /// lobby players remain, and CleanExitToMainMenu empties it on exit.
    /// </summary>
    Dictionary<int, int> _spawnLocationReservations = new Dictionary<int, int>();

    #region State and Types
    /// <summary>
    /// State in which the room is.
    /// </summary>
    public enum PUNRoomState
    {
        /// <summary>
        /// Where each state is set: Connecting at the start of WaitForCorrectNetworkState, Joining
        /// inside the join callbacks, Creating in CreateRoomInternal, InRoom in OnJoinedRoom,
        /// Failed on create, join or disconnect errors, and Left in LeaveRoom. OnDisconnected
        /// treats Left as a deliberate exit.
        /// </summary>
        RS_Connecting   = 0,
        RS_Joining      = 1,
        RS_Creating     = 2,
        RS_Failed       = 3,
        RS_InRoom       = 4,
        RS_Left         = 5,
    }
    /// <summary>
    /// Type of room we are supposed to be creating.
    /// </summary>
    public enum PUNRoomType : int
    {
        /// <summary>
        /// Online and Headless wait for a master-server connection. Offline and Campaign set
        /// WarpartyPUNManager.IsCurrentlyOffline and wait for Photon offline mode. Headless rooms
        /// also turn off scene sync and use their own room options.
        /// </summary>
        RT_Online   = 0,
        RT_Offline  = 1,
        RT_Campaign = 2,
        RT_Headless = 3
    }

    /// <summary>
    /// The current room type.
    /// </summary>
    public static PUNRoomType CurrentRoomType { get; set; }

    /// <summary>
    /// The current room state.
    /// </summary>
    public static PUNRoomState CurrentRoomState { get; set; }

    /// <summary>
    /// Instance of this class.
    /// </summary>
    public static WarpartyPUNRoomManager Instance { get { return WarpartyPUNManager.RoomManager; } }

    /// <summary>
    /// Wether we are connected to an online room and in it.
    /// </summary>
    public static bool InRoom { get { return PhotonNetwork.InRoom; } }

    /// <summary>
    /// Name od the current room.
    /// </summary>
    public static string CurrentRoomName { get {
            // Returns an empty string rather than null when not in a room.
            if (PhotonNetwork.InRoom)
            {
                return PhotonNetwork.CurrentRoom.Name;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// How many players are allowed in the current room.
    /// </summary>
    public static byte CurrentRoomMaxPlayers
    {
        get
        {
            // Returns 0 outside a room, so callers can't tell "no room" from a room with no limit.
            if (PhotonNetwork.InRoom)
            {
                return PhotonNetwork.CurrentRoom.MaxPlayers;
            }
            return 0;
        }
        set
        {
            // Outside a room, the assigned value is dropped without notice.
            if (PhotonNetwork.InRoom ) PhotonNetwork.CurrentRoom.MaxPlayers = value;
        }
    }

    /// <summary>
    /// The region in which we are playing.
    /// </summary>
    public static string CurrentRoomRegion { get {
            if (PhotonNetwork.InRoom)
            {
                // Reports Photon's cloud region, but only while in a room. Otherwise it returns an
                // empty string.
                return PhotonNetwork.CloudRegion;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// The current local lobby player.
    /// </summary>
    public static WarpartyLobbyPlayer LocalLobbyPlayer { get; private set; }

    /// <summary>
    /// The current local human player.
    /// </summary>
    public static HumanPlayer LocalPlayer { get; private set; }
    #endregion

    #region LobbyPlayers
    /// <summary>
    /// Only RegisterLobbyPlayer and UnregisterLobbyPlayer change these lists. A registered player
    /// is in m_lobbyPlayers and in exactly one of the AI or human lists. It is also in the local
    /// list if it had authority when registered.
    /// </summary>
    static List<WarpartyLobbyPlayer> m_lobbyPlayers         = new List<WarpartyLobbyPlayer>(); //All of them
    static List<WarpartyLobbyPlayer> m_localLobbyPlayers    = new List<WarpartyLobbyPlayer>(); //players controlled by us
    static List<WarpartyLobbyPlayer> m_humanLobbyPlayers    = new List<WarpartyLobbyPlayer>(); //Human players only
    static List<AIWarpartyLobbyPlayer> m_AiLobbyPlayers     = new List<AIWarpartyLobbyPlayer>(); //Ai players only

    /// <summary>
    /// All lobby players.
    /// </summary>
    public static List<WarpartyLobbyPlayer> LobbyPlayers { get { return m_lobbyPlayers; } }

    /// <summary>
    /// Only lobby players which are going to be in the game.
    /// </summary>
    public static List<WarpartyLobbyPlayer> LobbyGamePlayers { get { return m_lobbyPlayers.Where(lp => !lp.PlayerIsObserver).ToList<WarpartyLobbyPlayer>(); } }

    /// <summary>
    /// Only lobby players which are spectators.
    /// </summary>
    public static List<WarpartyLobbyPlayer> LobbySpectators { get { return m_lobbyPlayers.Where(lp => lp.PlayerIsObserver).ToList<WarpartyLobbyPlayer>(); } }

    /// <summary>
    /// All lobby players which are AIs
    /// </summary>
    public static List<AIWarpartyLobbyPlayer> AiLobbyPlayers { get { return m_AiLobbyPlayers; } }

    /// <summary>
    /// All lobby players which are humans
    /// </summary>
    public static List<WarpartyLobbyPlayer> HumanLobbyPlayers { get { return m_humanLobbyPlayers; } }

    /// <summary>
    /// All lobby players that are controlled by us (we are authority)
    /// </summary>
    public static List<WarpartyLobbyPlayer> LocalLobbyPlayers { get { return m_localLobbyPlayers; } }
    #endregion

    #region GamePlayers
    /// <summary>
    /// Only RegisterGamePlayer and UnregisterGamePlayer fill these lists. Every player goes in
    /// m_allPlayers. Humans go in m_gamehumans and then in either the player or the spectator list
    /// by viewType. Non-humans go straight into m_gameplayers, AIPlayer instances also go in the AI
    /// list, and players with authority also go in the local list.
    /// </summary>
    static List<WarpartyPlayer> m_allPlayers            = new List<WarpartyPlayer>(); //All - we should still filter based on WarpartyNetworkEntityHostState.Active_HostedEntity_LOGIC
    static List<WarpartyPlayer> m_gameplayers           = new List<WarpartyPlayer>(); //our actual players
    static List<HumanPlayer> m_gamehumans               = new List<HumanPlayer>(); //we should still filter based on WarpartyNetworkEntityHostState.Active_HostedEntity_LOGIC
    static List<HumanPlayer> m_gamehumanplayers         = new List<HumanPlayer>(); //human players
    static List<HumanPlayer> m_gamehumanSpectators      = new List<HumanPlayer>(); //human spectators
    static List<AIPlayer> m_gameaiplayers               = new List<AIPlayer>(); //we Should still filter based on WarpartyNetworkEntityHostState.Active_HostedEntity_LOGIC
    static List<WarpartyPlayer> m_localGameplayers      = new List<WarpartyPlayer>(); //players controlled by us

    /// <summary>
    /// All players.
    /// </summary>
    public static List<WarpartyPlayer> AllPlayers       { get { return m_allPlayers; } }
    /// <summary>
    /// All our logic players
    /// </summary>
    public static List<WarpartyPlayer> GamePlayers      { get { return m_gameplayers; } }

    /// <summary>
    /// All humans
    /// </summary>
    public static List<HumanPlayer> GameHumans          { get { return m_gamehumans; } }

    /// <summary>
    /// All human game players.
    /// </summary>
    public static List<HumanPlayer> GameHumanPlayers    { get { return m_gamehumanplayers; } }

    /// <summary>
    /// All human spectators.
    /// </summary>
    public static List<HumanPlayer> GameHumanSpectators { get { return m_gamehumanSpectators; } }

    /// <summary>
    /// All of our game AI's
    /// </summary>
    public static List<AIPlayer> GameAIPlayers          { get { return m_gameaiplayers; } }

    /// <summary>
    /// All other local players.
    /// </summary>
    public static List<WarpartyPlayer> LocalGamePlayers { get { return m_localGameplayers; } }
    #endregion

    #region PlayerNumbers
    /// <summary>
    /// These counts read the registries directly. NumGamePlayers leaves out human spectators, while
    /// NumLobbyPlayers includes observers.
    /// </summary>
    public static int NumLobbyPlayers { get { return LobbyPlayers.Count; } }
    public static int NumGamePlayers { get { return GamePlayers.Count; } }
    public static int NumLocalLobbyPlayers { get { return LocalLobbyPlayers.Count; } }
    public static int NumLocalGamePlayers { get { return LocalGamePlayers.Count; } }
    #endregion

    /// <summary>
    /// Requests the room manager to create a room with <paramref name="RT"/>
    /// </summary>
    /// <param name="RT">Type of room</param>
    public static void CreateRoom(PUNRoomType RT)
    {
        DebugLog("Attempting to start a room with type " + RT);
        // The room type isn't passed on to CreateRoomInternal. That method reads CurrentRoomType,
        // which the coroutine sets before it calls back.
        Instance.StartCoroutine(Instance.WaitForCorrectNetworkState(RT, () => { Instance.CreateRoomInternal(); }));
    }

    /// <summary>
    /// Attempts to reach the correct network state.
    /// </summary>
    /// <param name="RT"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    IEnumerator WaitForCorrectNetworkState(PUNRoomType RT, Action callback)
    {
        // Sets Connecting before any wait, so a disconnect reported during this coroutine is not
        // mistaken for a deliberate leave.
        CurrentRoomState = PUNRoomState.RS_Connecting;

        // Asks for a fresh ticket on every attempt. The loop polls every 0.1 s of real time, so a
        // paused timeScale does not stall it. Any state other than WAITING_FOR_RESPONSE ends the
        // wait, including a failed request.
        SteamConnect.RequestAuthenticationTicket();

        //wait until the authentication ticket is successfully validated before going on
        while (SteamConnect.authSessionTicketState == SteamConnect.AuthSessionTicketRequestState.WAITING_FOR_RESPONSE)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }

        // Disconnects only when the type changes while already online and ready. For example,
        // going from Online to Headless while connected disconnects first. Going from Offline to
        // Online skips this, because IsCurrentlyOffline is still true.
        if (RT != CurrentRoomType && !WarpartyPUNManager.IsCurrentlyOffline &&
            PhotonNetwork.IsConnectedAndReady)
        {
            // The new type is set before Disconnect, so the OnDisconnected callback this
            // disconnect triggers already sees the requested type.
            CurrentRoomType = RT;
            //We need to disconnect first
            DebugLog("We need to disconnect first");
            PhotonNetwork.Disconnect();

            //Wait for us to fully disconnect
            while (PhotonNetwork.NetworkClientState != ClientState.Disconnected || PhotonNetwork.IsConnected) yield return null;
            DebugLog("Completed disconnecting");
        }
        CurrentRoomType = RT;

        // Only headless rooms turn off automatic scene sync. All other types follow the master
        // client's scene loads.
        PhotonNetwork.AutomaticallySyncScene = (RT != PUNRoomType.RT_Headless);

        // These properties are set before the room operation, so they are attached to the local
        // player when it creates or joins the room.
        Hashtable playerCustomProperties = new Hashtable();
        playerCustomProperties.Add(PUNROOMPROPERTY_VERSION_KEY, Application.version);
        playerCustomProperties.Add(PUNROOMPROPERTY_STEAMID, SteamConnect.Instance.GetPersonalSteamIDAsUlong());
        playerCustomProperties.Add(PUNROOMPROPERTY_AUTHENTICATIONTICKET, SteamConnect.GetTicketString());
        PhotonNetwork.SetPlayerCustomProperties(playerCustomProperties);

        PhotonNetwork.NickName = SteamConnect.Instance.GetPersonalName();

        // This method never calls a Photon connect itself. It only sets this flag, and the waits
        // below end once Photon reaches offline mode or the master server.
        WarpartyPUNManager.IsCurrentlyOffline = (RT == PUNRoomType.RT_Offline || RT == PUNRoomType.RT_Campaign);

        if (RT != PUNRoomType.RT_Offline && RT != PUNRoomType.RT_Campaign)
        {
            DebugLog("We are supposed to be connected, Starting to wait for connection to master server");

            while (PhotonNetwork.NetworkClientState != ClientState.ConnectedToMasterServer) yield return null;
            while (!PhotonNetwork.IsConnectedAndReady || PhotonNetwork.OfflineMode) yield return null;
            DebugLog("Completed connecting to masterserver");
        }
        else
        {
            while (!PhotonNetwork.OfflineMode) yield return null;
        }

        DebugLog("We have reached the appropriate network state for roomtype " + RT);
        // The callback runs on the same frame the state is reached, still inside this coroutine.
        callback();
    }

    /// <summary>
    /// Called internally by the room manager when we think the correct State is reached.
    /// </summary>
    void CreateRoomInternal()
    {
        // Passing an empty room name lets Photon choose a unique name. OnCreatedRoom or
        // OnCreateRoomFailed follows.
        CurrentRoomState = PUNRoomState.RS_Creating;
        DebugLog("Creating a room");

        switch (CurrentRoomType)
        {
            case PUNRoomType.RT_Online:
            case PUNRoomType.RT_Offline:
            case PUNRoomType.RT_Campaign:
                {
                    // Normal rooms allow 6 players and publish no lobby properties, so the
                    // version-filtered random join never matches them.
                    PhotonNetwork.CreateRoom(string.Empty,
                        new RoomOptions
                        {
                            MaxPlayers = 6,//maxplayers
                        });
                    break;
                }
            case PUNRoomType.RT_Headless:
                {
                    // Headless rooms run the "Headless" server plugin and publish the version for
                    // lobby matching. MaxPlayers 3 is also the expected player count in the
                    // filtered JoinRandomRoom.
                    PhotonNetwork.CreateRoom(string.Empty,
                        new RoomOptions
                        {
                            Plugins = new string[] { "Headless" },
                            CustomRoomPropertiesForLobby = new string[] { PUNROOMPROPERTY_VERSION_KEY },
                            CustomRoomProperties = new Hashtable()
                                {
                                    { PUNROOMPROPERTY_VERSION_KEY, Application.version }
                                },
                            MaxPlayers = 3,
                        });
                    break;
                }
        }
    }
    #region Named Photon Callbacks
    /// <summary>
    /// Only online rooms also open a Steam lobby, which is public only when the lobby settings say
    /// LT_Public. Host creation is deferred by one frame through the coroutine.
    /// </summary>
    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();
        DebugLog("We created a room: " + CurrentRoomName);
        if (CurrentRoomType == PUNRoomType.RT_Online)
        {
            SteamConnect.Instance.CreateSteamLobby(LobbySettingsHook.CurrentLobbyType == LobbySettingsHook.LobbyType.LT_Public);
        }
        StartCoroutine(WaitUntillEndOfFrameToCreateHost());
    }
    IEnumerator WaitUntillEndOfFrameToCreateHost()
    {
        // Waits one frame before creating the host player.
        yield return null;
        
        switch (CurrentRoomType)
        {
            case PUNRoomType.RT_Online:
                {
                    // The lobby settings are initialised before the host lobby player is
                    // instantiated, so that player finds them when it starts.
                    LobbySettingsManager.Init();
                    DebugLog("Creating host for the current room");
                    // The host lobby player is created over the network for the local Photon
                    // player and kept as LocalLobbyPlayer. RegisterLobbyPlayer may also assign
                    // this once the player registers with authority.
                    LocalLobbyPlayer = CreateHumanLobbyPlayerForConnection(PhotonNetwork.LocalPlayer);
                    WindowManager.Instance.CloseLoadingWindow(false);
                    break;
                }
            case PUNRoomType.RT_Offline:
                {
                    LobbySettingsManager.Init();
                    DebugLog("Creating host for the current room");
                    LocalLobbyPlayer = CreateHumanLobbyPlayerForConnection(PhotonNetwork.LocalPlayer);
                    // In offline play the host is marked ready at once, since no other human needs
                    // to confirm.
                    if(LocalLobbyPlayer.GetComponent<WarpartyLobbyPlayer>() != null) LocalLobbyPlayer.GetComponent<WarpartyLobbyPlayer>().playerIsReady = true;

                    if (LobbyWindow.instance != null && WarpartyPUNManager.IsCurrentlyOffline)
                    {
                        // One medium AI opponent is added, but only while the lobby window is open
                        // and the match is still offline.
                        LobbySettingsManager.Instance.AddAI(AI_PlayerManager.DifficultyLevel.MEDIUM_AI, null);
                    }
                    WindowManager.Instance.CloseLoadingWindow(false);
                    break;
                }
            // Headless and campaign rooms create no lobby player here.
            case PUNRoomType.RT_Headless:
                {
                    DebugLog("We Created a headless lobby, no player is going to be created here");
                    break;
                }
            case PUNRoomType.RT_Campaign:
                {
                    DebugLog("We Created a campaign, no player is going to be created here");
                    break;
                }

        }
        
    }
    /// <summary>
    /// Turns the server's failure message into localized text, then always ends in
    /// CleanExitToMainMenu with openNoSubCategoryOrWindow set to true.
    /// </summary>
    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        base.OnCreateRoomFailed(returnCode, message);
        CurrentRoomState = PUNRoomState.RS_Failed;
        DebugLogError("We failed to create room; code:" + returnCode + " errmsg: " + message);
        if (!string.IsNullOrEmpty(message))
        {
            string errorMsg = string.Empty;
            // Matches exact server messages. Authentication, unreachable-server and full-room
            // failures share one text, and both ban kinds share the ban text.
            switch (message)
            {
                case "FAILED_TO_REACH_STEAM_SERVERS":
                    errorMsg = Language.Get("FAILED_TO_CONNECT_TO_STEAM_SERVER");
                    break;
                case "FAILED_TO_AUTHENTICATE":
                    errorMsg = Language.Get("FAILED_TO_CONNECT_TO_STEAM_SERVER");
                    break;
                case "STEAM_BANNED_PUBLISHER":
                    errorMsg = Language.Get("BAN_MESSAGE");
                    break;
                case "STEAM_BANNED_VAC":
                    errorMsg = Language.Get("BAN_MESSAGE");
                    break;
                case "ROOM_ALLREADY_FULL":
                    errorMsg = Language.Get("FAILED_TO_CONNECT_TO_STEAM_SERVER");
                    break;
            }
            // Any message containing OUT_OF_DATE replaces the earlier choice. The second
            // space-separated word fills [VERSION]; for example, "OUT_OF_DATE 2.1" turns the text
            // into one naming "2.1".
            if(message.Contains("OUT_OF_DATE"))
            {
                string[] split = message.Split(' ');

                errorMsg = Language.Get("OUT_OF_DATE");

                if(errorMsg.Contains("[VERSION]"))
                {
                   errorMsg = errorMsg.Replace("[VERSION]", split[1]); 
                }
            }

            // An unrecognised message is passed through raw, so the user still sees the server
            // text.
            if (string.IsNullOrEmpty(errorMsg))
            {
                CleanExitToMainMenu(ExitCause.EC_CreationFailed, message,true);
            }
            else
            {
                CleanExitToMainMenu(ExitCause.EC_CreationFailed, errorMsg, true);
            }
        }
        else
        {
            CleanExitToMainMenu(ExitCause.EC_CreationFailed, message, true);
        }
    }
    #endregion

    #region Joining random lobbies
    /// <summary>
    /// Requests the room manager to join a room roomName on region by name, from identifier ri if available.
    /// </summary>
    /// <param name="RT">roomType we want to join</param>
    /// <param name="roomName">name of the room we want to join</param>
    /// <param name="region">For RT_Online, this is the region we want to join</param>
    public static void JoinRoom(PUNRoomType RT, string roomName, string region = "")
    {
        DebugLog("Joining room:  " + roomName);
        // The region is written before the coroutine, so any reconnect inside it targets that
        // region. The default empty string is written too, replacing any earlier fixed region.
        PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = region;
        Instance.StartCoroutine(Instance.WaitForCorrectNetworkState(RT, () => {
            // The state becomes Joining only after the network state is reached, just before the
            // join request goes out.
            CurrentRoomState = PUNRoomState.RS_Joining;
            PhotonNetwork.JoinRoom(roomName);
        }));
    }

    /// <summary>
    /// Requests the room manager to join a random room with the desired roomtype
    /// </summary>
    /// <param name="RT">roomType we want to join</param>
    public static void JoinRoom(PUNRoomType RT, bool filterVersion = true)
    {
        DebugLog("Joining random room - " + RT);
        Instance.StartCoroutine(Instance.WaitForCorrectNetworkState(RT, () => {
            DebugLog("Calling JoinRandomRoom for version: " + Application.version);

            // Sends only the version key again. The Steam ID and ticket set in
            // WaitForCorrectNetworkState are left as they are.
            Hashtable playerCustomProperties = new Hashtable();
            playerCustomProperties.Add(PUNROOMPROPERTY_VERSION_KEY, Application.version);

            PhotonNetwork.SetPlayerCustomProperties(playerCustomProperties);

            CurrentRoomState = PUNRoomState.RS_Joining;
            if(filterVersion)
            {
                ExitGames.Client.Photon.Hashtable versionCheck = new ExitGames.Client.Photon.Hashtable();
                versionCheck.Add(WarpartyPUNRoomManager.PUNROOMPROPERTY_VERSION_KEY, Application.version);
                // Matches only rooms whose version property equals this client's version exactly
                // and whose MaxPlayers is 3. Of the rooms created here, only headless rooms fit
                // both.
                PhotonNetwork.JoinRandomRoom(versionCheck, 3);
            }
            else
            {
                // Without the filter, any open visible room in the lobby can be joined, whatever
                // its version.
                PhotonNetwork.JoinRandomRoom();
            }
        }));
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        // Photon also raises this for the creator after OnCreatedRoom, so a new host reaches
        // InRoom here as well.
        CurrentRoomState = PUNRoomState.RS_InRoom;
        DebugLog("We joined a room");
    }

    /// <summary>
    /// Headless rooms ignore arrivals entirely. Otherwise a newcomer arriving during a countdown is
    /// closed out. Photon honours CloseConnection only from the master client.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        if (CurrentRoomType == PUNRoomType.RT_Headless)
            return;

        if(LobbySettingsManager.Instance.countdownSeconds > 0)
        {
            PhotonNetwork.CloseConnection(newPlayer);
            return;
        }

        //Only the master client can accept players not on a joined lobby.
        if (PhotonNetwork.IsMasterClient)
        {
            //We accept the player for now
            WarpartyLobbyPlayer userPlayer = CreateHumanLobbyPlayerForConnection(newPlayer);

            if (WarpartyLobbyPlayer.AllHuman.Count(x => !x.PlayerIsObserver) > LobbySettingsHook.MaxPlayerCount)
            {
                userPlayer.RemoteOnSpectatorClicked();
            }
        }
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        base.OnJoinRoomFailed(returnCode, message);
        // Only headless rooms get message mapping or the create-room fallback. Any other room type
        // fails straight to the main menu with the raw message.
        if(CurrentRoomType == PUNRoomType.RT_Headless)
        {
            if (!string.IsNullOrEmpty(message))
            {
                string errorMsg = string.Empty;
                switch (message)
                {
                    case "FAILED_TO_REACH_STEAM_SERVERS":
                        errorMsg = Language.Get("FAILED_TO_CONNECT_TO_STEAM_SERVER");
                        break;
                    case "FAILED_TO_AUTHENTICATE":
                        errorMsg = Language.Get("FAILED_TO_CONNECT_TO_STEAM_SERVER");
                        break;
                    case "STEAM_BANNED_PUBLISHER":
                        errorMsg = Language.Get("BAN_MESSAGE");
                        break;
                    case "STEAM_BANNED_VAC":
                        errorMsg = Language.Get("BAN_MESSAGE");
                        break;
                    case "ROOM_ALLREADY_FULL":
                        errorMsg = Language.Get("FAILED_TO_CONNECT_TO_STEAM_SERVER");
                        break;
                }
                if (message.Contains("OUT_OF_DATE"))
                {
                    string[] split = message.Split(' ');

                    errorMsg = Language.Get("OUT_OF_DATE");

                    if (errorMsg.Contains("[VERSION]"))
                    {
                        errorMsg = errorMsg.Replace("[VERSION]", split[1]);
                    }
                }

                if (string.IsNullOrEmpty(errorMsg))
                {
                    CleanExitToMainMenu(ExitCause.EC_JoinFailed, message, true);
                }
                else
                {
                    CleanExitToMainMenu(ExitCause.EC_JoinFailed, errorMsg, true);
                }
            }
            else
            {
                // An empty failure message in headless mode is taken to mean no room is available,
                // so this client creates a headless room itself.
                DebugLog("No random room available, making a room instead");
                CreateRoom(PUNRoomType.RT_Headless);
            }
        }
        else
        {
            CurrentRoomState = PUNRoomState.RS_Failed;
            // Uses the default openNoSubCategoryOrWindow of false, so CleanExitToMainMenu may
            // reopen the lobby's origin window.
            CleanExitToMainMenu(ExitCause.EC_JoinFailed, message);
            DebugLogError("We failed to join room; code:" + returnCode + " errmsg: " + message);
        }
    }
    #endregion

    #region Leaving Lobby

    /// <summary>
    /// Leave the current room.
    /// </summary>
    public static void LeaveRoom()
    {
        DebugLog("Leaving the room");
        // Sets Left before leaving. OnLeftRoom then disconnects, and OnDisconnected sees Left and
        // exits quietly with EC_None.
        CurrentRoomState = PUNRoomState.RS_Left;
        PhotonNetwork.LeaveRoom();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        DebugLog(otherPlayer + " has left the room");

        // Finds the leaver's game player and lobby player by matching the Photon Player against
        // each object's AssignedConnection.
        HumanPlayer otherHPlayer = WarpartyPlayer.AllHuman.FirstOrDefault(wp => wp != null && wp.AssignedConnection == otherPlayer);
        WarpartyLobbyPlayer otherLPlayer = WarpartyLobbyPlayer.AllHuman.FirstOrDefault(wp => wp != null && wp.AssignedConnection == otherPlayer);

        // With no matching object, only headless rooms act, and only while a settings manager
        // exists. The local client then leaves too and exits with a message chosen from its own
        // verification result.
        if(!otherHPlayer && !otherLPlayer)
        {
            if(CurrentRoomType == PUNRoomType.RT_Headless)
            {
                if(LobbySettingsManager.Instance != null ||
                    WarpartyPUNGameSettingsManager.Instance   != null)
                {
                    if (PhotonNetwork.CurrentRoom == null)
                    {
                        PhotonNetwork.Disconnect();
                    }
                    else
                    {
                        LeaveRoom();
                    }

                    // A NotCorrect check shows the Steam-connection text, Correct shows the
                    // opponent-disconnected text, and anything else a plain lost-connection text.
                    if (WarpartyLobbyPlayer.Local != null &&
                        WarpartyLobbyPlayer.Local.VerifiedPlayer == WarpartyLobbyPlayer.PlayerChecked.NotCorrect)
                    {
                        CleanExitToMainMenu(ExitCause.EC_Disconnect, Language.Get("FAILED_TO_CONNECT_TO_STEAM_SERVER"));
                    }
                    else if (WarpartyLobbyPlayer.Local != null &&
                        WarpartyLobbyPlayer.Local.VerifiedPlayer == WarpartyLobbyPlayer.PlayerChecked.Correct)
                    {
                        CleanExitToMainMenu(ExitCause.EC_Disconnect, Language.Get("DISCONNECT_OPPONENT_MESSAGE"));
                    }
                    else
                    {
                        CleanExitToMainMenu(ExitCause.EC_Disconnect, "Connection to server is lost");
                    }
                }
            }
            return;
        }
        if (otherHPlayer != null && LevelCollectionManager.Instance != null)
        {
            List<BaseEntity> otherEntities = LevelCollectionManager.Instance.GetPlayerEntities(otherHPlayer);

            // The teammate is the last player in AllGamePlayers on the leaver's team, other than
            // the leaver.
            WarpartyPlayer teamPlayer = null;
            foreach(WarpartyPlayer wp in WarpartyPlayer.AllGamePlayers)
            {
                if(wp.iTeamID == otherHPlayer.iTeamID && wp != otherHPlayer)
                {
                    teamPlayer = wp;
                }
            }

            // Units other than None, villager and chieftain pass to the teammate. Those three
            // types are cleaned up, but only on the master client. The loop runs from the end of
            // the list.
            if (teamPlayer && otherEntities != null && otherEntities.Count > 0)
            {
                for (int i = otherEntities.Count - 1; i >= 0; i--)
                {
                    if (otherEntities[i] == null)
                        continue;

                    if (otherEntities[i].UnitEntityType != UnitEntityType.ET_None &&
                        otherEntities[i].UnitEntityType != UnitEntityType.ET_Villager &&
                        otherEntities[i].UnitEntityType != UnitEntityType.ET_Chieftain)
                    {
                        otherEntities[i].SetOwnerAsTeamMate(teamPlayer);
                    }
                    else if (PhotonNetwork.IsMasterClient)
                    {
                        otherEntities[i].CleanupEntity(null, true);
                    }
                }
            }
            {
                List<BaseEntity> allEntities = LevelCollectionManager.Instance.GetPlayerEntities(teamPlayer);
                for (int i = allEntities.Count - 1; i >= 0; i--)
                {
                    if (allEntities[i] == null)
                        continue;

                    // The teammate's entities get WasDestroyed reset and a visibility update. Then
                    // every level entity is refreshed through the level map manager, so fog of war
                    // reflects the new ownership.
                    allEntities[i].WasDestroyed = false;

                    if(allEntities[i].MapManager)
                    {
                        allEntities[i].MapManager.RequestVisibilityUpdate(allEntities[i]);
                        allEntities[i].MapManager.CalculateVisibilityChunk();
                    }
                }

                for (int i = 0; i < LevelCollectionManager.Instance.aAllEntities.Count; i++)
                {
                    BaseEntity entity = LevelCollectionManager.Instance.aAllEntities[i];

                    if (entity == null)
                        continue;

                    LevelGameState.Instance.MapManager.RequestVisibilityUpdate(entity);
                    LevelGameState.Instance.MapManager.CalculateVisibilityChunk();
                }

                // Only the server marks the leaver defeated, so the result is decided in one
                // place.
                if (WarpartyNetworkBehaviour.isServer)
                {
                    otherHPlayer.MarkThisPlayerDefeated();
                }
            }
        }

        if(otherLPlayer != null)
        {
            // A leaver still in the lobby is kicked, removing their lobby player.
            otherLPlayer.KickPlayer();
        }
    }

    public override void OnLeftRoom()
    {
        DebugLog("We left the room");

        // Leaving a room always ends the Photon connection as well. The next create or join
        // reconnects through WaitForCorrectNetworkState.
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
        }

        base.OnLeftRoom();
    }
    #endregion

    #region Room Stuff
    /// <summary>
    /// Change the listing of the current room.
    /// </summary>
    /// <param name="listed">bool</param>
    public void SetRoomListed(bool listed)
    {
        // IsVisible controls whether the room appears in lobby listings. Outside a room the call
        // does nothing.
        if (PhotonNetwork.InRoom)
            PhotonNetwork.CurrentRoom.IsVisible = listed;
    }

    /// <summary>
    /// Change a custom property of the current room.
    /// </summary>
    /// <param name="key">hash key</param>
    /// <param name="value">the value of the key</param>
    public static void SetCustomRoomProperty(string key, object value)
    {
        if (PhotonNetwork.CurrentRoom != null)
        {
            // Takes the room's current property table, sets one key, then sends the whole table
            // back through SetCustomProperties.
            Hashtable hash = PhotonNetwork.CurrentRoom.CustomProperties;

            hash[key] = value;

            PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
        }
    }

    #region Room D/L
    /// <summary>
    /// Holds at most one pending room-list callback. A new accepted request replaces it, and the
    /// next OnRoomListUpdate uses it and clears it.
    /// </summary>
    static UnityAction<List<MatchSettings>> RequestRoomCallback = null;

    /// <summary>
    /// A SQL-type lobby, so room lists can be queried with the filter strings that RoomFilter
    /// builds.
    /// </summary>
    static TypedLobby CustomGameLobby = new TypedLobby("WarpartyCustomGameLobby", LobbyType.SqlLobby);

    public struct RoomFilter
    {
        public int MapID;
        public byte MaxPlayers;
        public bool filterResources;
        public LobbySettingsHook.ResourceIncreaseType resourceIncreaseType;
        public int VillagersAmount;

        public string GetRoomFilterString()
        {
            // Always starts with "C0 = 0". Zero MapID or VillagersAmount adds no condition. For
            // example, MapID 5 with resource filtering on a type whose value is 2 gives "C0 = 0
            // AND C1 = 5 AND C3 = 2".
            string filter = "C0 = " + 0;
            if (MapID > 0)
            {
                filter = filter + " AND C1 = " + MapID;
            }
            if (filterResources)
            {
                filter = filter + " AND C3 = " + (int)resourceIncreaseType ;
            }
            if (VillagersAmount > 0)
            {
                filter = filter + " AND C4 = " + VillagersAmount;
            }

            return filter;
        }
    }

    /// <summary>
    /// Request the roomlist from the server we are currently in.
    /// </summary>
    /// <param name="callback">callback for when we have a response</param>
    /// <returns>true</returns>
    public static bool RequestRoomList(UnityAction<List<MatchSettings>> callback, RoomFilter filter)
    {
        // When ready, the query is sent at once. Otherwise the client first reaches the Online
        // state through LevelCoroutineHelper and queries then. The method returns true either way,
        // whether or not a list ever arrives.
        if (PhotonNetwork.IsConnectedAndReady)
        {
            RequestRoomListInternal(callback, filter);
        }
        else
        {
            LevelCoroutineHelper.BeginCoroutine(Instance.WaitForCorrectNetworkState(PUNRoomType.RT_Online, ()=> {
                RequestRoomListInternal(callback, filter);
            }));
        }
        return true;
    }

    static void RequestRoomListInternal(UnityAction<List<MatchSettings>> callback, RoomFilter filter)
    {
        // The callback is kept only if Photon accepted the request. If it refused, the caller's
        // callback is never called.
        if(PhotonNetwork.GetCustomRoomList(CustomGameLobby, filter.GetRoomFilterString()))
        {
            RequestRoomCallback = callback;
        }
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        base.OnRoomListUpdate(roomList);

        // Whatever room-list update comes next uses the pending callback. Null entries are
        // skipped, and the callback is cleared even when none was set.
        if(RequestRoomCallback != null)
        {
            List<MatchSettings> matchList = new List<MatchSettings>();
            foreach(RoomInfo roomInfo in roomList)
            {
                if (roomInfo != null)
                {
                    matchList.Add(new MatchSettings(roomInfo));
                }
            }

            RequestRoomCallback(matchList);
        }
        RequestRoomCallback = null;   
    }
    #endregion

    #region Region change
    /// <summary>
    /// Change the connection region silently
    /// </summary>
    /// <param name="RT">room type</param>
    /// <param name="callback">callback</param>
    /// <param name="region">Region we want to change to</param>
    /// <returns></returns>
    public static IEnumerator ChangeRegion(PUNRoomType RT, Action callback, string region)
    {
        Debug.Log("Disconnecting silently");
        // A silent disconnect makes OnDisconnected skip the exit-to-menu handling. The new region
        // is then set while the old connection closes.
        SilentDisconnect();

        Debug.Log("Setting the region");
        PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = region;

        // Polls every 0.1 s of real time until fully disconnected, then runs
        // WaitForCorrectNetworkState as a nested coroutine with the caller's callback.
        while (PhotonNetwork.IsConnected)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        Debug.Log("Starting to wait for the correct network state");
        yield return Instance.WaitForCorrectNetworkState(RT, callback);
    }
    #endregion
    #endregion

    #region Lobby Player Registration and unregistration
    /// <summary>
    /// Creates a <see cref="WarpartyLobbyPlayer"></see> over the network
    /// </summary>
    /// <param name="conn">Connection server to assign the player to.</param>
    /// <returns>Created player</returns>
    public WarpartyLobbyPlayer CreateHumanLobbyPlayerForConnection(Player conn)
    {
        // Instantiates the human lobby-player prefab over the network, passing the Photon Player
        // as the only instantiation data.
        return WarpartyPUNUtility.PUNInstantiate<WarpartyLobbyPlayer>
            (WarpartyPUNManager.s_humanLobbyPlayerPrefab, 0, new object[] { conn });
    }

    /// <summary>
    /// Returns false without changes for a null or already registered player. Otherwise it adds the
    /// player to the fitting lists, renumbers players and sets Registered.
    /// </summary>
    public static bool RegisterLobbyPlayer(WarpartyLobbyPlayer lobbyplayer)
    {
        if (lobbyplayer == null)
        {
            DebugLogError("We tried to register a null lobbyplayer");
            return false;
        }
        //We are already registered???
        if (m_lobbyPlayers.Contains(lobbyplayer))
        {
            DebugLogWarning("We tried to register " + lobbyplayer + " but they were allready registered");
            return false;
        }

        m_lobbyPlayers.Add(lobbyplayer);
        // The as-cast gives null for human players, so this branch sorts AI players from humans.
        if (lobbyplayer as AIWarpartyLobbyPlayer)
        {
            m_AiLobbyPlayers.Add(lobbyplayer as AIWarpartyLobbyPlayer);
        }
        else
        {
            m_humanLobbyPlayers.Add(lobbyplayer);
        }

        // A player registered with authority joins the local list. A local human also becomes
        // LocalLobbyPlayer, replacing any earlier one.
        if(lobbyplayer.HasAuthority)
        {
            m_localLobbyPlayers.Add(lobbyplayer);
            if(!(lobbyplayer as AIWarpartyLobbyPlayer))
            {
                LocalLobbyPlayer = lobbyplayer;
            }
        }

        if(Instance)
        {
            Instance.RefreshPlayerNumbers();
        }
        // CleanExitToMainMenu checks this flag to decide which players still need unregistering.
        lobbyplayer.Registered = true;
        return true;
    }

    /// <summary>
    /// Returns false for a null or unregistered player. With destroy set, it also handles leaving,
    /// network destruction and renumbering.
    /// </summary>
    public static bool UnregisterLobbyPlayer(WarpartyLobbyPlayer lobbyplayer, bool destroy)
    {
        if(lobbyplayer == null)
        {
            DebugLogError("We tried to unregister a null lobbyplayer");
            return false;
        }
        if(!m_lobbyPlayers.Contains(lobbyplayer))
        {
            DebugLogWarning("We tried to unregister " + lobbyplayer + " but they were not registered");
            return false;
        }

        if(destroy)
            lobbyplayer.CmdRequestSpawning(-1, -1);

        m_lobbyPlayers.Remove(lobbyplayer);
        if (m_localLobbyPlayers.Contains(lobbyplayer)) m_localLobbyPlayers.Remove(lobbyplayer);
        if (lobbyplayer as AIWarpartyLobbyPlayer)
        {
            m_AiLobbyPlayers.Remove(lobbyplayer as AIWarpartyLobbyPlayer);
        }
        else
        {
            m_humanLobbyPlayers.Remove(lobbyplayer);
        }

        // The lobby's start button is re-checked after every removal, since the player count
        // changed.
        if (LobbyWindow.instance != null)  LobbyWindow.instance.CheckIfStartButtonCanBeActivated();

        if (destroy)
        {
            // A non-master client whose own lobby player is destroyed leaves the room. Only the
            // master destroys the networked object.
            if(LocalLobbyPlayer == lobbyplayer && !PhotonNetwork.IsMasterClient)
            {
                LeaveRoom();
                LocalLobbyPlayer = null;
            }
            if(PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.Destroy(lobbyplayer.gameObject);
            }
            if (Instance)
            {
                // Players are renumbered only on the destroy path. With destroy false, numbers
                // stay as they were.
                Instance.RefreshPlayerNumbers();
            }
        }
        lobbyplayer.Registered = false;
        return true;
    }
    /// <summary>
    /// Numbers non-observers from 1 in WarpartyLobbyPlayer.All order and gives observers -1. For
    /// example, [A, observer, B] gets 1, -1 and 2, so observers never take a number.
    /// </summary>
    public void RefreshPlayerNumbers()
    {
        int currentPlayerNumber = 0;
        for(int i = 0; i < WarpartyLobbyPlayer.All.Count; i++)
        {
            WarpartyLobbyPlayer wlp = WarpartyLobbyPlayer.All[i];
            wlp.playerNumber = wlp.PlayerIsObserver ? -1 : ++currentPlayerNumber;
        }
    }

    public void CheckClearSpawnLocations()
    {
        // Reservations are dropped only once no lobby player is registered, so a half-empty lobby
        // keeps its claims.
        if(m_lobbyPlayers.Count == 0)
        {
            Instance._spawnLocationReservations.Clear();
        }
    }
    #endregion

    #region Disconnecting/Exiting
    /// <summary>
    /// A one-shot flag that OnDisconnected reads and resets, so only the disconnect right after
    /// SilentDisconnect is silent.
    /// </summary>
    static bool nextDisconnectIsSilent = false;

    /// <summary>
    /// Force disconnect without disconnecting cleanly or doing any callbacks.
    /// </summary>
    public static void SilentDisconnect()
    {
        nextDisconnectIsSilent = true;
        PhotonNetwork.Disconnect();
    }
    public override void OnDisconnected(DisconnectCause cause)
    {
        // The Steam ticket is cancelled on every disconnect, silent ones included, before anything
        // else runs.
        SteamConnect.CancelTicket();

        DebugLog("We disconnected with cause: " + cause);

        if(nextDisconnectIsSilent)
        {
            nextDisconnectIsSilent = false;
            return;
        }

        //helpful when the disconnect wass reported as a failure.
        if(CurrentRoomState == PUNRoomState.RS_Left)
        {
            CleanExitToMainMenu(ExitCause.EC_None, string.Empty);
            return;
        }

        //Headless lobbies should be attempted to reconnect and not back to main menu
        if (CurrentRoomType == PUNRoomType.RT_Headless && cause == DisconnectCause.DisconnectByClientLogic)
            return;

        string error = string.Empty;
        CurrentRoomState = PUNRoomState.RS_Failed;
        // Each listed cause gets a text, and unlisted causes leave it empty. The text reaches the
        // user only if the localized disconnect message contains [ERROR].
        switch(cause)
        {
            case DisconnectCause.None:
                error = "Server not available";
                break;
            case DisconnectCause.ExceptionOnConnect:
                error = "The cloud is not available. Make sure your connection is stable and your ports (UDP 5055 - 5058) are available";
                break;
            case DisconnectCause.Exception: //offline
                error = Language.Get("NO_NETWORK_AVAILABLE");
                break;
            case DisconnectCause.ServerTimeout:
                error = "The cloud disconnected you because you failed to confirm your connection";
                break;
            case DisconnectCause.ClientTimeout:
                error = "You disconnected from the cloud because you did not receive a connection confirmation";
                break;
            case DisconnectCause.InvalidAuthentication:
            case DisconnectCause.CustomAuthenticationFailed:
            case DisconnectCause.AuthenticationTicketExpired:
                error = "Authentication failed, your connection could not be authenticated in the cloud (" + cause.ToString() + ")";
                break;
            case DisconnectCause.MaxCcuReached:
                error = "Reached maximum concurrent users on the cloud";
                break;
            case DisconnectCause.InvalidRegion:
                error = "Invalid region, the cloud is either not available for your region or there is a problem with the cloud";
                break;
            case DisconnectCause.OperationNotAllowedInCurrentState:
                error = "Operation not authorized";
                break;
            case DisconnectCause.DisconnectByServerLogic:
                error = "The cloud denied your connection";
                break;
            case DisconnectCause.DisconnectByClientLogic:
                error = "The game or cloud denied your connection or was no longer available";
                break;
        }
        CleanExitToMainMenu(ExitCause.EC_Disconnect, error);

        // After the exit handling, a client still in a room also leaves it.
        if(PhotonNetwork.InRoom)
            PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// All reasons we can exit the room in some way.
    /// </summary>
    public enum ExitCause
    {
        /// <summary>
        /// CleanExitToMainMenu maps each cause to a message key. EC_None shows no message window.
        /// </summary>
        EC_Disconnect       = 0,
        EC_CreationFailed   = 1,
        EC_JoinFailed       = 2,
        EC_None             = 3,
    }
    #endregion

    #region GamePlayer Registration and unregistration
    /// <summary>
    /// Register a new player to the GamePlayers list
    /// </summary>
    /// <param name="player">GamePlayer to register</param>
    /// <returns>If we have succesfully registered or not</returns>
    public static bool RegisterGamePlayer(WarpartyPlayer player)
    {
        // Returns false for a null or already registered player. Otherwise it sorts the player
        // into the game lists and sets Registered.
        if (player == null)
        {
            DebugLogError("We tried to register a null WarpartyPlayer");
            return false;
        }

        if (m_allPlayers.Contains(player))
        {
            DebugLogWarning("We tried to register " + player.FullNetworkedName + " but they were allready registered");
            return false;
        }

        DebugLog("Registering " + player.FullNetworkedName + " as a game player");

        m_allPlayers.Add(player);

        if(player as HumanPlayer)
        {
            HumanPlayer hp = player as HumanPlayer;
            m_gamehumans.Add(hp);

            // Humans are split by viewType. Only PLAYER humans count as game players, and all
            // others are spectators.
            if(hp.viewType == HumanPlayer.ViewType.PLAYER)
            {
                m_gameplayers.Add(player);
                m_gamehumanplayers.Add(hp);
            }
            else
            {
                m_gamehumanSpectators.Add(hp);
            }
        }
        else
        {
            m_gameplayers.Add(player);
        }

        if(player as AIPlayer)
        {
            m_gameaiplayers.Add(player as AIPlayer);
        }

        if(player.hasAuthority)
        {
            m_localGameplayers.Add(player);
            if(player as HumanPlayer)
            {
                LocalPlayer = player as HumanPlayer;

                // When the local human registers and friend/foe colours are on, every current game
                // player is recoloured relative to the local player. Players who register later
                // are not recoloured here.
                if (SettingsSave.Instance != null && SettingsSave.Instance.friendFoeColors)
                {
                    foreach (WarpartyPlayer wp in WarpartyPlayer.AllGamePlayers)
                    {
                        wp.cPlayerColor = LocalGameSettings.GetFriendFoeColor(wp, wp.cPlayerColor);
                    }
                }
            }
        }

        player.Registered = true;
        return true;
    }

    /// <summary>
    /// Unregisters a game player.
    /// </summary>
    /// <param name="player">GamePlayer to unregister</param>
    /// <returns>if we could unregister the player or not</returns>
    public static bool UnregisterGamePlayer(WarpartyPlayer player)
    {
        if (player == null)
        {
            DebugLogError("We tried to unregister a null WarpartyPlayer");
            return false;
        }
        // Clears Registered first, then removes the player from every list that holds it.
        // LocalPlayer is also cleared if it was this player.
        if (!m_allPlayers.Contains(player))
        {
            DebugLogWarning("We tried to unregister " + player + " but they were not registered");
            return false;
        }

        DebugLog("Unregistering " + player + " as a game player");
        player.Registered = false;
        if (m_allPlayers.Contains(player))                  m_allPlayers.Remove(player);
        if (m_gameplayers.Contains(player))                 m_gameplayers.Remove(player);
        // For non-humans the cast gives null, so these human-list checks find nothing to remove.
        if (m_gamehumans.Contains(player as HumanPlayer))   m_gamehumans.Remove(player as HumanPlayer);
        if (m_gamehumanplayers.Contains(player as HumanPlayer)) m_gamehumanplayers.Remove(player as HumanPlayer);
        if (m_gamehumanSpectators.Contains(player as HumanPlayer)) m_gamehumanSpectators.Remove(player as HumanPlayer);


        if (player as AIPlayer)                             m_gameaiplayers.Remove(player as AIPlayer);
        if (m_localGameplayers.Contains(player))            m_localGameplayers.Remove(player);

        if(LocalPlayer == player)                           LocalPlayer = null;

        return true;
    }
    #endregion

    #region MasterClientSwitched
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);

        DebugLog(newMasterClient + " has been assigned as the masterclient");
        // Non-headless rooms leave when the master changes. This calls PhotonNetwork.LeaveRoom
        // directly, so the state is not set to Left, and the disconnect that OnLeftRoom triggers
        // takes OnDisconnected's error path.
        if (CurrentRoomType == PUNRoomType.RT_Headless)
            return;

        PhotonNetwork.LeaveRoom();
    }
    #endregion

    #region Spawn locations
    public void RequestSpawnLocation(int locationIndex, int playerNumber, int sendBtnLocationIndex)
    {
        //when the request was sent by a client other than the one in the spawn location
        if (locationIndex >= 0 && _spawnLocationReservations.ContainsKey(sendBtnLocationIndex))
        {
            return;
        }

        WarpartyLobbyPlayer player = null;
        // Finds the lobby player with this playerNumber. A request for the location it already
        // holds ends here.
        foreach (WarpartyLobbyPlayer pl in WarpartyLobbyPlayer.All)
        {
            if (pl.playerNumber == playerNumber)
            {
                player = pl;

                // already placed there
                if (pl.spawnLocationIndex == locationIndex && pl.spawnLocationIndex >= 0)
                    return;

                break;
            }
        }

        if (!player) return;

        // Disallow the player resetting the spawn location if it wasn't sent by the client changing it
        if (!player.HasAuthority && locationIndex == -1 && sendBtnLocationIndex >= 0)
        {
            if (!_spawnLocationReservations.ContainsKey(sendBtnLocationIndex) || playerNumber != _spawnLocationReservations[sendBtnLocationIndex])
                return;
        }

        // unclaim existing spawn locations for this player number
        List<int> removals = new List<int>();
        foreach (KeyValuePair<int, int> entry in _spawnLocationReservations)
        {
            if (entry.Value == playerNumber)
                removals.Add(entry.Key);
        }
        foreach (int key in removals)
        {
            if (_spawnLocationReservations.ContainsKey(key))
            {
                Debug.Log($"Clearing player {_spawnLocationReservations[key]}\'s spawn location: {key}");
                _spawnLocationReservations.Remove(key);
            }
        }

        // A claim also drops the player's previous index, then records the new one. For example,
        // player 2 at location 1 asking for 3 ends with only 3 mapped to 2.
        if (locationIndex >= 0)
        {
            // overlap the previous spawn location for this player number
            if (player.spawnLocationIndex >= 0 && _spawnLocationReservations.ContainsKey(player.spawnLocationIndex))
            {
                Debug.Log($"Clearing player {playerNumber}\'s spawn location: {locationIndex}");
                _spawnLocationReservations.Remove(player.spawnLocationIndex);
            }

            _spawnLocationReservations[locationIndex] = playerNumber;
        }

        // The stored index is updated even on a clear, which sets it to -1.
        player.spawnLocationIndex = locationIndex;
    }
    #endregion

    /// <summary>
    /// Runs in this order: destroy the settings managers, unregister and destroy every game player
    /// and then every lobby player, clear reservations, and update the UI unless a next mission is
    /// loading. Then it leaves the room or disconnects and resets loadNextMission.
    /// </summary>
    public static void CleanExitToMainMenu(ExitCause cause, string errorMsg = "", bool openNoSubCategoryOrWindow = false)
    {
        if(LobbySettingsManager.Instance)
            Destroy(LobbySettingsManager.Instance.gameObject);
        if(WarpartyPUNGameSettingsManager.Instance)
            Destroy(WarpartyPUNGameSettingsManager.Instance.gameObject);
        // Keeps taking the first entry of WarpartyPlayer.All until the list is empty,
        // unregistering it if it is still registered.
        while (WarpartyPlayer.All.Count > 0)
        {
            WarpartyPlayer player = WarpartyPlayer.All[0];

            if (player.Registered)
            {
                UnregisterGamePlayer(player);
            }
            Destroy(player.gameObject);
        }
        while (WarpartyLobbyPlayer.All.Count > 0)
        {
            WarpartyLobbyPlayer player = WarpartyLobbyPlayer.All[0];

            if (WarpartyLobbyPlayer.All[0].Registered)
            {
                // Unregisters with destroy false, so no per-player leave or network destroy
                // happens. Destroy handles the object here.
                UnregisterLobbyPlayer(WarpartyLobbyPlayer.All[0], false);
            }
            Destroy(player.gameObject);
        }
        if(Instance)
        {
            Instance._spawnLocationReservations.Clear();
        }

        // When the next mission is loading, all menu, window and message handling is skipped.
        if (!GameState.loadNextMission)
        {
            WindowManager.Instance.OpenLoadingWindow();
            if (SteamConnect.Instance.HasLobby())
                SteamConnect.Instance.LeaveSteamLobby();

            WindowManager.Instance.CloseActiveWindow();

            GameState.ChangeGameState(new MainMenuGameState());

            // The origin window is used only when no game settings manager exists, a lobby window
            // is open, and openNoSubCategoryOrWindow is false. Otherwise w is null.
            var w = WarpartyPUNGameSettingsManager.Instance || LobbyWindow.instance == null ||
                openNoSubCategoryOrWindow ? null : LobbyWindow.instance.GetOriginWindow();

            // Window priority: pending end video first, then campaign selection outside the
            // tutorial, then the lobby's origin window, and finally the main menu.
            if (GameState.ShowEndVideo && GameState.CurrentLevelType != null)
            {
                GameState.ShowEndVideo = false;
                WindowManager.Instance.OpenSecondaryWindow(new VideoWindow(GameState.CurrentLevelType.CutSceneEndVideoPath, GameState.CurrentLevelType.SubtitlesEndVideoInfo, string.Empty, false));
            }
            else if (GameState.campaignMode && PlayerProfileData.Instance != null && !PlayerProfileData.Instance.IsTutorial)
            {
                WindowManager.Instance.OpenWindow(new CampaignSelectionWindow()); 
            }
            else if(w != null) WindowManager.Instance.OpenWindow(w);
            else
            {
                // Show match info
                if (ScoreWindow.Instance != null && ScoreWindow.Instance.showAfterMatch && CurrentRoomType == PUNRoomType.RT_Online)
                {
                    ScoreWindow.Instance.ActivatePostMatch();
                    // Showing the post-match score for online rooms sets the cause to None, so no
                    // exit message appears on top of it.
                    cause = ExitCause.EC_None;
                }
                ScoreWindow.Instance = null;

                MainMenuWindow mainMenu = new MainMenuWindow();
                // Without a game settings manager, the main menu opens on its multiplayer section.
                if (!WarpartyPUNGameSettingsManager.Instance) mainMenu.ShowSubCategory(MainMenuWindow.SubCategory.MultiPlayer);

                WindowManager.Instance.OpenWindow(mainMenu);
            }
            string message = string.Empty;
            switch (cause)
            {
                case ExitCause.EC_Disconnect:
                    message = Language.Get("DISCONNECTED_SERVER");
                    break;
                case ExitCause.EC_CreationFailed:
                    message = Language.Get("ROOM_CREATE_FAIL");
                    break;
                case ExitCause.EC_JoinFailed:
                    message = Language.Get("ROOM_JOIN_FAIL");
                    break;
                default:
                    break;
            }
            // The error text appears only where the localized message contains [ERROR]; otherwise
            // errorMsg is dropped.
            if (message.Contains("[ERROR]"))
            {
                message = message.Replace("[ERROR]", errorMsg);
            }

            if (message != string.Empty)
            {
                Debug.Log("Exit to main menu with message: " + errorMsg);
                WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(message, Language.Get("OK_CONFIRM")));
            }
        }

        if (PhotonNetwork.CurrentRoom == null)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            // LeaveRoom sets Left, so the disconnect that follows from OnLeftRoom runs this method
            // again with EC_None, which shows no message.
            LeaveRoom();
        }

        // Reset last, so the flag affects only one exit.
        GameState.loadNextMission = false;
    }

    #region Debug

    /// <summary>
    /// Turns all three log helpers on or off together. The Debug.Log calls in ChangeRegion and
    /// RequestSpawnLocation bypass it.
    /// </summary>
    protected static bool bVerbose = true;

    static void DebugLog(string message)
    {
        if (bVerbose)
        {
            Debug.Log("[PUN Room manager] " + message);
        }
    }
    static void DebugLogWarning(string message)
    {
        if (bVerbose)
        {
            Debug.LogWarning("[PUN Room manager] " + message);
        }
    }
    static void DebugLogError(string message)
    {
        if (bVerbose)
        {
            Debug.LogError("[PUN Room manager] " + message);
        }
    }
    #endregion
}
