/*
 * Represents one seat in a multiplayer lobby as a networked Photon object and keeps its row in the
 * lobby UI in step with the synchronized player state. Each player setting (name, faction, team,
 * color, ready, observer and so on) is a property whose setter runs an On…Changed handler only
 * when the value differs, and the handler repaints the UI. OnPhotonSerializeView streams the same
 * values every tick. Changes requested by a player go through Cmd wrappers, each passing the name
 * of a [PunRPC] PUNCmd method to Command, while Rpc wrappers pass PUNRpc methods to RPC. Setup
 * runs from Awake (finds the UI and wires the dropdowns) to OnStartClient and then
 * OnStartLocalPlayer for the owning client. It ends with TransferLobbyPlayerToGamePlayer, which
 * spawns the in-game player and removes this object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using UnityEngine.Networking;
using Photon.Pun;
using TMPro;
using Photon.Realtime;

public class WarpartyLobbyPlayer : WarpartyNetworkBehaviour
{
    /// <summary>
    /// When true, the lifecycle callbacks write a trace line to the Unity log.
    /// </summary>
    public bool verboseLogging = false;

    /// <summary>
    /// Root of this player's lobby row, taken from the first child in Awake; it is moved under the
    /// lobby's player list, detached for observers, and destroyed in OnDestroy.
    /// </summary>
    protected Transform uiParent = null;

    /// <summary>
    /// Optional row shown in the lobby's spectator list while this player is an observer; it is
    /// null when the prefab has no "UISpectator" child, and each use checks for that.
    /// </summary>
    protected Transform uiSpectator = null;

    [SerializeField]
    public Text profileNameLbl = null;

    [SerializeField]
    public Text playerNumberLbl = null;

    [SerializeField]
    public Text LobbyPlayerPing = null;

    [SerializeField]
    public RawImage profileImage = null;

    protected bool _gameStarted = false;

    protected Button kickButton = null;

    private Image BackgroundColor = null;

    [SerializeField]
    public RawImage spectatorProfileImage = null;

    [SerializeField]
    public Text spectatorProfileNameLbl = null;

    protected Button spectatorKickButton;

    /// <summary>
    /// Parallel to the faction dropdown options built in Awake, so a dropdown index maps straight
    /// to a ChooseFactionType (0 is Random, 1 is Mika, 2 is Char, 3 is the Sage faction when
    /// enabled).
    /// </summary>
    protected List<ChooseFactionType> _factions = new List<ChooseFactionType>();

    protected Dropdown _teamDropdown = null;

    protected TextMeshProUGUI _teamInfo = null;

    protected Dropdown _colorDropdown = null;

    protected Image _colorInfo = null;

    protected Button _playerIsReadyButton = null;

    protected GameObject _playerIsReadyCheckmark = null;

    protected Dropdown _factionDropdown = null;

    protected TextMeshProUGUI _factionInfo = null;

    [Header("Server")]
    [SerializeField]
    public List<LobbyColorSetting> playerColors = new List<LobbyColorSetting>();

    public bool Registered = false;

    public enum PlayerChecked
    {
        NotChecked,
        NotCorrect,
        Correct
    };

    public PlayerChecked VerifiedPlayer = PlayerChecked.NotChecked;

    public bool isPlayingRanked = false;

    private byte m_characterID = 0;

    private string m_playerName = "Char";

    private ulong m_profileID = 0;

    private byte m_playerColorIndex = 0;

    private ChooseFactionType m_factionType = ChooseFactionType.FactionType_Random;

    private byte m_teamNumber = 1;

    private int m_eloScore = 0;

    private bool m_playerIsReady = false;

    private bool m_PlayerIsObserver = false;

    private bool m_playerIsKicked = false;

    private int m_playerNumber = 0;

    private int m_ping = 0;

    /// <summary>
    /// -1 is the starting value before any spawn location is assigned.
    /// </summary>
    private int m_spawnLocationIndex = -1;

    /// <summary>
    /// Photon calls this on the owner with IsWriting and on remote copies with IsReading. The read
    /// order must match the write order exactly: the third value written is factionType, so the
    /// third read is cast to ChooseFactionType. Reads go through the property setters, so a changed
    /// value also runs its On…Changed handler on the receiving side.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting)
        {
            stream.SendNext(playerName);
            stream.SendNext(characterID);
            stream.SendNext(factionType);
            stream.SendNext(profileID);
            stream.SendNext(playerColorIndex);
            stream.SendNext(teamNumber);
            stream.SendNext(playerIsReady);
            stream.SendNext(ping);
            stream.SendNext(eloScore);
            stream.SendNext(playerNumber);
            stream.SendNext(spawnLocationIndex);
            stream.SendNext(playerIsKicked);
            stream.SendNext(PlayerIsObserver);
        }

        if (stream.IsReading)
        {
            playerName = (string)stream.ReceiveNext();
            characterID = (byte)stream.ReceiveNext();
            factionType = (ChooseFactionType)stream.ReceiveNext();
            profileID = (ulong)stream.ReceiveNext();
            playerColorIndex = (byte)stream.ReceiveNext();
            teamNumber = (byte)stream.ReceiveNext();
            playerIsReady = (bool)stream.ReceiveNext();
            ping = (int)stream.ReceiveNext();
            eloScore = (int)stream.ReceiveNext();
            playerNumber = (int)stream.ReceiveNext();
            spawnLocationIndex = (int)stream.ReceiveNext();
            playerIsKicked = (bool)stream.ReceiveNext();
            PlayerIsObserver = (bool)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Every setter below follows one pattern: compare with the backing field, run the change
    /// handler only on a real change, then store. Several handlers also store the value themselves,
    /// so the field already holds the new value inside those handlers; OnNameChanged,
    /// OnProfileIDChanged and OnCharacterIDChanged do not.
    /// </summary>
    public string playerName
    {
        get { return m_playerName; }
        set
        {
            if (value != m_playerName)
                OnNameChanged(value);
            m_playerName = value;
        }
    }

    public byte characterID
    {
        get { return m_characterID; }
        set
        {
            if (value != m_characterID)
                OnCharacterIDChanged(value);
            m_characterID = value;
        }
    }

    public ChooseFactionType factionType
    {
        get { return m_factionType; }
        set
        {
            if (value != m_factionType)
                OnFactiontypeChanged(value);
            m_factionType = value;
        }
    }

    public ulong profileID
    {
        get { return m_profileID; }
        set
        {
            if (value != m_profileID)
                OnProfileIDChanged(value);
            m_profileID = value;
        }
    }

    public byte playerColorIndex
    {
        get { return m_playerColorIndex; }
        set
        {
            if (value != m_playerColorIndex)
                OnPlayerColorChanged(value);
            m_playerColorIndex = value;
        }
    }

    public byte teamNumber
    {
        get { return m_teamNumber; }
        set
        {
            if (value != m_teamNumber)
                OnTeamChanged(value);
            m_teamNumber = value;
        }
    }

    /// <summary>
    /// Set without a handler, so nothing in the UI reacts when the score changes.
    /// </summary>
    public int eloScore
    {
        get { return m_eloScore; }
        set { m_eloScore = value; }
    }

    /// <summary>
    /// Set without a handler; OnRemovePlayerClick sets it before the kick confirmation, it is
    /// streamed in OnPhotonSerializeView, and OnDestroy reads it to decide whether to show the
    /// kicked message.
    /// </summary>
    public bool playerIsKicked
    {
        get { return m_playerIsKicked; }
        set { m_playerIsKicked = value; }
    }

    public bool playerIsReady
    {
        get { return m_playerIsReady; }
        set
        {
            if (value != m_playerIsReady)
                OnPlayerIsReadyChanged(value);
            m_playerIsReady = value;
        }
    }

    public bool PlayerIsObserver
    {
        get { return m_PlayerIsObserver; }
        set
        {
            if (value != m_PlayerIsObserver)
                OnPlayerIsObserverChanged(value);
            m_PlayerIsObserver = value;
        }
    }

    public int ping
    {
        get { return m_ping; }
        set
        {
            if (value != m_ping)
                OnPingChanged(value);
            m_ping = value;
        }
    }

    /// <summary>
    /// Unlike the other setters, the sort request runs on every assignment, even when the value has
    /// not changed.
    /// </summary>
    public int playerNumber
    {
        get { return m_playerNumber; }
        set
        {
            if (isClient && LobbyWindow.instance != null)
            {
                LobbyWindow.instance.SortPlayerScrollContent();
            }

            if (value != m_playerNumber)
            {
                OnPlayerNumberChanged(value);
                m_playerNumber = value;
            }
        }
    }

    public int spawnLocationIndex
    {
        get { return m_spawnLocationIndex; }
        set
        {
            if (value != m_spawnLocationIndex)
            {
                OnPlayerSpawnLocationChanged(value);
                m_spawnLocationIndex = value;
            }
        }
    }

    /// <summary>
    /// The static accessors forward to the room manager's lists, so these lists are the ones
    /// registration and unregistration change.
    /// </summary>
    public static List<WarpartyLobbyPlayer> All => WarpartyPUNRoomManager.LobbyPlayers;

    public static List<WarpartyLobbyPlayer> AllGamePlayers => WarpartyPUNRoomManager.LobbyGamePlayers;

    public static List<WarpartyLobbyPlayer> AllSpectators => WarpartyPUNRoomManager.LobbySpectators;

    public static List<AIWarpartyLobbyPlayer> AllAi => WarpartyPUNRoomManager.AiLobbyPlayers;

    public static List<WarpartyLobbyPlayer> AllHuman => WarpartyPUNRoomManager.HumanLobbyPlayers;

    public static List<WarpartyLobbyPlayer> AllLocal => WarpartyPUNRoomManager.LocalLobbyPlayers;

    public static WarpartyLobbyPlayer Local => WarpartyPUNRoomManager.LocalLobbyPlayer;

    public static int NumLobbyPlayers => All.Count;

    public static int NumLocalLobbyPlayers => AllLocal.Count;

    /// <summary>
    /// True only for the entry the room manager records as the local lobby player, which is not the
    /// same test as HasAuthority.
    /// </summary>
    public bool IsLocalPlayer => Local == this;

    /// <summary>
    /// True when the Photon player taken from the instantiation data is this client's Photon
    /// player.
    /// </summary>
    public bool HasAuthority => AssignedConnection == PhotonNetwork.LocalPlayer;

    public Player AssignedConnection { get; private set; }

    /// <summary>
    /// False when no LobbySettingsManager exists; otherwise compares the host connection with the
    /// Photon player this entry was spawned for.
    /// </summary>
    public bool OwnedByCurrentHost => LobbySettingsManager.Instance != null && LobbySettingsManager.Instance.HostConnection == AssignedConnection;

    /// <summary>
    /// Headless rooms have no lobby window, so every UI step guarded by this flag is skipped there.
    /// </summary>
    private bool usingLobbyUI => WarpartyPUNRoomManager.CurrentRoomType != WarpartyPUNRoomManager.PUNRoomType.RT_Headless;

    public int currentPlayers;

    private bool localPlayerSetup = false;

    private bool returnedFromGame = false;

    public bool CanJoinServer = true;

    bool _hasLeftLobby = false;

    /// <summary>
    /// Seconds the ChangePing coroutine waits between ping samples.
    /// </summary>
    private int pingTimeBetweenChack = 2;

    /// <summary>
    /// The first instantiation data entry is the Player this seat belongs to, which is why
    /// CreateInitDataPackage puts the connection first. It is read before base.Awake so that
    /// AssignedConnection is already set when the base class and the rest of Awake run.
    /// </summary>
    protected override void Awake()
    {
        if (photonView != null && photonView.InstantiationData != null)
        {
            AssignedConnection = (Player)photonView.InstantiationData[0];
        }
        else
        {
            Debug.LogError("We spawned a LOBBY player but did not add instantiation data?");
        }

        base.Awake();

        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer Awake()");
        }

        // The first child of the prefab must be the UI row; the lookups below rely on its child
        // names.
        uiParent = this.transform.GetChild(0);

        uiSpectator = transform.Find("UISpectator");

        if(uiParent.Find("ProfileImage"))
        {
            profileImage = uiParent.Find("ProfileImage").GetComponent<RawImage>();
        }
        if (uiParent.Find("ProfileName"))
        {
            profileNameLbl = uiParent.Find("ProfileName").GetComponent<Text>();
        }
        if (uiParent.Find("PlayerNumber"))
        {
            playerNumberLbl = uiParent.Find("PlayerNumber").GetComponent<Text>();
        }

        if (uiParent.Find("Ping"))
        {
            LobbyPlayerPing = uiParent.Find("Ping").GetComponent<Text>();

            // Ping only has meaning in online rooms, so the label stays hidden in every other room
            // type.
            if (WarpartyPUNRoomManager.CurrentRoomType != WarpartyPUNRoomManager.PUNRoomType.RT_Online)
            {
                LobbyPlayerPing.enabled = false;
            }
        }

        kickButton = uiParent.Find("KickButton").GetComponent<Button>();
        if (uiParent.Find("ReadyButton"))
        {
            _playerIsReadyButton = uiParent.Find("ReadyButton").GetComponent<Button>();
            _playerIsReadyCheckmark = _playerIsReadyButton.transform.Find("Checkmark").gameObject;
        }

        BackgroundColor = uiParent.Find("BackgroundColorNotReady").GetComponent<Image>();
        if (BackgroundColor != null)
            BackgroundColor.gameObject.SetActive(false);

        // Team options are the labels "1" to "6". The listener turns a dropdown index into a team
        // number by adding one, so index 2 sends team 3.
        List<Dropdown.OptionData> teamDropdownOptions = new List<Dropdown.OptionData>();

        for (int i = 0; i < 6; ++i)
        {
            teamDropdownOptions.Add(new Dropdown.OptionData((i + 1).ToString()));
        }

        _teamDropdown = uiParent.Find("TeamNumber").Find("TeamDropdown").GetComponent<Dropdown>();
        _teamInfo = uiParent.transform.Find("TeamNumber").Find("TeamInfo").GetComponent<TextMeshProUGUI>();
        _teamDropdown.ClearOptions();
        _teamDropdown.AddOptions(teamDropdownOptions);
        _teamDropdown.Hide();
        // Listeners are cleared before adding, so each dropdown has a single handler even if this
        // code runs again on the same components.
        _teamDropdown.onValueChanged.RemoveAllListeners();
        _teamDropdown.onValueChanged.AddListener(delegate (int newValue) { CmdUpdateTeam((byte)(newValue + 1)); });

        _colorDropdown = uiParent.Find("PlayerColor").Find("ColorDropdown").GetComponent<Dropdown>();
        _colorInfo = uiParent.Find("PlayerColor").Find("ColorInfo").GetComponent<Image>();
        _colorDropdown.Hide();
        _colorDropdown.onValueChanged.RemoveAllListeners();
        // The event argument is ignored and the dropdown's current value is sent as the color
        // index.
        _colorDropdown.onValueChanged.AddListener(delegate (int a) { this.CmdUpdatePlayerColor((byte)_colorDropdown.value); });
        
        // _factionInfo has to be found before the demo branch, because UpdateFactionInfo writes to
        // it.
        _factionInfo = uiParent.transform.Find("Faction").Find("FactionInfo").GetComponent<TextMeshProUGUI>();
        if (Data.BuildTypeData.ActiveBuildType.IsSteamDemoVersion)
        {
            factionType = ChooseFactionType.FactionType_FactionMika;
            UpdateFactionInfo();
        }
        _factionDropdown = uiParent.transform.Find("Faction").Find("FactionDropdown").GetComponent<Dropdown>();
        _factionDropdown.ClearOptions();
        List<Dropdown.OptionData> factionDropdownOptions = new List<Dropdown.OptionData>();

        // Each option and its _factions entry are added together, keeping the two lists aligned
        // index by index.
        factionDropdownOptions.Add(new Dropdown.OptionData(Language.Get("RANDOM")));
        _factions.Add(ChooseFactionType.FactionType_Random);
        factionDropdownOptions.Add(new Dropdown.OptionData(Language.Get("FACTION_MIKA_NAME")));
        _factions.Add(ChooseFactionType.FactionType_FactionMika);
        factionDropdownOptions.Add(new Dropdown.OptionData(Language.Get("FACTION_CHAR_NAME")));
        _factions.Add(ChooseFactionType.FactionType_FactionChar);
        if (Data.ActiveBuildType.SageEnabled)
        {
            factionDropdownOptions.Add(new Dropdown.OptionData(Language.Get("FACTION_SAGE_NAME")));
            _factions.Add(ChooseFactionType.FactionType_FactionSuzn);
        }

        _factionDropdown.AddOptions(factionDropdownOptions);
        _factionDropdown.Hide();
        // Starts on "Random", matching the initial faction value.
        _factionDropdown.value = 0;
        _factionDropdown.onValueChanged.RemoveAllListeners();
        _factionDropdown.onValueChanged.AddListener(delegate (int newValue)
        {
            // Maps the selected index through _factions, so choosing option 2 sends
            // FactionType_FactionChar.
            CmdUpdateFactionType(_factions[_factionDropdown.value]);
        });

        chatUI = FindObjectOfType<LobbyChatUI>();

        if (!Registered)
        {
            WarpartyPUNRoomManager.RegisterLobbyPlayer(this);
        }

        // AI entries mark every color as not available; human entries mark them all as available.
        foreach (Color c in Data.LocalGameSettings.aPlayercolors)
        {
            playerColors.Add(new LobbyColorSetting(c, GetComponent<AIWarpartyLobbyPlayer>() ? false : true));
        }

        // Only the local player in an online room samples its own ping; the coroutine is started
        // by name.
        if(IsLocalPlayer && WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Online)
            StartCoroutine("ChangePing");

        playerIsKicked = false;

        // A new profile starts from the configured start value instead of a stored score, and the
        // local entry then sends its score over the network.
        if(IsLocalPlayer)
        {
            if(PlayerProfileData.Instance.newPlayer)
            {
                eloScore = PlayerProfileData.Instance.StartValue;
            }
            else
            {
                eloScore = PlayerProfileData.Instance.ELOScore;
            }

            CmdUpdateEloScore(eloScore);
        }

        // Spectator widgets are optional, but a spectator row without a "KickButton" child would
        // fail at the GetComponent call.
        if(uiSpectator)
        {
            if (uiSpectator.Find("ProfileName"))
            {
                spectatorProfileNameLbl = uiSpectator.Find("ProfileName").GetComponent<Text>();
            }
            if (uiSpectator.Find("ProfileImage"))
            {
                spectatorProfileImage = uiSpectator.Find("ProfileImage").GetComponent<RawImage>();
            }

            spectatorKickButton = uiSpectator.Find("KickButton").GetComponent<Button>();
        }
    }

    public override void PreStartClient()
    {
        base.PreStartClient();

        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer PreStartClient()");
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer OnStartServer()");
        }
    }

    /// <summary>
    /// For the local player, asks for every lobby player's ready state to be sent again
    /// (PUNCmdUpdateAllReadyButtons), so a newcomer's view matches the others.
    /// </summary>
    public virtual void OnClientEnterLobby()
    {
        if (verboseLogging)
        {
            Debug.Log(" LobbyPlayer OnClientEnterLobby() :" + transform.name + " GetInstanceID: " + gameObject.GetInstanceID() + " netId: " + netId);
            // Substring(0, 1) shortens each bool to its first letter, "T" or "F".
            Debug.Log("slot:" + GetComponent<NetworkLobbyPlayer>().slot + " LocalPlayer:" + IsLocalPlayer.ToString().Substring(0, 1) + " Server:" + isServer.ToString().Substring(0, 1) + " Client:" + isClient.ToString().Substring(0, 1));
        }

        if (IsLocalPlayer)
        {
            CmdUpdateAllReadyButtons();
        }
    }

    /// <summary>
    /// The setters only fire on change, so after registering and placing the rows this method calls
    /// every change handler once with the current values to paint the UI for state that arrived
    /// before it existed.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer OnStartClient() isLocalPlayer:" + IsLocalPlayer);
        }
        if (!All.Contains(this) && !Registered)
        {
            WarpartyPUNRoomManager.RegisterLobbyPlayer(this);
        }

        if (usingLobbyUI)
        {
            // Players go under the lobby's player list and observers are detached from it; the
            // spectator row does the opposite, so each player shows in exactly one list.
            uiParent.SetParent(m_PlayerIsObserver ? null : LobbyWindow.instance.playersScrollContent);
            uiParent.localScale = new Vector3(1f, 1f, 1f);
            if(uiSpectator)
            {
                uiSpectator.SetParent(m_PlayerIsObserver ? LobbyWindow.instance.spectatorList.transform : null);
                uiSpectator.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        SetupOtherPlayer();

        // The local entry fills in its own Steam name and ID and sends both, so other clients
        // learn them.
        if (IsLocalPlayer)
        {
            playerName = SteamConnect.Instance.GetPersonalName();
            profileID = SteamConnect.Instance.GetPersonalSteamIDAsUlong();
            Command(nameof(PUNCmdChangeName), playerName);

            CmdUpdateProfileID(profileID, true);
        }

        OnNameChanged(playerName);
        OnProfileIDChanged(profileID);
        OnCharacterIDChanged(characterID);
        OnFactiontypeChanged(factionType);
        OnPlayerIsReadyChanged(playerIsReady);
        OnTeamChanged(teamNumber);
        OnPlayerColorChanged(playerColorIndex);
        OnPlayerNumberChanged(playerNumber);
        OnPlayerSpawnLocationChanged(spawnLocationIndex);

        // The sound collection is created once and reused; the join sound plays only when another
        // player's entry starts, never for our own.
        if (_soundData == null)
            _soundData = new SoundDataCollection(MessageSounds, 1, UnitEntityType.ET_None, BuildingEntityType.ET_None,
                                                 SoundDataCollection.SoundType.ST_IncomingMessage, DinoType.DT_None, PowerType.PT_None,
                                                 FactionType.FT_None, 0.2f);
        if(!IsLocalPlayer)
        _soundData.PlayRandomSoundClip(SettingsSave.Instance.effectsVolume, false, new Vector3(0f, 0f, 0f));

        // Only the host can remove players, so the kick buttons get their click handler only where
        // isServer is true.
        if (isServer)
        {
            kickButton.onClick.AddListener(OnRemovePlayerClick);

            if (spectatorKickButton)
            {
                spectatorKickButton.onClick.AddListener(OnRemovePlayerClick);
            }
        }

        //Setup lobby UI
        if (usingLobbyUI)
        {
            // Every entry starts with read-only labels in place of dropdowns; OnStartLocalPlayer
            // turns the dropdowns back on for the local player's own row.
            _factionDropdown.gameObject.SetActive(false);
            _factionInfo.gameObject.SetActive(true);
            _colorDropdown.gameObject.SetActive(false);
            _colorInfo.gameObject.SetActive(true);
            _teamDropdown.gameObject.SetActive(false);
            _teamInfo.gameObject.SetActive(true);

            SetUIVisible(true);

            if (!IsLocalPlayer && _playerIsReadyButton)
            {
                _playerIsReadyButton.enabled = false;
            }
        }

        if (IsLocalPlayer)
        {
            OnStartLocalPlayer();
        }
    }

    /// <summary>
    /// Runs only for the owning client's entry (OnStartClient calls it when IsLocalPlayer is true)
    /// and gives that player control of its own row.
    /// </summary>
    public virtual void OnStartLocalPlayer()
    {
        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer OnStartLocalPlayer() LocalPlayer:" + IsLocalPlayer + " Server:" + isServer + " Client:" + isClient +
                " readyToBegin: " + ReadyToBegin);
        }

        if (IsLocalPlayer)
        {
            if (LobbyWindow.instance != null)
            {
                LobbyWindow.instance.CleanChat();
                // Any earlier listener is removed so the spectate button drives only this entry.
                if (LobbyWindow.instance.spectateButton != null)
                {
                    LobbyWindow.instance.spectateButton.onClick.RemoveAllListeners();
                    LobbyWindow.instance.spectateButton.onClick.AddListener(OnSpectatorClicked);
                }
            }


            // A client that is not the host asks for the Steam lobby ID:
            // PUNCmdLobbyPlayerJoinedAndRequestsInformationOnLobby answers through
            // RpcClientRequestsInfoOnLobby, and PUNRpcClientRequestsInfoOnLobby stores the ID in
            // the room manager.
            if (isClient && !isServer)
                this.CmdLobbyPlayerJoinedAndRequestsInformationOnLobby();

            // Matchmade headless rooms take the faction and ranked flag chosen in the search queue
            // instead of the lobby UI.
            if(WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
            {
                CmdUpdateFactionType(LobbySearchQueue.selectedFaction);

                CmdUpdateIsRanked(LobbySearchQueue.isRanked);
            }

            // Every row except the host's gets a ready button; the host is not asked to ready up.
            foreach(WarpartyLobbyPlayer lobbyPlayer in WarpartyPUNRoomManager.LobbyPlayers)
            {
                lobbyPlayer.EnableReadyButton(!lobbyPlayer.OwnedByCurrentHost);
            }

            if (!ReadyToBegin)
            {
                ReadyToBegin = true;
            }

            if (_playerIsReadyButton)
            {
                _playerIsReadyButton.enabled = true;
                _playerIsReadyButton.onClick.AddListener(OnReadyBtnClicked);
            }

            // Demo builds lock the faction (Awake already forced it to Mika), so the label stays
            // visible instead of the dropdown.
            if (_factionDropdown)
            {
                if (Data.BuildTypeData.ActiveBuildType.IsSteamDemoVersion)
                {
                    _factionDropdown.gameObject.SetActive(false);
                }
                else
                {
                    _factionDropdown.gameObject.SetActive(true);
                }
            }

            if (_factionInfo)
            {
                if (Data.BuildTypeData.ActiveBuildType.IsSteamDemoVersion)
                {
                    _factionInfo.gameObject.SetActive(true);
                }
                else
                {
                    _factionInfo.gameObject.SetActive(false);
                }
            }

            if (_colorDropdown)
            {
                _colorDropdown.gameObject.SetActive(true);
            }

            if (_colorInfo)
            {
                _colorInfo.gameObject.SetActive(false);
            }

            if (_teamDropdown)
            {
                _teamDropdown.gameObject.SetActive(true);
            }

            if (_teamInfo)
            {
                _teamInfo.gameObject.SetActive(false);
            }
        }

        WindowManager.Instance.CloseLoadingWindow(false);

        SetUIVisible(true);
    }

    /// <summary>
    /// DontDestroyOnLoad keeps this lobby object alive across the level load, since
    /// TransferLobbyPlayerToGamePlayer still needs its data after the scene changes.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer Start()");
        }

        DontDestroyOnLoad(gameObject);

        SendSteamDataToClient();
    }

    public void RpcClientRequestsInfoOnLobby(ulong lobbyId)
    {
        RPC(nameof(PUNRpcClientRequestsInfoOnLobby), lobbyId);
    }

    [PunRPC]
    public void PUNRpcClientRequestsInfoOnLobby(ulong lobbyId)
    {
        WarpartyPUNRoomManager.Instance.currentSteamLobbyID = lobbyId;
    }

    public void CmdLobbyPlayerJoinedAndRequestsInformationOnLobby()
    {
        Command(nameof(PUNCmdLobbyPlayerJoinedAndRequestsInformationOnLobby));
    }
    
    /// <summary>
    /// Runs where the command is received and sends that side's stored Steam lobby ID back out to
    /// all copies of this object.
    /// </summary>
    [PunRPC]
    public void PUNCmdLobbyPlayerJoinedAndRequestsInformationOnLobby()
    {
        RpcClientRequestsInfoOnLobby(WarpartyPUNRoomManager.Instance.currentSteamLobbyID);
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();

        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer OnStartAuthority() isLocalPlayer:" + IsLocalPlayer +
                      " isServer:" + isServer + " isClient:" + isClient +
                      " readyToBegin: " + ReadyToBegin);
        }

        SetupLocalPlayer();
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
    }

    void RpcEnableLobbyWindowButtons()
    {
        RPC(nameof(PUNRpcEnableLobbyWindowButtons));
    }

    /// <summary>
    /// Only a non-host client that owns this entry enables its client buttons; the host enables its
    /// own set in EnableLobbyWindowButtons.
    /// </summary>
    [PunRPC]
    protected void PUNRpcEnableLobbyWindowButtons()
    {
        if (IsLocalPlayer && !isServer)
        {
            LobbyWindow.instance.EnableLobbyWindowButtonsForClient();
        }
    }

    public void EnableLobbyWindowButtons()
    {
        LobbyWindow.instance.EnableLobbyWindowButtonsForServer();
        RpcEnableLobbyWindowButtons();
    }

    public virtual void OnClientExitLobby()
    {
        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer OnClientExitLobby() " + gameObject.transform.name);
        }

        SetUIVisible(false);

        // On clients the entry removes itself; the host keeps its copy.
        if (!isServer)
        {
            Destroy(gameObject);
        }
    }

    #region SERVER QUERY
    /// <summary>
    /// Sends only once per instance: CanJoinServer is cleared on the first send, and nothing is
    /// sent until the host has a nonzero Steam lobby ID. The host's "VersionNumber" lobby data goes
    /// with the ID so receivers can compare builds.
    /// </summary>
    public void SendSteamDataToClient()
    {
        ulong lobbyIDasUlong = WarpartyPUNRoomManager.Instance.currentSteamLobbyID;

        if (isServer && CanJoinServer && lobbyIDasUlong != 0)
        {
            CanJoinServer = false;
            RpcJoinSteamLobby(lobbyIDasUlong, SteamMatchmaking.GetLobbyData(new CSteamID(lobbyIDasUlong), "VersionNumber"));
        }
    }

    private void RpcJoinSteamLobby(ulong value, string version)
    {
        RPC(nameof(PUNRpcJoinSteamLobby), value, version);
    }

    [PunRPC]
    protected void PUNRpcJoinSteamLobby(ulong value, string versionNumber)
    {
        if(!SteamConnect.Instance.HasLobby())
        {
            SteamConnect.Instance.JoinLobby(value);
            
            if(versionNumber != new BuildVersion(Application.version).versionNumberString)
            {
                WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("INVITE_FAILED_DIFFERENT_VERSIONS"), Language.Get("CONTINUE"), null));
                CmdLeaveLobby();
                SteamConnect.Instance.LeaveSteamLobby();
            }
            else
            {
                WarpartyPUNManager.RoomManager.currentSteamLobbyID = value;
            }
        }
    }
    #endregion

    private void SetupOtherPlayer()
    {
        OnClientReady(false);
    }

    /// <summary>
    /// HookPlayerSettings sets returnedFromGame, so the call below runs at most once per object
    /// even if authority starts again; a repeated call is only logged.
    /// </summary>
    private void SetupLocalPlayer()
    {
        if(localPlayerSetup)
        {
            Debug.Log("SetupLocalPlayer ALREADY Called!!!");
        }

        localPlayerSetup = true;

        // setup for when returning from game
        if (!returnedFromGame)
            HookPlayerSettings(SteamConnect.Instance.GetPersonalName(), SteamConnect.Instance.GetPersonalSteamIDAsUlong());

        WindowManager.Instance.CloseLoadingWindow(false);
    }

    public virtual void OnClientReady(bool readyState)
    {
        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer OnClientReady() state:" + readyState);
        }
    }

    /// <summary>
    /// A kicked non-host player sees the kicked message when its own entry is destroyed; AI entries
    /// are excluded. The listeners and detached UI rows are then cleaned up, since the rows may no
    /// longer be children of this object.
    /// </summary>
    public void OnDestroy()
    {
        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer OnDestroy() " + transform.name);
        }

        if (!isServer && playerIsKicked && HasAuthority && !(this as AIWarpartyLobbyPlayer))
        {
            WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(Language.Get("KICKED_MESSAGE"), Language.Get("CONTINUE"), null));

            if(PlayerProfileData.Instance != null)
            {
                PlayerProfileData.Instance.KickPlayer();
            }
        }

        if (kickButton != null)
        {
            kickButton.onClick.RemoveAllListeners();
        }

        if(spectatorKickButton != null)
        {
            spectatorKickButton.onClick.RemoveAllListeners();
        }

        if (_playerIsReadyButton != null)
        {
            _playerIsReadyButton.onClick.RemoveAllListeners();
        }

        if (uiParent != null)
        {
            Destroy(uiParent.gameObject);
        }
        if(uiSpectator != null)
        {
            Destroy(uiSpectator.gameObject);
        }

        if (Registered)
        {
            WarpartyPUNRoomManager.UnregisterLobbyPlayer(this, false);
        }
    }

    /// <summary>
    /// Applies the name and ID both locally and through commands, then picks a team and a free
    /// color and sends both.
    /// </summary>
    public void HookPlayerSettings(string playerNameHook, ulong profileIDHook)
    {
        returnedFromGame = true;

        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer HookPlayerSettings() playerName: " + playerNameHook + " profileID: " + profileIDHook);
        }

        CmdChangeName(playerNameHook);

        CmdUpdateProfileID(profileIDHook, false);

        playerName = playerNameHook;
        profileID = profileIDHook;

        // Tries team 1 first; if it is full, checks teams 1 to MaxAmountOfTeams and stops at the
        // first one that is not full. With 4 teams where teams 1 and 2 are full, the loop ends on
        // team 3; if every team is full, it ends on the last team.
        teamNumber = 1;

        if (HasReachedMaxAmountOfPlayersInTeam(teamNumber))
        {
            for (int numTeam = 1; numTeam < LobbySettingsManager.Instance.selectedLeveltype.MaxAmountOfTeams + 1; numTeam++)
            {
                teamNumber = (byte)numTeam;

                if (!HasReachedMaxAmountOfPlayersInTeam(numTeam))
                    break;
            }
        }

        playerColorIndex = (byte)GetNextPossibleColorId();

        CmdUpdateTeam(teamNumber);

        CmdUpdatePlayerColor(playerColorIndex);
    }

    /// <summary>
    /// Counts lobby entries whose teamNumber equals teamId. Headless rooms treat more than one as
    /// full; other rooms compare with PlayersPerTeam. With PlayersPerTeam 2, a count of 3 is full
    /// and a count of 2 is not.
    /// </summary>
    private bool HasReachedMaxAmountOfPlayersInTeam(int teamId)
    {
        int num = 0;

        foreach (WarpartyLobbyPlayer player in All)
        {
            if (player.teamNumber == teamId)
                num++;
        }
        if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
        {
            return num > 1;
        }
        else
        {
            return num > LobbySettingsManager.Instance.selectedLeveltype.PlayersPerTeam;
        }
    }


    /// <summary>
    /// Counts every lobby entry, observers and AI included, against the map's player limit.
    /// </summary>
    public bool HasReachedMaxAmountOfPlayers()
    {
        return All.Count >= LobbySettingsManager.Instance.selectedLeveltype.maxPlayersOnMap;
    }

    public void CmdUpdatePlayerSettings(string name, ulong id)
    {
        Command(nameof(PUNCmdUpdatePlayerSettings), name, id);
    }

    /// <summary>
    /// The team is set to the current entry count, so with three entries in the lobby the player
    /// joins team 3.
    /// </summary>
    [PunRPC]
    public void PUNCmdUpdatePlayerSettings(string name, ulong id)
    {
        playerName = name;
        profileID = id;

        teamNumber = (byte)All.Count;

        playerColorIndex = (byte)GetNextPossibleColorId();
    }

    public void OnConnected(NetworkMessage netMsg)
    {
        if (verboseLogging)
        {
            Debug.Log("LobbyPlayer OnConnected() msgType:" + netMsg.msgType);
        }
    }
    #region UPDATE & Color
    private float DelayTimer;
    private float DelayTime = 0.5f;

    /// <summary>
    /// On the host, DelayTimer counts up and resets to zero every DelayTime seconds (0.5); nothing
    /// else runs here.
    /// </summary>
    private void Update()
    {
        if (isServer)
        {
            DelayTimer += Time.deltaTime;
            if (DelayTimer < DelayTime)
                return;

            DelayTimer = 0;
        }
    }

    /// <summary>
    /// Returns the lowest color index that no lobby entry (this one included) uses, or -1 when
    /// every color is taken. Casting -1 to byte in the default unchecked context gives 255, the
    /// same value observers send as byte.MaxValue.
    /// </summary>
    protected int GetNextPossibleColorId()
    {
        for (var index = 0; index < Data.LocalGameSettings.aPlayercolors.Count; index++)
        {
            bool isUsed = All.Any(p => p.playerColorIndex == index);
            if (isUsed)
                continue;
            return index;
        }

        return -1;
    }

    #endregion

    /// <summary>
    /// Builds one 100×100 swatch per configured color. A color that is free, or held only by an AI
    /// or an observer, is drawn solid, because ColorChanged lets a player take it; a color held by
    /// another human player gets the framed, striped marking.
    /// </summary>
    public void SetColorOptions()
    {
        _colorDropdown.ClearOptions();

        List<Dropdown.OptionData> colorDropdownOptions = new List<Dropdown.OptionData>();

        int textureSize = 100;

        for (int i = 0; i < Data.LocalGameSettings.aPlayercolors.Count; ++i)
        {

            Texture2D colorTexture = new Texture2D(textureSize, textureSize);
            Color color = Data.LocalGameSettings.aPlayercolors[i];
            // Alpha is forced to 1 so a translucent palette entry still shows as a solid swatch.
            Color newColor = new Color(color.r, Data.LocalGameSettings.aPlayercolors[i].g, Data.LocalGameSettings.aPlayercolors[i].b, 1f);
            var firstOrDefault = All.FirstOrDefault(p => p != this && p.playerColorIndex == i);

            if (firstOrDefault == null || firstOrDefault.GetComponent<AIWarpartyLobbyPlayer>() || firstOrDefault.PlayerIsObserver)
            {
                for (int x = 0; x < textureSize; x++)
                {
                    for (int y = 0; y < textureSize; y++)
                    {
                        colorTexture.SetPixel(x, y, newColor);
                    }
                }
            }
            else
            {
                AddBlackFrameToColor(ref colorTexture, newColor);
            }

            colorTexture.Apply();

            // The sprite covers the whole texture with a bottom-left pivot at one pixel per unit.
            Sprite sprite = Sprite.Create(colorTexture, new Rect(0.0f, 0.0f, colorTexture.width, colorTexture.height), new Vector2(0.0f, 0.0f), 1.0f);

            colorDropdownOptions.Add(new Dropdown.OptionData(sprite));
        }

        _colorDropdown.AddOptions(colorDropdownOptions);
        // ClearOptions reset the value to 0; the player's color is selected again, silently.
        _colorDropdown.SetValueWithoutNotify(m_playerColorIndex);
    }

    /// <summary>
    /// First pass paints a black border six pixels wide (indices 0–5 and 94–99) around the color.
    /// </summary>
    private void AddBlackFrameToColor(ref Texture2D tex, Color c)
    {
        int textureSize = 100;

        for (int x = 0; x < textureSize; x++)
        {
            for (int y = 0; y < textureSize; y++)
            {
                if (x <= 5)
                {
                    tex.SetPixel(x, y, Color.black);
                }
                else if (x >= 94)
                {
                    tex.SetPixel(x, y, Color.black);
                }
                else if (y <= 5)
                {
                    tex.SetPixel(x, y, Color.black);
                }
                else if (y >= 94)
                {
                    tex.SetPixel(x, y, Color.black);
                }
                else
                {
                    tex.SetPixel(x, y, c);
                }
            }
        }

        // Second pass walks columns (x outer, y inner) and marks every 101st pixel. Because a
        // column is 100 pixels tall, each mark lands one row higher than the last: (0,0), (1,1),
        // (2,2) and so on. Each mark also blacks out the next `additions` (10) pixels to its
        // right, clipped at the edge, which draws a diagonal stripe from bottom-left to top-right.
        int check = 101;
        for (int x = 0; x < textureSize; ++x)
        {
            for (int y = 0; y < textureSize; ++y)
            {
                if (check >= 101)
                {
                    check = 0;
                    tex.SetPixel(x, y, Color.black);
                    for (int xo = x + 1; xo < x + 1 + additions; ++xo)
                    {
                        if (xo < textureSize)
                        {
                            tex.SetPixel(xo, y, Color.black);
                        }
                    }
                }
                check++;
            }
        }
    }

    /// <summary>
    /// Every entry's dropdown shows which colors are taken, so a color change rebuilds the swatches
    /// on all of them.
    /// </summary>
    public void UpdateAllColorOptions()
    {
        for (var i = 0; i < All.Count; i++)
        {
            All[i].SetColorOptions();
        }
    }

    /// <summary>
    /// Decides whether this player may take color id, returns true if so, and applies it locally at
    /// once through the setter. Observers always get it. A non-observer loses to another human
    /// player already holding id (returns false, nothing changes). If an AI or an observer holds
    /// it, this player takes id and that holder moves to the lowest index nobody else uses; it
    /// keeps id if no free index exists.
    /// </summary>
    private bool ColorChanged( byte id)
    {
        if (!PlayerIsObserver)
        {
            foreach (WarpartyLobbyPlayer player in All)
            {
                if (player == this)
                    continue;

                if (player.playerColorIndex == id)
                {
                    if (player.GetComponent<AIWarpartyLobbyPlayer>() || player.PlayerIsObserver)
                    {
                        playerColorIndex = id;

                        // find a non-conflicting color for the player
                        for (int i = 0; i < Data.LocalGameSettings.aPlayercolors.Count; ++i)
                        {
                            // Only the displaced player is excluded, and this player already holds
                            // id, so the search can never hand id back to the displaced player.
                            bool isUsed = All.Any(p => p != player && p.playerColorIndex == i);
                            if (isUsed)
                                continue;
                            player.playerColorIndex = (byte)i;
                            break;
                        }

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        playerColorIndex = id;

        return true;
    }

    void RpcSendPingToClients(int ping)
    {
        RPC(nameof(PUNRpcSendPingToClients), ping);
    }

    [PunRPC]
    protected void PUNRpcSendPingToClients(int ping)
    {
        LobbyPlayerPing.enabled = true;
        LobbyPlayerPing.text = ping.ToString();
    }

    /// <summary>
    /// Runs until the object is destroyed or disabled. It updates the local label right away and
    /// then reports the same reading, every pingTimeBetweenChack seconds.
    /// </summary>
    private IEnumerator ChangePing()
    {
        while (true)
        {
            this.OnPingChanged(PhotonNetwork.GetPing());
            this.CmdUpdatePing(PhotonNetwork.GetPing());
            yield return new WaitForSeconds((float)this.pingTimeBetweenChack);
        }
    }

    /// <summary>
    /// Host only, and only before the game starts. The kicked flag is set before the prompt so the
    /// owner sees it if the kick goes through; choosing no clears it again.
    /// </summary>
    public void OnRemovePlayerClick()
    {
        if (isServer && !_gameStarted)
        {
            playerIsKicked = true;

            string message = Language.Get("KICK_CLIENT_MESSAGE");

            message = message.Replace("{player}", playerName);

            WindowManager.Instance.OpenSecondaryWindow(new MessageWindow(message, Language.Get("YES_CONFIRM"), Language.Get("NO_CONFIRM"), KickPlayer, () =>
            {
                playerIsKicked = false;
            }));
        }
    }

    private void UpdateFactionInfo()
    {
        if (isClient && usingLobbyUI)
        {
            switch (factionType)
            {
                case ChooseFactionType.FactionType_FactionMika:
                    _factionInfo.text = Language.Get("FACTION_MIKA_NAME");
                    break;
                case ChooseFactionType.FactionType_FactionChar:
                    _factionInfo.text = Language.Get("FACTION_CHAR_NAME");
                    break;
                case ChooseFactionType.FactionType_FactionSuzn:
                    _factionInfo.text = Language.Get("FACTION_SAGE_NAME");
                    break;
                case ChooseFactionType.FactionType_Random:
                    _factionInfo.text = Language.Get("RANDOM");
                    break;
            }
        }
    }

    /// <summary>
    /// The new state is the opposite of the checkmark's current visibility, not of the stored
    /// field. The checkmark and the "not ready" background are updated locally at once instead of
    /// waiting for the change to come back.
    /// </summary>
    public void OnReadyBtnClicked()
    {
        if (!_gameStarted)
        {
            playerIsReady = !_playerIsReadyCheckmark.activeSelf;

            CmdUpdateReadyButton(playerIsReady);

            _playerIsReadyCheckmark.SetActive(playerIsReady);

            if (BackgroundColor != null)
                BackgroundColor.gameObject.SetActive(!playerIsReady);
        }
    }

    #region Spectator

    public void RemoteOnSpectatorClicked()
    {
        RPC(nameof(PunRPCRemoteOnSpectatorClicked));
    }

    [PunRPC]
    public void PunRPCRemoteOnSpectatorClicked()
    {
        OnSpectatorClicked();
    }

    /// <summary>
    /// An observer asking to play is turned away when the human players already fill the map. If
    /// every other game seat is taken, the first AI entry is removed to make room, for example with
    /// a limit of 4, two humans and two AIs, AllAi[0] is kicked; with no AI to remove, nothing
    /// happens.
    /// </summary>
    public void OnSpectatorClicked()
    {
        if (PlayerIsObserver)
        {
            if (AllHuman.Where(x => !x.PlayerIsObserver).ToArray().Length >= LobbySettingsManager.Instance.selectedLeveltype.maxPlayersOnMap)
            {
                return;
            }
        }

        //Is there still space for a player?
        bool allreadyKickedSomeone = false;
        if (PlayerIsObserver)
        {
            if (AllGamePlayers.Where(x => x != Local).ToList().Count >= LobbySettingsManager.Instance.selectedLeveltype.maxPlayersOnMap)
            {
                if (AllAi.Count > 0)
                {
                    PlayerIsObserver = false;
                    AllAi[0].ServerKickPlayerForObserver(this);
                    allreadyKickedSomeone = true;
                }
                else
                {
                    return;
                }
            }
        }

        // When an AI was already removed for this player, PlayerIsObserver has been cleared above,
        // so it is not toggled a second time.
        if (!_gameStarted && !allreadyKickedSomeone)
        {
            PlayerIsObserver = !PlayerIsObserver;

            CmdUpdateObserverButton(PlayerIsObserver);
        }

        // Spawn location and button are both sent as -1 whenever the role changes.
        CmdRequestSpawning(-1, -1);
        if (!PlayerIsObserver)
        {
            LobbyWindow.instance.spectateButtonText.text = Language.Get("SPECTATE_GAME").ToUpper();
        }
        else
        {
            LobbyWindow.instance.spectateButtonText.text = Language.Get("PLAY").ToUpper();
        }

        // A player returning to play takes the next free color. An observer takes 255, which is
        // past the end of playerColors when the list has fewer than 255 entries, so
        // OnPlayerColorChanged leaves the color label as it was.
        if (!PlayerIsObserver)
        {
            CmdUpdatePlayerColor((byte)GetNextPossibleColorId());
        }
        else
        {
            CmdUpdatePlayerColor(byte.MaxValue);
        }
    }
    #endregion
    /// <summary>
    /// Cycles through the chieftain list; with 3 entries, ID 2 wraps to 0.
    /// </summary>
    private void OnCharacterButtonClicked()
    {
        byte newCharacterID = (byte)((characterID + 1) % Data.LocalGameSettings.oChieftainSettings.Count);
        CmdUpdateCharacter(newCharacterID);
    }

    public void OnToggleTeam()
    {
    }

    public void OnToggleColor()
    {
    }

    public virtual void GameStarted()
    {
        _gameStarted = true;
    }

    /// <summary>
    /// Observers count as ready, so they never hold up the start.
    /// </summary>
    public bool IsPlayerReady()
    {
        return playerIsReady || PlayerIsObserver;
    }

    public void EnableReadyButton(bool enabled)
    {
        if (_playerIsReadyButton)
        {
            _playerIsReadyButton.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Host only. Removal goes through the kicked path of DestroySelf, which broadcasts the removal
    /// and destroys the object; the entry is then unregistered here as well if it is still
    /// registered.
    /// </summary>
    public void KickPlayer()
    {
        if (!isServer)
        {
            Debug.LogWarning("Attempted to call KickPlayer on a non-master client");
            return;
        }

        DestroySelf(true);

        if (Registered)
        {
            WarpartyPUNRoomManager.UnregisterLobbyPlayer(this, true);
        }
    }

    /// <summary>
    /// On the host, this entry is kicked first. An AI entry then also sends
    /// PUNCmdKickPlayerForObserver with the replacing player's connection; any other entry only
    /// logs a warning.
    /// </summary>
    public void ServerKickPlayerForObserver(WarpartyLobbyPlayer replacer)
    {
        if (isServer)
        {
            KickPlayer();
        }

        if (this is AIWarpartyLobbyPlayer)
        {
            Command(nameof(PUNCmdKickPlayerForObserver), replacer.AssignedConnection);
        }
        else
        {
            Debug.LogWarning("Trying to kick player from non server client");
        }
    }

    [PunRPC]
    public void PUNCmdKickPlayerForObserver(Player replacerConnection)
    {
        // Finds the human whose connection equals the one sent and puts it back into play before
        // this entry is removed.
        for (int i = 0; i < AllHuman.Count; ++i)
        {
            if (object.Equals(AllHuman[i].AssignedConnection, replacerConnection))
            {
                AllHuman[i].PlayerIsObserver = false;
                break;
            }
        }

        KickPlayer();
    }

    #region REMOVE / LEAVE

    #region REMOVE
    public void RpcDisableAllLobbyButtons()
    {
        RPC(nameof(PUNRpcDisableAllLobbyButtons));
    }

    [PunRPC]
    public void PUNRpcDisableAllLobbyButtons()
    {
        // Headless rooms have no lobby window, so they skip this; otherwise the lobby buttons and
        // this row's three dropdowns are locked.
        if (isClient && WarpartyPUNRoomManager.CurrentRoomType != WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
        {
            LobbyWindow.instance.DisableAllLobbyButtons();
            LobbyWindow.instance.DisablePlayersOnStartClicked();

            _factionDropdown.interactable = false;
            _colorDropdown.interactable = false;
            _teamDropdown.interactable = false;
        }
    }
    /// <summary>
    /// A handshake: the host marks itself verified and sends a start notice through every lobby
    /// entry. Each owning client answers with CmdReceiveConnectedNoticeFromClient, which sets
    /// VerifiedConnectionToServer where the command is received.
    /// </summary>
    private void ReceiveConnectionTestFromAllPlayers()
    {
        VerifiedConnectionToServer = true;

        if (isServer)
        {
            foreach (WarpartyLobbyPlayer gamePlayer in All)
            {
                gamePlayer.RpcReceiveStartNoticeFromServer();
            }
        }
    }
    
    private void RpcReceiveStartNoticeFromServer()
    {
        RPC(nameof(PUNRpcReceiveStartNoticeFromServer));
    }

    [PunRPC]
    protected void PUNRpcReceiveStartNoticeFromServer()
    {
        if (IsLocalPlayer)
        {
            CmdReceiveConnectedNoticeFromClient();
        }
    }

    public void CmdReceiveConnectedNoticeFromClient()
    {
        Command(nameof(PUNCmdReceiveConnectedNoticeFromClient));
    }

    [PunRPC]
    protected void PUNCmdReceiveConnectedNoticeFromClient()
    {
        VerifiedConnectionToServer = true;
    }
    #endregion

    #region LEAVE

    /// <summary>
    /// A kick and a voluntary leave both destroy the entry; only the leave path also makes the
    /// owning client leave the Photon room.
    /// </summary>
    public void DestroySelf(bool wasKicked = false)
    {
        if (wasKicked)
        {
            CmdRemovePlayer();
        }
        else
        {
            CmdLeaveLobby();
        }
    }

    private void CmdRemovePlayer()
    {
        Command(nameof(PUNCmdRemovePlayer));
    }

    /// <summary>
    /// Tells the other copies to remove themselves, then unregisters and destroys the local copy.
    /// </summary>
    [PunRPC]
    protected void PUNCmdRemovePlayer()
    {
        RpcRemovePlayer();
        if (Registered)
        {
            WarpartyPUNRoomManager.UnregisterLobbyPlayer(this, true);
        }

        Destroy(gameObject);
    }

    private void RpcRemovePlayer()
    {
        RPC(nameof(PUNRpcRemovePlayer));
    }

    [PunRPC]
    protected void PUNRpcRemovePlayer()
    {
        // _hasLeftLobby short-circuits the removal so the entry is left in place.
        if (_hasLeftLobby)
            return;

        if (Registered)
        {
            WarpartyPUNRoomManager.UnregisterLobbyPlayer(this, true);
        }

        Destroy(gameObject);
    }

    private void CmdLeaveLobby()
    {
        Command(nameof(PUNCmdLeaveLobby));
    }

    [PunRPC]
    protected void PUNCmdLeaveLobby()
    {
        RpcLeaveLobby();
        if (Registered)
        {
            WarpartyPUNRoomManager.UnregisterLobbyPlayer(this, true);
        }

        Destroy(gameObject);
    }

    private void RpcLeaveLobby()
    {
        RPC(nameof(PUNRpcLeaveLobby));
    }

    [PunRPC]
    protected void PUNRpcLeaveLobby()
    {
        if (IsLocalPlayer)
        {
            WarpartyPUNRoomManager.LeaveRoom();
        }
    }

    protected void CmdDisconnectSelf()
    {
        Command(nameof(PUNCmdDisconnectSelf));
    }

    [PunRPC]
    protected void PUNCmdDisconnectSelf()
    {
        Debug.Log("Attempting self disconnect");

        Destroy(gameObject);
    }
    #endregion

    #endregion

    #region Visuals
    /// <summary>
    /// The kick button shows only on the host and only for other players' rows. With state true:
    /// host and remote row → shown; host's own row → hidden; any client → hidden.
    /// </summary>
    public void SetUIVisible(bool state)
    {
        if (profileNameLbl)
        {
            profileNameLbl.gameObject.SetActive(state);
        }

        if (profileImage)
        {
            profileImage.gameObject.SetActive(state);
        }

        // disable the kick button on the local player side
        bool kickButtonVisible = state;
        if (kickButtonVisible)
        {
            if ((isServer && IsLocalPlayer) || !isServer)
                kickButtonVisible = false;
        }

        EnableKickButton(kickButtonVisible);
    }

    private void EnableKickButton(bool visible)
    {
        kickButton.gameObject.SetActive(visible);
        if (spectatorKickButton)
        {
            spectatorKickButton.gameObject.SetActive(visible);
        }
    }
    #endregion

    #region OnChanges

    /// <summary>
    /// Renames the GameObject and the detached UI row ("&lt;name&gt;_UI") so both are easy to find
    /// in the hierarchy; the UI row is renamed only when the lobby UI exists.
    /// </summary>
    public void OnNameChanged(string str)
    {
        if (profileNameLbl)
        {
            profileNameLbl.text = str;
        }
        if (spectatorProfileNameLbl)
        {
            spectatorProfileNameLbl.text = str;
        }

        transform.name = str;

        if (usingLobbyUI)
        {
            uiParent.name = str + "_UI";
        }
    }

    public void OnCharacterIDChanged(byte id)
    {
    }

    public void OnFactiontypeChanged(ChooseFactionType faction)
    {
        m_factionType = faction;

        UpdateFactionInfo();
    }

    /// <summary>
    /// The coroutine runs on PlayerProfileData.Instance, not on this object, so it keeps running
    /// even if this entry is deactivated or destroyed.
    /// </summary>
    void OnProfileIDChanged(ulong id)
    {
        if (profileImage != null && usingLobbyUI)
        {
            PlayerProfileData.Instance.StartCoroutine(TryToGetSteamPicture(10f, id));
        }
    }

    /// <summary>
    /// The avatar may not be loaded yet, so it is requested up to `tries` times (10 from the
    /// caller), waiting 0.2 s after each miss, about 2 s in total. The image checks stay inside the
    /// loop because the row can be destroyed while waiting.
    /// </summary>
    private IEnumerator TryToGetSteamPicture( float tries, ulong id)
    {
        for (int i = 0; i < tries; i++)
        {
             Texture2D avatar = SteamConnect.Instance.GetMediumAvatar(id, false);
            if (avatar != null)
            {
                if(profileImage)
                {
                    profileImage.texture = avatar;
                }
                if(spectatorProfileImage)
                {
                    spectatorProfileImage.texture = avatar;
                }
                break;
            }

            yield return new WaitForSeconds(0.2f);
        }
    }

    void OnPlayerColorChanged(byte newPlayerColor)
    {
        m_playerColorIndex = newPlayerColor;

        // Out-of-range indices, such as the 255 used for observers when the list is shorter, leave
        // the label and the dropdown unchanged.
        if (newPlayerColor < playerColors.Count)
        {
            _colorInfo.color = playerColors[newPlayerColor].color;
            _colorDropdown.value = newPlayerColor;
        }

        UpdateAllColorOptions();
    }

    void OnTeamChanged(byte newTeamNr)
    {
        m_teamNumber = newTeamNr;
        // The dropdown is zero-based and teams start at 1, so team 3 selects index 2.
        _teamDropdown.value = newTeamNr - 1;
        _teamInfo.text = newTeamNr.ToString();
        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.CheckIfStartButtonCanBeActivated();
        }
    }

    void OnPlayerIsReadyChanged(bool isReady)
    {
        m_playerIsReady = isReady;

        if (_playerIsReadyCheckmark)
        {
            _playerIsReadyCheckmark.SetActive(isReady);
        }

        if (BackgroundColor != null)
            BackgroundColor.gameObject.SetActive(!isReady);

        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.CheckIfStartButtonCanBeActivated();
        }
    }

    /// <summary>
    /// Moves the row between the player list and the spectator list, the same placement
    /// OnStartClient makes, and then has the room manager renumber the players.
    /// </summary>
    void OnPlayerIsObserverChanged(bool isObserver)
    {
        m_PlayerIsObserver = isObserver;

        uiParent.SetParent(m_PlayerIsObserver ? null : LobbyWindow.instance.playersScrollContent);
        uiParent.localScale = new Vector3(1f, 1f, 1f);
        if (uiSpectator)
        {
            uiSpectator.SetParent(m_PlayerIsObserver ? LobbyWindow.instance.spectatorList.transform : null);
            uiSpectator.localScale = new Vector3(1f, 1f, 1f);
        }

        if (isClient && usingLobbyUI)
        {
            LobbyWindow.instance.CheckIfStartButtonCanBeActivated();
        }

        WarpartyPUNRoomManager.Instance.RefreshPlayerNumbers();
    }

    void OnPingChanged(int ping)
    {
        m_ping = ping;

        if(LobbyPlayerPing != null)
        {
            LobbyPlayerPing.text = ping.ToString();
        }
    }

    void OnPlayerNumberChanged(int playerNumber)
    {
        m_playerNumber = playerNumber;

        if (playerNumberLbl)
        {
            playerNumberLbl.text = playerNumber.ToString();
        }

        if (isClient && LobbyWindow.instance != null)
        {
            LobbyWindow.instance.UpdateSpawnLocationNumbers();
            LobbyWindow.instance.SortPlayerScrollContent();
        }
    }

    void OnPlayerSpawnLocationChanged(int location)
    {
        m_spawnLocationIndex = location;

        if (isClient && LobbyWindow.instance != null)
        {
            LobbyWindow.instance.UpdateSpawnLocationNumbers();
        }
    }
    #endregion

    #region Start Game
    public void RpcInitLevelGameState(string levelName, int difficultyID)
    {
        RPC(nameof(PUNRpcInitLevelGameState), levelName, difficultyID);
    }

    [PunRPC]
    public void PUNRpcInitLevelGameState(string levelName, int difficultyID)
    {
        // Only the owning client switches into the level: it closes the lobby, shows the loading
        // window, starts the level game state and leaves the Steam lobby.
        if (IsLocalPlayer)
        {
            WindowManager.Instance.CloseActiveWindow();
            WindowManager.Instance.OpenLoadingWindow(false, true);

            GameState.ChangeGameState(new LevelGameState(Data.LevelSettings.GetLevelType(levelName)));

            SteamConnect.Instance.LeaveSteamLobby();
        }
    }
    #endregion

    #region Client Request Update to Server

    /// <summary>
    /// The owning client sets the name directly and makes no network call; any other caller sends
    /// the command.
    /// </summary>
    public void CmdChangeName( string name)
    {
        if (IsLocalPlayer)
        {
            playerName = name;
        }
        else
        {
            Command(nameof(PUNCmdChangeName), name);
        }
    }

    [PunRPC]
    public void PUNCmdChangeName(string name)
    {
        playerName = name;
    }

    public void CmdUpdateProfileID(ulong id, bool shouldUpdateAll)
    {
        Command(nameof(PUNCmdUpdateProfileID), id, shouldUpdateAll);
    }

    [PunRPC]
    public void PUNCmdUpdateProfileID(ulong id, bool shouldUpdateAll)
    {
        profileID = id;
    }

    private void RpcUpdateProfileId(ulong id)
    {
        RPC(nameof(PUNRpcUpdateProfileId), id);
    }

    [PunRPC]
    protected void PUNRpcUpdateProfileId(ulong id)
    {
        profileID = id;
    }

    public void CmdUpdateTeam(byte nr)
    {
        Command(nameof(PUNCmdUpdateTeam), nr);
    }

    [PunRPC]
    public void PUNCmdUpdateTeam(byte nr)
    {
        teamNumber = nr;
    }

    public void CmdUpdateEloScore(int nr)
    {
        Command(nameof(PUNCmdUpdateEloScore), nr);
    }

    [PunRPC]
    public void PUNCmdUpdateEloScore(int nr)
    {
        eloScore = nr;
    }

    /// <summary>
    /// The color is checked and applied locally first. On refusal, the dropdown goes back to the
    /// current color and no command is sent; the reset happens only when idx is within the option
    /// count.
    /// </summary>
    public void CmdUpdatePlayerColor( byte idx)
    {
        if (!ColorChanged(idx))
        {
            if (idx < _colorDropdown.options.Count)
            {
                _colorDropdown.value = m_playerColorIndex;
            }
            return;
        }

        Command(nameof(PUNCmdUpdatePlayerColor), idx);
    }

    [PunRPC]
    public void PUNCmdUpdatePlayerColor(byte idx)
    {
        // Returns early when the index is already set, because ColorChanged may have applied it
        // before the command ran.
        if (playerColorIndex == idx)
            return;

        playerColorIndex = idx;

        UpdateAllColorOptions();
    }

    /// <summary>
    /// The host sets its own ping directly, since the value goes out through OnPhotonSerializeView.
    /// Clients send it only while no loading window is visible, and skip it when there is no
    /// WindowManager.
    /// </summary>
    public void CmdUpdatePing(int ping)
    {
        if (isServer)
        {
            this.ping = ping;
        }
        else
        {
            if (WindowManager.Instance != null && !WindowManager.Instance.IsLoadingWindowVisible)
            {
                Command(nameof(PUNCmdUpdatePing), ping);
            }
        }
    }

    [PunRPC]
    public void PUNCmdUpdatePing(int ping)
    {
        this.ping = ping;
    }

    public void CmdUpdateReadyButton(bool playerIsReady)
    {
        Command(nameof(PUNCmdUpdateReadyButton), playerIsReady);
    }

    [PunRPC]
    public void PUNCmdUpdateReadyButton(bool playerIsReady)
    {
        this.playerIsReady = playerIsReady;
    }

    public void CmdUpdateObserverButton(bool playerIsObserver)
    {
        Command(nameof(PUNCmdUpdateObserverButton), playerIsObserver);
    }

    [PunRPC]
    public void PUNCmdUpdateObserverButton(bool playerIsObserver)
    {
        this.PlayerIsObserver = playerIsObserver;
    }

    public void CmdUpdateAllReadyButtons()
    {
        Command(nameof(PUNCmdUpdateAllReadyButtons));
    }

    /// <summary>
    /// Every lobby entry sends its current ready state again, refreshing the ready display
    /// everywhere.
    /// </summary>
    [PunRPC]
    public void PUNCmdUpdateAllReadyButtons()
    {
        foreach (WarpartyLobbyPlayer lobbyPlayer in WarpartyPUNRoomManager.LobbyPlayers)
        {
            lobbyPlayer.CmdUpdateReadyButton(lobbyPlayer.playerIsReady);
        }
    }

    public void CmdUpdateCharacter(byte newCharacter)
    {
        Command(nameof(PUNCmdUpdateCharacter), newCharacter);
    }

    [PunRPC]
    public void PUNCmdUpdateCharacter(byte newCharacter)
    {
        this.characterID = newCharacter;
    }

    public void CmdUpdateFactionType(ChooseFactionType faction)
    {
        Command(nameof(PUNCmdUpdateFactionType), faction);
    }

    [PunRPC]
    public void PUNCmdUpdateFactionType(ChooseFactionType faction)
    {
        this.factionType = faction;
    }

    /// <summary>
    /// Nothing is sent while a local in-game WarpartyPlayer exists.
    /// </summary>
    public void CmdUpdateIsRanked(bool isRanked)
    {
        if (WarpartyPlayer.Local)
            return;

        Command(nameof(PUNCmdUpdateIsRanked), isRanked);
    }

    [PunRPC]
    public void PUNCmdUpdateIsRanked(bool isRanked)
    {
        this.isPlayingRanked = isRanked;
    }

    public void CmdUpdatePlayerNumber(int number)
    {
        Command(nameof(PUNCmdUpdatePlayerNumber), number);
    }

    [PunRPC]
    public void PUNCmdUpdatePlayerNumber(int number)
    {
        playerNumber = number;
    }

    /// <summary>
    /// The player's current number is attached, so the room manager knows which player the request
    /// is for.
    /// </summary>
    public void CmdRequestSpawning(int spawnLocation, int sendBtnLocation)
    {
        Command(nameof(PUNCmdRequestPlayerSpawnLocation), spawnLocation, playerNumber, sendBtnLocation);
    }

    [PunRPC]
    public void PUNCmdRequestPlayerSpawnLocation(int spawnLocation, int pNum, int sendBtnLocation)
    {
        WarpartyPUNRoomManager.Instance.RequestSpawnLocation(spawnLocation, pNum, sendBtnLocation);
    }

    private void RpcUpdateReadyButton(bool playerIsReady)
    {
        RPC(nameof(PUNRpcUpdateReadyButton), playerIsReady);
    }

    [PunRPC]
    protected void PUNRpcUpdateReadyButton( bool playerIsReady)
    {
        this.playerIsReady = playerIsReady;

        _playerIsReadyCheckmark.SetActive(this.playerIsReady);

        if (BackgroundColor != null)
            BackgroundColor.gameObject.SetActive(!this.playerIsReady);
    }
    #endregion

    #region Data Handover
    /// <summary>
    /// Packs the current settings for spawning the in-game player. Awake reads index 0 as the
    /// Player, so the connection must stay first in the array.
    /// </summary>
    protected object[] CreateInitDataPackage()
    {
        return CreateInitDataPackage(AssignedConnection, playerName, characterID, profileID, playerColorIndex, teamNumber, eloScore, factionType, spawnLocationIndex, PlayerIsObserver, isPlayingRanked);
    }

    public static object[] CreateInitDataPackage(Player AssignedConnection, string name, byte characterID, ulong profileID, byte playerColorIndex, byte teamNumber, int eloScore, ChooseFactionType factionType, int spawnLocation = -1, bool isObserver = false, bool isRanked = false)
    {
        return new object[]
        {
            AssignedConnection,
            
            name,
            characterID,
            profileID,
            playerColorIndex,
            teamNumber,
            eloScore,
            factionType,
            spawnLocation,
            isObserver,
            isRanked
        };
    }

    /// <summary>
    /// A random faction is resolved before packing. Random.Range with ints excludes the upper
    /// bound, so it yields 0–2 with the Sage faction enabled and 0–1 without; 2 maps to
    /// FactionType_FactionSuzn. The lobby object is then removed remotely and the new player
    /// returned.
    /// </summary>
    public virtual WarpartyPlayer TransferLobbyPlayerToGamePlayer()
    {
        if (factionType == ChooseFactionType.FactionType_Random)
        {
            int x;
            if (Data.ActiveBuildType.SageEnabled)
            {
                x = Random.Range(0, 3);
            }
            else
            {
                x = Random.Range(0, 2);
            }
            switch (x)
            {
                case 0:
                    factionType = ChooseFactionType.FactionType_FactionMika;
                    break;
                case 1:
                    factionType = ChooseFactionType.FactionType_FactionChar;
                    break;
                case 2:
                    factionType = ChooseFactionType.FactionType_FactionSuzn;
                    break;
            }
        }

        WarpartyPlayer newPlayer = WarpartyPUNUtility.PUNInstantiate<WarpartyPlayer>(WarpartyPUNManager.s_humanPlayerPrefab, 0, CreateInitDataPackage());
        newPlayer.playerName = playerName;
        RemoteDestroy();
        return newPlayer;
    }
    #endregion

    #region LobbyChat

    LobbyChatUI chatUI;
    private bool chatFadeMessage = false;
    private float chatFadeMessageIn = 7f;
    private float chatFadeMessageSpeed = 2f;

    private SoundDataCollection _soundData;
    public AudioClip[] MessageSounds;

    /// <summary>
    /// Every copy formats the line and adds it to its chat UI; a fixed slot value of 5 is sent with
    /// it.
    /// </summary>
    public void SendMessageChat(string message, bool makeSound = false)
    {
        RPC(nameof(PUNRpcSendMessageChat), message, playerName, 5, playerColorIndex, makeSound);
    }

    [PunRPC]
    protected void PUNRpcSendMessageChat(string Text, string Sender, int SenderSlotID, byte PlayerColorIndex, bool PlaySound)
    {
        // The sender hears no sound for its own line (this RPC runs on the sender's lobby object).
        if(PlaySound && this == Local)
        {
            PlaySound = false;
        }

        string message = GetMessageFormat(Text, Sender, SenderSlotID);
        if (chatUI != null)
            chatUI.AddNewLine(message, chatFadeMessage, PlaySound, chatFadeMessageIn, chatFadeMessageSpeed, true);
    }

    /// <summary>
    /// Produces "sender: message", for example "Red" and "gg" give "Red: gg".
    /// </summary>
    public string GetMessageFormat(string message, string sender, int senderSlot)
    {
        return sender + ": " + message;
    }
    #endregion

    [Header("Game Start Data")]
    public bool ReadyToBegin = false;

    /// <summary>
    /// Size of each color swatch texture in pixels.
    /// </summary>
    const int textureSize = 100;
    /// <summary>
    /// Length in pixels of each stripe segment drawn by AddBlackFrameToColor.
    /// </summary>
    const int additions = 10;

    /// <summary>
    /// Set by the connection handshake: on the host by ReceiveConnectionTestFromAllPlayers,
    /// elsewhere by PUNCmdReceiveConnectedNoticeFromClient.
    /// </summary>
    public bool VerifiedConnectionToServer = false;
    public bool IdHasBeenFound = false;

    #region INNER CLASSES

    /// <summary>
    /// Serializable so that entries in playerColors show up and can be edited in the Unity
    /// inspector.
    /// </summary>
    [System.Serializable]
    public struct LobbyColorSetting
    {
        public Color color;
        public bool available;

        public LobbyColorSetting(Color color, bool available)
        {
            this.color = color;
            this.available = available;
        }
    }
    #endregion
}
