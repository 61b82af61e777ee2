using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// Singleton holding the Photon connection settings, network rates and shared prefab references;
/// the room and prefab reference managers live on the same GameObject.
/// </summary>
public class WarpartyPUNManager : MonoBehaviour, IConnectionCallbacks
{

    #region debug vars + functions
    [Header("Debug")]
    public bool competitiveMatchmakerIsLocal;
    public bool testCompetitiveReleaseServer;
    public bool HideUI;
    public bool Verbose;
    public bool sendFakeAuthenticationTicket;

    /// <summary>
    /// All three log helpers go through Instance, so calling one can find or spawn the manager, and
    /// they print nothing unless Verbose is set.
    /// </summary>
    private static void DebugLog(string message)
    {
        if (Instance.Verbose)
            Debug.Log("[PUN manager] " + message);
    }

    private static void DebugLogWarning(string message)
    {
        if (Instance.Verbose)
            Debug.LogWarning("[PUN manager] " + message);
    }
    private static void DebugLogError(string message)
    {
        if (Instance.Verbose)
            Debug.LogError("[PUN manager] " + message);
    }
    #endregion



    #region Instance code
    private static WarpartyPUNManager m_instance;
    private static WarpartyPUNRoomManager m_RoomManager;
    private static WarpartyPUNPrefabReferenceManager m_PrefabReferenceManager;

    #region singleton implementation
    private static GameObject PUNManagerPrefab
    {
        get
        {
            // Loads from a Resources folder; if nothing is at this path, Instantiate in Instance
            // will fail.
            return Resources.Load<GameObject>("Network/Warparty PUN manager");
        }
    }


    //singleton variables
    public static WarpartyPUNManager Instance
    {
        get
        {
            // First looks for a manager already in the scene and only instantiates the prefab when
            // none exists, so a scene-placed manager wins over the prefab.
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<WarpartyPUNManager>();
                if (m_instance == null)
                    m_instance = Instantiate(PUNManagerPrefab).GetComponent<WarpartyPUNManager>();
            }
            return m_instance;
        }
    }


    public static bool Init()
    {
        // Calling Instance creates the manager if needed, so this returns true unless the prefab
        // lacks the component.
        if (Instance != null)
        {
            return true;
        }
        return false;
    }
    #endregion

    #region Room and prefab reference managers
    /// <summary>
    /// The connection type handles the PUNRoomManager
    /// </summary>
    public static WarpartyPUNRoomManager RoomManager
    {
        get
        {
            if (m_RoomManager == null)
            {
                // Cached after the first lookup; a null result is looked up again on the next
                // call.
                m_RoomManager = Instance.GetComponent<WarpartyPUNRoomManager>();
            }
            return m_RoomManager;
        }
    }

    public static WarpartyPUNPrefabReferenceManager PrefabReferenceManager
    {
        get
        {
            if(m_PrefabReferenceManager == null)
            {
                m_PrefabReferenceManager = Instance.GetComponent<WarpartyPUNPrefabReferenceManager>();
            }
            return m_PrefabReferenceManager;
        }
    }
    #endregion

    #endregion

    #region Player prefabs
    #region player vars
    [Header("Player prefabs")]
    ///<summary>
    ///A reference to the player prefab, this object should contain the logic needed to manage its settings and ingame mechanics
    /// </summary>
    [Tooltip("A reference to the player prefab, this object should contain the logic needed to manage its settings and ingame mechanics")]
    [SerializeField] private WarpartyPlayer humanPlayerPrefab;
    ///<summary>
    ///A reference to the lobby player prefab, this objects should contain the logic needed to manage its settings
    /// </summary>
    [Tooltip("A reference to the lobby player prefab, this objects should contain the logic needed to manage its settings")]
    [SerializeField] private WarpartyLobbyPlayer humanLobbyPlayerPrefab;
    /// <summary>
    ///A reference to the ai player prefab, this objects should contain the logic needed to manage its settings adn ingame mechanics
    /// </summary>
    [SerializeField][Tooltip("A reference to the ai player prefab, this objects should contain the logic needed to manage its settings adn ingame mechanics")]
    private WarpartyPlayer AIplayerPrefab;
    ///<summary>
    ///A reference to the ai lobby player prefab, this objects should contain the logic needed to manage its settings
    /// </summary>
    [Tooltip("A reference to the ai lobby player prefab, this objects should contain the logic needed to manage its settings")]
    [SerializeField] private WarpartyLobbyPlayer AIlobbyPlayerPrefab;
    /// <summary>
    ///A reference to the ai Survival player prefab, this objects should contain the logic needed to manage its settings adn ingame mechanics
    /// </summary>
    [SerializeField][Tooltip("A reference to the ai Survival player prefab, this objects should contain the logic needed to manage its settings adn ingame mechanics")]
    private WarpartyPlayer AISurvivalplayerPrefab;
    #endregion
    #region player static functions
    public static WarpartyPlayer s_humanPlayerPrefab { get { return Instance.humanPlayerPrefab; }  }
    public static WarpartyLobbyPlayer s_humanLobbyPlayerPrefab { get { return Instance.humanLobbyPlayerPrefab; }  }
    public static WarpartyPlayer s_AIplayerPrefab { get { return Instance.AIplayerPrefab; }  }
    public static WarpartyLobbyPlayer s_AIlobbyPlayerPrefab { get { return Instance.AIlobbyPlayerPrefab; }  }
    public static WarpartyPlayer s_AISurvivalplayerPrefab { get { return Instance.AISurvivalplayerPrefab; }  }
    #endregion
    #endregion

    #region Managers
    [SerializeField][Tooltip("A reference to the settings manager needs to manage a lobby")][Header("Manager prefabs")]
    private LobbySettingsManager lobbySettingsManagerPrefab;
    [SerializeField][Tooltip("A reference to the settings manager needs to manage a game")]
    private WarpartyPUNGameSettingsManager gameSettingsManagerPrefab;

    public static LobbySettingsManager s_lobbySettingsManagerPrefab { get { return Instance.lobbySettingsManagerPrefab; }  }
    public static WarpartyPUNGameSettingsManager s_gameSettingsManagerPrefab { get { return Instance.gameSettingsManagerPrefab; }  }
    #endregion



    #region Photon connection info
    public bool editorSkipsVersionChecks = true;
    [Header("Master server IPs")]
    public ServerConnectionDescription localConnection = 
        new ServerConnectionDescription { useNameServer = false, connectionProtocol= ConnectionProtocol.Udp,
        ip = "127.0.0.1", port = 5055, serializationProtocol=SerializationProtocol.GpBinaryV16};

    public ServerConnectionDescription cloudConnection =
       new ServerConnectionDescription { useNameServer = true, connectionProtocol = ConnectionProtocol.Udp,
           ip = string.Empty, port = 0, serializationProtocol = SerializationProtocol.GpBinaryV18 };

    public ServerConnectionDescription debugDedicatedServer =
        new ServerConnectionDescription
        {
            useNameServer = false,
            connectionProtocol = ConnectionProtocol.Udp,
            ip = "203.0.113.20",
            port = 5055,
            serializationProtocol = SerializationProtocol.GpBinaryV16
        };

    public ServerConnectionDescription releaseDedicatedServer =
        new ServerConnectionDescription
        {
            useNameServer = false,
            connectionProtocol = ConnectionProtocol.Udp,
            ip = "release-server.example",
            port = 5055,
            serializationProtocol = SerializationProtocol.GpBinaryV16
        };

    public enum ConnectionType
    {
        Local_Hosted,
        Public_Hosted,
        PhotonCloud
    }

    [System.Serializable]
    public struct ServerConnectionDescription
    {
        public string ip;
        public int port;
        public ConnectionProtocol connectionProtocol;
        public bool useNameServer;
        public SerializationProtocol serializationProtocol;
    }
    #endregion

    #region Connection status/handling

    private void Awake()
    {
        if (m_instance != null && m_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        m_instance = this;
        DebugLog("PUN MANAGER Awake, registering custom type and setting base settings");
		// Gives each process a fresh random user id, so two clients on one machine do not share an
		// identity.
		PhotonNetwork.AuthValues = new AuthenticationValues(System.Guid.NewGuid().ToString());
        DontDestroyOnLoad(gameObject);

        // Custom types must be registered before any data that uses them is serialized, so this
        // runs in Awake ahead of connecting.
        WarpartyPUNCustomTypes.Register();

        //these need to be done here since WarpartyPUNManager is the only way to talk to PUN
        PhotonNetwork.SendRate = Sendrate;
        PhotonNetwork.SerializationRate = SerializationRate;
        PhotonNetwork.MaxResendsBeforeDisconnect = MaxResendsBeforeDisconnect;
        // The IConnectionCallbacks below (OnDisconnected) only run for a registered target.
        PhotonNetwork.AddCallbackTarget(this);
    }

    /// <summary>
    /// Connects to the server described by the given connection type
    /// </summary>
    /// <param name="connectionType"></param>
    public void Connect(ConnectionType connectionType = ConnectionType.PhotonCloud)
    {

        // Offline mode is switched off before connecting; connecting while offline mode is on is
        // not possible.
        PhotonNetwork.OfflineMode = false;

        if (!PhotonNetwork.IsConnected)
        {
            DebugLog("Connecting To servers: " + connectionType.ToString());
            PhotonNetwork.GameVersion = Application.version;

            // A ConnectionType value outside the switch leaves the default description: null ip,
            // port 0 and no name server.
            ServerConnectionDescription connection = new ServerConnectionDescription();
            switch (connectionType)
            {
                case ConnectionType.Local_Hosted:
                    connection = localConnection;
                    break;

                // Public_Hosted always uses the release server; debugDedicatedServer is never
                // selected here.
                case ConnectionType.Public_Hosted:
                    connection = releaseDedicatedServer;
                    break;

                case ConnectionType.PhotonCloud:
                    connection = cloudConnection;
                    break;
            }
            PhotonNetwork.PhotonServerSettings.AppSettings.Server = connection.ip;
            PhotonNetwork.PhotonServerSettings.AppSettings.Port = connection.port;
            PhotonNetwork.PhotonServerSettings.AppSettings.Protocol = connection.connectionProtocol;
            PhotonNetwork.PhotonServerSettings.AppSettings.UseNameServer = connection.useNameServer;
            // The serialization protocol must match the server: 1.6 for the self-hosted servers
            // and 1.8 for the cloud.
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.SerializationProtocolType = connection.serializationProtocol;

            PhotonNetwork.ConnectUsingSettings();
            
        }
        else
        {
            DebugLog("We tried to connect but we were allready connected");
        }
    }




    /// <summary>
    /// Disconnect from the current connection
    /// </summary>
    public void Disconnect()
    {
        StartCoroutine(DisconnectAndSetOfflineMode());
    }

    IEnumerator DisconnectAndSetOfflineMode()
    {
        // Does nothing when already offline, so calling Disconnect twice does not start a second
        // wait.
        if (PhotonNetwork.OfflineMode) yield break;

        if (PhotonNetwork.IsConnected)
        {
            DebugLog("Disconnecting from photon cloud servers");
            PhotonNetwork.Disconnect();
        }
        else
        {
            DebugLog("We cannot disconnect if we are not even connected");
        }

        // Polls until Photon reports the disconnect, and only then switches to offline mode, since
        // offline mode cannot be set while connected.
        while (PhotonNetwork.IsConnected)
        {
            yield return new WaitForSecondsRealtime(Time.fixedDeltaTime);
        }
        DebugLog("Completed disconnecting");
        PhotonNetwork.OfflineMode = true;
    }

    public static bool IsCurrentlyOffline
    {
        get
        {
            return PhotonNetwork.OfflineMode;
        }
        set
        {
            DebugLog("setting offline mode:  " + value);
            // Going offline while connected disconnects first, and offline mode is set later by
            // the coroutine, so the getter can read false briefly after setting true.
            if (value)
            {
                if (!PhotonNetwork.OfflineMode)
                {
                    if (PhotonNetwork.IsConnected)
                    {
                        Instance.Disconnect();
                    }
                    else
                    {
                        PhotonNetwork.OfflineMode = value;
                    }
                }
            }
            else
            {
                // Going online picks the server from the current room type: online rooms use the
                // Photon cloud and headless rooms the dedicated server; any other type only logs
                // an error.
                if (PhotonNetwork.OfflineMode || !PhotonNetwork.IsConnected)
                {
                    if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Online)
                    {
                        Instance.Connect(ConnectionType.PhotonCloud);
                    }
                    else if (WarpartyPUNRoomManager.CurrentRoomType == WarpartyPUNRoomManager.PUNRoomType.RT_Headless)
                    {
                        // Uses the field directly, so this assumes the instance already exists;
                        // the line above goes through Instance.
                        m_instance.Connect(ConnectionType.Public_Hosted);
                    }
                    else
                    {
                        Debug.LogError("We tried to go online but we didn't connect to anything?");
                    }
                }
            }
        }
    }
    #endregion

    #region photon callbacks
    /// <summary>
    /// This function is used by Photon and is called when a connection to the server is made
    /// </summary>
    public void OnConnected()
    {
        DebugLog("connection to cloud has been made");
    }
    /// <summary>
    /// The photon function is used when the connection to the masterclient is made
    /// </summary>
    public void OnConnectedToMaster()
    {
        DebugLog("connection to masterclient has been made");
    }
    /// <summary>
    /// This callback is run when disconnected from the photon servers
    /// </summary>
    /// <param name="cause">The cause of the disconnection</param>
    public void OnDisconnected(DisconnectCause cause)
    {
        DebugLog("We have disconnected");
        // Any disconnect, even an unexpected one, puts PUN in offline mode: in the next frame, after
        // the other disconnect handlers, since a clean exit to the menu disconnects once more and in
        // offline mode that would bring this callback back at once.
        StartCoroutine(SetOfflineModeNextFrame());
    }

    IEnumerator SetOfflineModeNextFrame()
    {
        yield return null;
        if (!PhotonNetwork.IsConnected)
            PhotonNetwork.OfflineMode = true;
    }

    /// <summary>
    /// Sends the outgoing traffic to the server from the local machine, while keeping the runtime open
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    public static IEnumerator FlushPhoton(float delay)
    {
        // Sends all queued commands at once, then waits for the delay so they can leave before the
        // caller goes on; when offline it returns at once without waiting.
        if (!IsCurrentlyOffline)
        {
            PhotonNetwork.SendAllOutgoingCommands();
            yield return new WaitForSecondsRealtime(delay);
        }
    }

    public void OnRegionListReceived(RegionHandler regionHandler)
    {
    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data) { }

    public void OnCustomAuthenticationFailed(string debugMessage) { }
    #endregion


    /// <summary>
    /// Loads a specified playscene
    /// </summary>
    /// <param name="levelSceneName">The levelname of the scene to load</param>
    public void LoadPlayScene(string levelSceneName)
    {
        DebugLog("Starting to load playscene - " + levelSceneName);
        PhotonNetwork.LoadLevel(levelSceneName);
    }

    #region Network rates stuff
    [Header("Network settings")]
    [Tooltip("Times per second we bundle and send all commands we have registered")]
    public int Sendrate = 30; //NEEDS to be 30!

    [Tooltip("Times per second we run the serializer and send the collected data to the client")]
    public int SerializationRate = 20;

    [Tooltip("Times per second we bundle and send all commands we have registered")]
    public int ConsoleSendrate = 15;

    [Tooltip("Times per second we run the serializer and send the collected data to the client")]
    public int ConsoleSerializationRate = 10;

    [Tooltip("Number of times to retry and send reliable messages before DC")]
    [Range(1, 10)]
    public int MaxResendsBeforeDisconnect = 5;
    #endregion
}
