// Stand-in for Photon PUN 2 (Photon Unity Networking): PhotonNetwork state, connection, matchmaking and callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
	/// <summary>
	/// PUN's static entry point. One process, no server: connecting reaches the in-process server,
	/// which keeps the rooms; operations are answered on a later frame (dispatched from the engine's
	/// OnPreUpdate), offline mode answers at once, as PUN does.
	/// </summary>
	public static partial class PhotonNetwork
	{
		public const string PunVersion = "2.41";
		public static readonly int MAX_VIEW_IDS = 1000;

		public static LoadBalancingClient NetworkingClient;

		private static bool offlineMode;
		private static Room offlineModeRoom;
		private static string gameVersion;
		private static bool automaticallySyncScene;
		private static int sendFrequency;
		private static int serializationFrequency;
		private static bool isMessageQueueRunning;
		private static ServerSettings photonServerSettings;
		private static Dictionary<string, int> rpcShortcutsCache;
		internal static int currentLevelPrefix;

		private static readonly List<object> callbackTargets = new List<object>();
		private static readonly List<Action> incoming = new List<Action>();
		private static int resetGeneration;
		/// <summary>Changes with every connect/disconnect, so answers to operations of an older connection are dropped.</summary>
		private static int connectionId;
		private static ConnectRequest lastConnect;
		private static int serialMatchingIndex;

		private class ConnectRequest
		{
			public bool UseNameServer;
			public string Region;
			public string Address;
		}

		static PhotonNetwork()
		{
			ResetState();
			UnityStandIn.Engine.OnPreUpdate += OnPreUpdate;
			UnityStandIn.Engine.OnPostLateUpdate += OnPostLateUpdate;
			UnityStandIn.Engine.OnReset += ResetState;
		}

		/// <summary>Forgets every connection, room, view, callback target and custom type (engine reset).</summary>
		internal static void ResetState()
		{
			resetGeneration++;
			connectionId++;
			NetworkingClient = new LoadBalancingClient();
			offlineMode = false;
			offlineModeRoom = null;
			gameVersion = null;
			automaticallySyncScene = false;
			sendFrequency = 1000 / 30;
			serializationFrequency = 1000 / 10;
			isMessageQueueRunning = true;
			photonServerSettings = null;
			rpcShortcutsCache = null;
			currentLevelPrefix = 0;
			callbackTargets.Clear();
			incoming.Clear();
			lastConnect = null;
			serialMatchingIndex = 0;
			ResetObjects();
			InProcessServer.Reset();
			PhotonPeer.ClearCustomTypes();
			UnityStandIn.PhotonSim.ResetSimState();
		}

		private static void OnPreUpdate()
		{
			DispatchIncoming();
			UpdateLevelLoading();
		}

		private static void OnPostLateUpdate()
		{
			RunViewUpdate();
		}

		#region Settings and state

		public static ServerSettings PhotonServerSettings
		{
			get
			{
				if (photonServerSettings == null)
				{
					ServerSettings asset = Resources.Load<ServerSettings>("PhotonServerSettings");
					photonServerSettings = asset != null ? UnityEngine.Object.Instantiate(asset) : ScriptableObject.CreateInstance<ServerSettings>();
				}
				return photonServerSettings;
			}
		}

		public static string GameVersion
		{
			get { return gameVersion; }
			set
			{
				gameVersion = value;
				NetworkingClient.AppVersion = string.Format("{0}_{1}", value, PunVersion);
			}
		}

		public static string NickName
		{
			get { return NetworkingClient.NickName; }
			set { NetworkingClient.NickName = value; }
		}

		public static AuthenticationValues AuthValues
		{
			get { return NetworkingClient != null ? NetworkingClient.AuthValues : null; }
			set { NetworkingClient.AuthValues = value; }
		}

		/// <summary>The region of the cloud this client is connected to; null offline or on a self-hosted server.</summary>
		public static string CloudRegion
		{
			get { return (NetworkingClient != null && IsConnected && Server != ServerConnection.NameServer) ? NetworkingClient.CloudRegion : null; }
		}

		public static ServerConnection Server { get { return NetworkingClient.Server; } }

		public static bool IsConnected { get { return OfflineMode || NetworkingClient.IsConnected; } }

		public static bool IsConnectedAndReady { get { return OfflineMode || NetworkingClient.IsConnectedAndReady; } }

		public static ClientState NetworkClientState
		{
			get
			{
				if (OfflineMode) return offlineModeRoom != null ? ClientState.Joined : ClientState.ConnectedToMasterServer;
				return NetworkingClient.State;
			}
		}

		public static Player LocalPlayer { get { return NetworkingClient != null ? NetworkingClient.LocalPlayer : null; } }

		public static Room CurrentRoom
		{
			get { return offlineMode ? offlineModeRoom : NetworkingClient.CurrentRoom; }
		}

		public static bool InRoom { get { return NetworkClientState == ClientState.Joined; } }

		public static bool IsMasterClient
		{
			get
			{
				if (OfflineMode) return true;
				return NetworkingClient.CurrentRoom != null && NetworkingClient.CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
			}
		}

		public static Player MasterClient
		{
			get
			{
				if (OfflineMode) return LocalPlayer;
				Room room = NetworkingClient.CurrentRoom;
				return room == null ? null : room.GetPlayer(room.MasterClientId);
			}
		}

		/// <summary>The players in the current room, sorted by actor number (empty outside rooms).</summary>
		public static Player[] PlayerList
		{
			get
			{
				Room room = CurrentRoom;
				if (room == null) return new Player[0];
				return room.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
			}
		}

		public static bool AutomaticallySyncScene
		{
			get { return automaticallySyncScene; }
			set
			{
				automaticallySyncScene = value;
				if (automaticallySyncScene && CurrentRoom != null) LoadLevelIfSynced();
			}
		}

		/// <summary>How often per second PUN sends; the in-process server receives at once either way.</summary>
		public static int SendRate
		{
			get { return 1000 / sendFrequency; }
			set
			{
				if (value <= 0) { Debug.LogError("SendRate must be above 0."); return; }
				sendFrequency = 1000 / value;
			}
		}

		/// <summary>How often per second OnPhotonSerializeView runs for the views this client controls.</summary>
		public static int SerializationRate
		{
			get { return 1000 / serializationFrequency; }
			set
			{
				if (value <= 0) { Debug.LogError("SerializationRate must be above 0."); return; }
				serializationFrequency = 1000 / value;
			}
		}

		public static int MaxResendsBeforeDisconnect
		{
			get { return NetworkingClient.LoadBalancingPeer.SentCountAllowance; }
			set
			{
				if (value < 3) value = 3;
				if (value > 10) value = 10;
				NetworkingClient.LoadBalancingPeer.SentCountAllowance = value;
			}
		}

		/// <summary>While false, nothing that arrives from the server is dispatched (PUN pauses it during LoadLevel).</summary>
		public static bool IsMessageQueueRunning
		{
			get { return isMessageQueueRunning; }
			set { isMessageQueueRunning = value; }
		}

		/// <summary>The server's clock in milliseconds; the in-process server reads the engine's real time.</summary>
		public static int ServerTimestamp
		{
			// Unlike PUN, where online this is the peer's estimate of the Photon server's clock
			// and is shared by every client in a room, this stub always reads the local engine's
			// time since startup, so it starts near zero on each run and no server sets it.
			get { return (int)(long)(UnityEngine.Time.realtimeSinceStartup * 1000.0); }
		}

		public static double Time
		{
			get { return (uint)ServerTimestamp / 1000.0; }
		}

		public static int GetPing()
		{
			return NetworkingClient.LoadBalancingPeer.RoundTripTime;
		}

		/// <summary>Sends what is queued; the in-process server has already received everything.</summary>
		public static void SendAllOutgoingCommands()
		{
		}

		/// <summary>Index of every [PunRPC] method name (PUN's RpcList), used to send a byte instead of the name.</summary>
		public static Dictionary<string, int> rpcShortcuts
		{
			get
			{
				if (rpcShortcutsCache == null) BuildRpcShortcuts();
				return rpcShortcutsCache;
			}
		}

		private static void BuildRpcShortcuts()
		{
			List<string> rpcList = PhotonServerSettings.RpcList;
			if (rpcList == null || rpcList.Count == 0)
			{
				rpcList = RpcInvoker.CollectRpcNames();
				PhotonServerSettings.RpcList = rpcList;
			}
			rpcShortcutsCache = new Dictionary<string, int>(rpcList.Count);
			for (int i = 0; i < rpcList.Count; i++)
			{
				rpcShortcutsCache[rpcList[i]] = i;
			}
		}

		#endregion

		#region Callback targets and dispatch

		public static void AddCallbackTarget(object target)
		{
			if (target == null || target is PhotonView) return;
			if (!callbackTargets.Contains(target)) callbackTargets.Add(target);
		}

		public static void RemoveCallbackTarget(object target)
		{
			if (target == null) return;
			callbackTargets.Remove(target);
		}

		/// <summary>Calls every registered target of type T in registration order (targets added or removed meanwhile count).</summary>
		internal static void Callback<T>(Action<T> call) where T : class
		{
			foreach (object target in callbackTargets.ToArray())
			{
				if (!callbackTargets.Contains(target)) continue;
				T typed = target as T;
				if (typed == null) continue;
				UnityEngine.Object unityObject = target as UnityEngine.Object;
				if (!ReferenceEquals(unityObject, null) && unityObject == null) continue;
				call(typed);
			}
		}

		/// <summary>Queues something the server sends; it is dispatched on the next frame.</summary>
		internal static void Enqueue(Action message)
		{
			incoming.Add(message);
		}

		/// <summary>Queues an answer that belongs to the current connection.</summary>
		private static void EnqueueForConnection(Action message)
		{
			int id = connectionId;
			incoming.Add(() =>
			{
				if (id != connectionId) return;
				message();
			});
		}

		private static void DispatchIncoming()
		{
			if (incoming.Count == 0) return;
			int generation = resetGeneration;
			int count = incoming.Count;
			int done = 0;
			while (done < count && isMessageQueueRunning)
			{
				Action message = incoming[done];
				done++;
				try
				{
					message();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				if (generation != resetGeneration) return;
			}
			incoming.RemoveRange(0, done);
		}

		#endregion

		#region Connection

		public static bool OfflineMode
		{
			get { return offlineMode; }
			set
			{
				if (value == offlineMode) return;
				if (value && IsConnected)
				{
					Debug.LogError("Can't start OFFLINE mode while connected!");
					return;
				}
				offlineMode = value;
				if (offlineMode)
				{
					LocalPlayer.ChangeLocalID(-1);
					Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
				}
				else
				{
					bool wasInOfflineRoom = offlineModeRoom != null;
					if (wasInOfflineRoom) LeftRoomCleanup(offlineModeRoom);
					offlineModeRoom = null;
					NetworkingClient.CurrentRoom = null;
					LocalPlayer.ChangeLocalID(-1);
					LocalPlayer.RoomReference = null;
					if (wasInOfflineRoom) Callback<IMatchmakingCallbacks>(t => t.OnLeftRoom());
				}
			}
		}

		public static bool ConnectUsingSettings()
		{
			if (NetworkingClient.LoadBalancingPeer.PeerState != PeerStateValue.Disconnected)
			{
				Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + NetworkingClient.LoadBalancingPeer.PeerState);
				return false;
			}
			return ConnectUsingSettings(PhotonServerSettings.AppSettings, PhotonServerSettings.StartInOfflineMode);
		}

		public static bool ConnectUsingSettings(AppSettings appSettings, bool startInOfflineMode = false)
		{
			if (NetworkingClient.LoadBalancingPeer.PeerState != PeerStateValue.Disconnected)
			{
				Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + NetworkingClient.LoadBalancingPeer.PeerState);
				return false;
			}
			if (startInOfflineMode)
			{
				OfflineMode = true;
				return true;
			}
			if (OfflineMode)
			{
				OfflineMode = false;
				Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
			}
			isMessageQueueRunning = true;
			NetworkingClient.AppId = appSettings.AppIdRealtime;
			NetworkingClient.LoadBalancingPeer.TransportProtocol = appSettings.Protocol;
			if (appSettings.IsMasterServerAddress)
			{
				if (string.IsNullOrEmpty(appSettings.Server))
				{
					Debug.LogError("ConnectUsingSettings() failed. AppSettings.Server is empty while UseNameServer is off.");
					return false;
				}
				string address = appSettings.Port > 0 ? appSettings.Server + ":" + appSettings.Port : appSettings.Server;
				return StartConnect(new ConnectRequest { UseNameServer = false, Address = address });
			}
			return StartConnect(new ConnectRequest { UseNameServer = true, Region = string.IsNullOrEmpty(appSettings.FixedRegion) ? null : appSettings.FixedRegion });
		}

		private static bool StartConnect(ConnectRequest request)
		{
			lastConnect = request;
			connectionId++;
			NetworkingClient.DisconnectedCause = DisconnectCause.None;
			NetworkingClient.Server = request.UseNameServer ? ServerConnection.NameServer : ServerConnection.MasterServer;
			NetworkingClient.State = request.UseNameServer ? ClientState.ConnectingToNameServer : ClientState.ConnectingToMasterServer;
			EnqueueForConnection(() => CompleteConnect(request));
			return true;
		}

		private static void CompleteConnect(ConnectRequest request)
		{
			Callback<IConnectionCallbacks>(t => t.OnConnected());
			if (request.UseNameServer)
			{
				NetworkingClient.State = ClientState.ConnectedToNameServer;
				RegionHandler regions = new RegionHandler();
				foreach (string code in InProcessServer.RegionCodes)
				{
					regions.EnabledRegions.Add(new Region(code, code + ".inprocess:5055") { Ping = NetworkingClient.LoadBalancingPeer.RoundTripTime });
				}
				NetworkingClient.RegionHandler = regions;
				string region = request.Region;
				if (region == null)
				{
					Callback<IConnectionCallbacks>(t => t.OnRegionListReceived(regions));
					region = regions.BestRegion.Code;
				}
				else if (!InProcessServer.IsKnownRegion(region))
				{
					CompleteDisconnect(DisconnectCause.InvalidRegion);
					return;
				}
				NetworkingClient.CloudRegion = InProcessServer.NormalizeRegion(region);
				NetworkingClient.CurrentServerAddress = NetworkingClient.CloudRegion + ".inprocess:5055";
			}
			else
			{
				NetworkingClient.CloudRegion = null;
				NetworkingClient.CurrentServerAddress = request.Address;
			}
			if (string.IsNullOrEmpty(LocalPlayer.UserId))
			{
				LocalPlayer.UserId = AuthValues != null && !string.IsNullOrEmpty(AuthValues.UserId) ? AuthValues.UserId : Guid.NewGuid().ToString();
			}
			NetworkingClient.Server = ServerConnection.MasterServer;
			NetworkingClient.State = ClientState.ConnectedToMasterServer;
			Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
		}

		public static void Disconnect()
		{
			if (NetworkingClient == null) return;
			if (OfflineMode)
			{
				OfflineMode = false;
				offlineModeRoom = null;
				NetworkingClient.State = ClientState.Disconnecting;
				NetworkingClient.DisconnectedCause = DisconnectCause.DisconnectByClientLogic;
				NetworkingClient.State = ClientState.Disconnected;
				Callback<IConnectionCallbacks>(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
				return;
			}
			BeginDisconnect(DisconnectCause.DisconnectByClientLogic);
		}

		internal static void BeginDisconnect(DisconnectCause cause)
		{
			if (NetworkingClient.State == ClientState.Disconnected || NetworkingClient.State == ClientState.PeerCreated) return;
			NetworkingClient.State = ClientState.Disconnecting;
			NetworkingClient.DisconnectedCause = cause;
			connectionId++;
			EnqueueForConnection(() => CompleteDisconnect(cause));
		}

		internal static void CompleteDisconnect(DisconnectCause cause)
		{
			connectionId++;
			Room room = NetworkingClient.CurrentRoom;
			if (room != null)
			{
				ServerRemovePlayer(room, LocalPlayer);
				LeftRoomCleanup(room);
				NetworkingClient.CurrentRoom = null;
			}
			LocalPlayer.ChangeLocalID(-1);
			LocalPlayer.RoomReference = null;
			NetworkingClient.DisconnectedCause = cause;
			NetworkingClient.CurrentServerAddress = null;
			NetworkingClient.State = ClientState.Disconnected;
			if (room != null) Callback<IMatchmakingCallbacks>(t => t.OnLeftRoom());
			Callback<IConnectionCallbacks>(t => t.OnDisconnected(cause));
		}

		#endregion

		#region Matchmaking

		private static bool CanMatchmake(string operation)
		{
			if (NetworkingClient.Server != ServerConnection.MasterServer || !NetworkingClient.IsConnectedAndReady)
			{
				Debug.LogError(operation + " failed. Client is on " + NetworkingClient.Server + " (must be Master Server for matchmaking)"
					+ (NetworkingClient.IsConnectedAndReady ? " and ready" : " but not ready for operations (State: " + NetworkingClient.State + ")")
					+ ". Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
				return false;
			}
			return true;
		}

		private static TypedLobby LobbyFor(TypedLobby typedLobby)
		{
			if (typedLobby != null) return typedLobby;
			return NetworkingClient.InLobby ? NetworkingClient.CurrentLobby : TypedLobby.Default;
		}

		private static void EnterOfflineRoom(string roomName, RoomOptions roomOptions, bool createdRoom)
		{
			offlineModeRoom = new Room(roomName, roomOptions, true);
			offlineModeRoom.LoadBalancingClient = NetworkingClient;
			LocalPlayer.ChangeLocalID(1);
			offlineModeRoom.masterClientId = 1;
			offlineModeRoom.NextActorNumber = 2;
			offlineModeRoom.StorePlayer(LocalPlayer);
			NetworkingClient.CurrentRoom = offlineModeRoom;
			if (createdRoom) Callback<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
			Callback<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
		}

		public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
		{
			if (OfflineMode)
			{
				if (offlineModeRoom != null)
				{
					Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another.");
					return false;
				}
				EnterOfflineRoom(roomName, roomOptions, true);
				return true;
			}
			if (!CanMatchmake("CreateRoom")) return false;
			TypedLobby lobby = LobbyFor(typedLobby);
			NetworkingClient.State = ClientState.Joining;
			EnqueueForConnection(() => ServerCreateRoom(roomName, roomOptions, lobby, expectedUsers));
			return true;
		}

		public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
		{
			if (OfflineMode)
			{
				if (offlineModeRoom != null)
				{
					Debug.LogError("JoinOrCreateRoom failed. In offline mode you still have to leave a room to enter another.");
					return false;
				}
				EnterOfflineRoom(roomName, roomOptions, true);
				return true;
			}
			if (!CanMatchmake("JoinOrCreateRoom")) return false;
			if (string.IsNullOrEmpty(roomName))
			{
				Debug.LogError("JoinOrCreateRoom failed. A roomname is required. If you don't know one, how will you join?");
				return false;
			}
			TypedLobby lobby = LobbyFor(typedLobby);
			NetworkingClient.State = ClientState.Joining;
			EnqueueForConnection(() =>
			{
				if (InProcessServer.Find(roomName, NetworkingClient.CloudRegion) == null) ServerCreateRoom(roomName, roomOptions, lobby, expectedUsers);
				else ServerJoinRoom(roomName);
			});
			return true;
		}

		public static bool JoinRoom(string roomName, string[] expectedUsers = null)
		{
			if (OfflineMode)
			{
				if (offlineModeRoom != null)
				{
					Debug.LogError("JoinRoom failed. In offline mode you still have to leave a room to enter another.");
					return false;
				}
				EnterOfflineRoom(roomName, null, true);
				return true;
			}
			if (!CanMatchmake("JoinRoom")) return false;
			if (string.IsNullOrEmpty(roomName))
			{
				Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
				return false;
			}
			NetworkingClient.State = ClientState.Joining;
			EnqueueForConnection(() => ServerJoinRoom(roomName));
			return true;
		}

		public static bool JoinRandomRoom()
		{
			return JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, null, null);
		}

		public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
		{
			return JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers, MatchmakingMode.FillRoom, null, null);
		}

		public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
		{
			if (OfflineMode)
			{
				if (offlineModeRoom != null)
				{
					Debug.LogError("JoinRandomRoom failed. In offline mode you still have to leave a room to enter another.");
					return false;
				}
				EnterOfflineRoom("offline room", null, true);
				return true;
			}
			if (!CanMatchmake("JoinRandomRoom")) return false;
			TypedLobby lobby = LobbyFor(typedLobby);
			Hashtable expected = CopyTable(expectedCustomRoomProperties);
			NetworkingClient.State = ClientState.Joining;
			EnqueueForConnection(() =>
			{
				List<Room> candidates = InProcessServer.RandomCandidates(lobby, NetworkingClient.CloudRegion, expected, expectedMaxPlayers, sqlLobbyFilter);
				if (candidates.Count == 0)
				{
					NetworkingClient.State = ClientState.ConnectedToMasterServer;
					Callback<IMatchmakingCallbacks>(t => t.OnJoinRandomFailed(ErrorCode.NoRandomMatchFound, "No match found"));
					return;
				}
				Room room;
				switch (matchingType)
				{
					case MatchmakingMode.RandomMatching:
						room = candidates[UnityEngine.Random.Range(0, candidates.Count)];
						break;
					case MatchmakingMode.SerialMatching:
						room = candidates[serialMatchingIndex++ % candidates.Count];
						break;
					default:
						room = candidates[0];
						break;
				}
				EnterRoom(room, false);
			});
			return true;
		}

		public static bool LeaveRoom(bool becomeInactive = true)
		{
			if (OfflineMode)
			{
				if (offlineModeRoom != null) LeftRoomCleanup(offlineModeRoom);
				offlineModeRoom = null;
				NetworkingClient.CurrentRoom = null;
				LocalPlayer.ChangeLocalID(-1);
				LocalPlayer.RoomReference = null;
				Callback<IMatchmakingCallbacks>(t => t.OnLeftRoom());
				Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
				return true;
			}
			Room room = NetworkingClient.CurrentRoom;
			if (room == null || NetworkingClient.State != ClientState.Joined)
			{
				Debug.LogWarning("PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one. State: " + NetworkClientState);
				return false;
			}
			NetworkingClient.State = ClientState.Leaving;
			EnqueueForConnection(() =>
			{
				ServerRemovePlayer(room, LocalPlayer);
				LeftRoomCleanup(room);
				NetworkingClient.CurrentRoom = null;
				LocalPlayer.ChangeLocalID(-1);
				LocalPlayer.RoomReference = null;
				NetworkingClient.Server = ServerConnection.MasterServer;
				NetworkingClient.State = ClientState.ConnectingToMasterServer;
				Callback<IMatchmakingCallbacks>(t => t.OnLeftRoom());
				EnqueueForConnection(() =>
				{
					NetworkingClient.State = ClientState.ConnectedToMasterServer;
					Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
				});
			});
			return true;
		}

		/// <summary>Asks the server for the rooms of a SQL lobby that match the filter; the answer comes as OnRoomListUpdate.</summary>
		public static bool GetCustomRoomList(TypedLobby typedLobby, string sqlLobbyFilter)
		{
			if (OfflineMode || (NetworkingClient.State != ClientState.JoinedLobby && NetworkingClient.State != ClientState.ConnectedToMasterServer))
			{
				Debug.LogError("Must be on Master Server to use GetGameList. State: " + NetworkClientState);
				return false;
			}
			if (typedLobby == null || typedLobby.Type != LobbyType.SqlLobby)
			{
				Debug.LogError("OpGetGameList not sent. LobbyType must be SqlLobby.");
				return false;
			}
			if (string.IsNullOrEmpty(sqlLobbyFilter))
			{
				Debug.LogError("OpGetGameList not sent. sqlLobbyFilter must not be null nor empty.");
				return false;
			}
			EnqueueForConnection(() =>
			{
				List<RoomInfo> list = new List<RoomInfo>();
				foreach (Room room in InProcessServer.InLobby(typedLobby, NetworkingClient.CloudRegion))
				{
					if (!room.IsVisible) continue;
					bool match;
					try
					{
						match = SqlFilter.Matches(room, sqlLobbyFilter);
					}
					catch (FormatException e)
					{
						Debug.LogError("GetGameList failed: " + e.Message);
						return;
					}
					if (match) list.Add(room.ToListing(false));
					if (list.Count >= 100) break;
				}
				Callback<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
			});
			return true;
		}

		public static bool SetMasterClient(Player masterClientPlayer)
		{
			if (!InRoom || OfflineMode)
			{
				Debug.Log("Can not SetMasterClient(). Not in room or in offlineMode.");
				return false;
			}
			return CurrentRoom.SetMasterClient(masterClientPlayer);
		}

		/// <summary>The master client kicks a player: that client disconnects and leaves the room.</summary>
		public static bool CloseConnection(Player kickPlayer)
		{
			if (!IsConnected || CurrentRoom == null) return false;
			if (!LocalPlayer.IsMasterClient)
			{
				Debug.LogError("CloseConnection: Only the masterclient can kick another player.");
				return false;
			}
			if (kickPlayer == null)
			{
				Debug.LogError("CloseConnection: No such player connected!");
				return false;
			}
			if (OfflineMode) return true;
			Room room = CurrentRoom;
			if (kickPlayer.IsLocal)
			{
				BeginDisconnect(DisconnectCause.DisconnectByServerLogic);
				return true;
			}
			UnityStandIn.PhotonSim.Deliver(room, new int[] { kickPlayer.ActorNumber }, new UnityStandIn.PhotonSim.Message
			{
				Kind = UnityStandIn.PhotonSim.MessageKind.Event,
				Code = 203,
				Sender = LocalPlayer.ActorNumber
			});
			EnqueueForConnection(() => ServerRemovePlayer(room, kickPlayer));
			return true;
		}

		public static bool SetPlayerCustomProperties(Hashtable customProperties)
		{
			if (customProperties == null)
			{
				customProperties = new Hashtable();
				foreach (object key in LocalPlayer.CustomProperties.Keys.ToList())
				{
					customProperties[(string)key] = null;
				}
			}
			return LocalPlayer.SetCustomProperties(customProperties);
		}

		#endregion

		#region Server side (in-process)

		private static void ServerCreateRoom(string roomName, RoomOptions options, TypedLobby lobby, string[] expectedUsers)
		{
			string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
			if (InProcessServer.Find(name, NetworkingClient.CloudRegion) != null)
			{
				NetworkingClient.State = ClientState.ConnectedToMasterServer;
				Callback<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."));
				return;
			}
			Room room = new Room(name, options ?? new RoomOptions());
			room.Lobby = lobby ?? TypedLobby.Default;
			room.Region = NetworkingClient.CloudRegion;
			room.ExpectedUsers = expectedUsers;
			InProcessServer.Rooms.Add(room);
			EnterRoom(room, true);
		}

		private static void ServerJoinRoom(string roomName)
		{
			Room room = InProcessServer.Find(roomName, NetworkingClient.CloudRegion);
			short code = 0;
			string message = null;
			if (room == null) { code = ErrorCode.GameDoesNotExist; message = "Game does not exist"; }
			else if (!room.IsOpen) { code = ErrorCode.GameClosed; message = "Game closed"; }
			else if (InProcessServer.IsFull(room)) { code = ErrorCode.GameFull; message = "Game full"; }
			if (message != null)
			{
				NetworkingClient.State = ClientState.ConnectedToMasterServer;
				Callback<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, message));
				return;
			}
			EnterRoom(room, false);
		}

		/// <summary>The local client enters a room of the server: it gets the next actor number.</summary>
		private static void EnterRoom(Room room, bool created)
		{
			Player local = LocalPlayer;
			local.ChangeLocalID(room.NextActorNumber++);
			local.IsInactive = false;
			if (string.IsNullOrEmpty(local.UserId)) local.UserId = Guid.NewGuid().ToString();
			room.StorePlayer(local);
			if (created || room.GetPlayer(room.MasterClientId) == null) room.masterClientId = local.ActorNumber;
			room.LoadBalancingClient = NetworkingClient;
			NetworkingClient.CurrentRoom = room;
			NetworkingClient.Server = ServerConnection.GameServer;
			NetworkingClient.State = ClientState.Joined;
			UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message { Kind = UnityStandIn.PhotonSim.MessageKind.PlayerJoined, Sender = local.ActorNumber });
			NotifyLobby(room);
			if (created) Callback<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
			Callback<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
			// then the room's cache: what remote peers instantiated before this client came
			foreach (UnityStandIn.PhotonSim.Message cached in room.EventCache.ToList())
				if (cached.Arrival != null) EnqueueForConnection(cached.Arrival);
			if (!created && automaticallySyncScene) LoadLevelIfSynced();
		}

		/// <summary>A player leaves a room on the server: the room closes when empty, the master passes on.</summary>
		internal static void ServerRemovePlayer(Room room, Player player)
		{
			if (room == null || room.IsOffline || !room.Players.ContainsKey(player.ActorNumber) || room.Players[player.ActorNumber] != player) return;
			bool wasMaster = room.MasterClientId == player.ActorNumber;
			room.RemovePlayer(player);
			if (room.AutoCleanUp) room.EventCache.RemoveAll(m => m.Sender == player.ActorNumber); // a leaver's cached events go (CleanupCacheOnLeave)
			UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message { Kind = UnityStandIn.PhotonSim.MessageKind.PlayerLeft, Sender = player.ActorNumber });
			if (room.Players.Count == 0)
			{
				InProcessServer.Rooms.Remove(room);
				NotifyLobby(room, true);
				return;
			}
			if (LocalIsIn(room))
			{
				if (room.AutoCleanUp) DestroyPlayerObjects(player.ActorNumber);
				Callback<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(player));
			}
			if (wasMaster) ServerSwitchMaster(room, room.LowestActiveActor());
			NotifyLobby(room);
		}

		internal static void ServerAddPlayer(Room room, Player player)
		{
			room.StorePlayer(player);
			if (room.GetPlayer(room.MasterClientId) == null) room.masterClientId = player.ActorNumber;
			UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message { Kind = UnityStandIn.PhotonSim.MessageKind.PlayerJoined, Sender = player.ActorNumber }, player.ActorNumber);
			UnityStandIn.PhotonSim.DeliverCache(room, player);
			if (LocalIsIn(room)) Callback<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player));
			NotifyLobby(room);
		}

		internal static void ServerSwitchMaster(Room room, int newMasterId)
		{
			if (room.masterClientId == newMasterId) return;
			room.masterClientId = newMasterId;
			UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message { Kind = UnityStandIn.PhotonSim.MessageKind.MasterClientSwitched, Sender = newMasterId });
			if (LocalIsIn(room) && !room.IsOffline)
			{
				Player newMaster = room.GetPlayer(newMasterId);
				Callback<IInRoomCallbacks>(t => t.OnMasterClientSwitched(newMaster));
			}
		}

		internal static bool RequestMasterClient(Room room, Player newMaster)
		{
			if (room.IsOffline || room != NetworkingClient.CurrentRoom) return false;
			if (newMaster == null || room.GetPlayer(newMaster.ActorNumber) != newMaster)
			{
				Debug.LogWarning("SetMasterClient() failed: the player is not in this room: " + newMaster);
				return false;
			}
			int expectedMaster = room.MasterClientId;
			EnqueueForConnection(() =>
			{
				if (room.MasterClientId != expectedMaster || room.GetPlayer(newMaster.ActorNumber) != newMaster) return;
				ServerSwitchMaster(room, newMaster.ActorNumber);
			});
			return true;
		}

		internal static bool SetPlayerProperties(Player player, Hashtable propertiesToSet, Hashtable expectedValues)
		{
			Hashtable custom = StringKeysOnly(propertiesToSet);
			Room room = player.RoomReference;
			if (room == null || room.IsOffline)
			{
				player.InternalCacheProperties(custom);
				if (room != null) Callback<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(player, custom));
				return true;
			}
			if (room != NetworkingClient.CurrentRoom || NetworkingClient.State != ClientState.Joined) return false;
			Hashtable expected = CopyTable(expectedValues);
			EnqueueForConnection(() => ServerSetPlayerProperties(room, player, custom, expected));
			return true;
		}

		internal static void ServerSetPlayerProperties(Room room, Player player, Hashtable props, Hashtable expected)
		{
			if (room.GetPlayer(player.ActorNumber) != player) return;
			if (!ExpectedValuesMatch(player.CustomProperties, expected))
			{
				Debug.LogWarning("SetCustomProperties of " + player + " failed: the expected values did not match.");
				return;
			}
			player.InternalCacheProperties(props);
			UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message { Kind = UnityStandIn.PhotonSim.MessageKind.PlayerProperties, Sender = player.ActorNumber, Content = props });
			if (LocalIsIn(room)) Callback<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(player, props));
		}

		internal static void SendLocalNickName(Player local)
		{
			Room room = local.RoomReference;
			if (room == null || room.IsOffline || room != NetworkingClient.CurrentRoom) return;
			Hashtable props = new Hashtable { { ActorProperties.PlayerName, local.NickName } };
			EnqueueForConnection(() =>
			{
				if (room.GetPlayer(local.ActorNumber) != local) return;
				UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message { Kind = UnityStandIn.PhotonSim.MessageKind.PlayerProperties, Sender = local.ActorNumber, Content = props });
				Callback<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(local, props));
			});
		}

		internal static bool SetRoomProperties(Room room, Hashtable propertiesToSet, Hashtable expectedProperties)
		{
			Hashtable custom = StringKeysOnly(propertiesToSet);
			if (room.IsOffline)
			{
				room.InternalCacheProperties(custom);
				Callback<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(custom));
				return true;
			}
			if (room != NetworkingClient.CurrentRoom || NetworkingClient.State != ClientState.Joined) return false;
			Hashtable expected = CopyTable(expectedProperties);
			EnqueueForConnection(() => ServerSetRoomProperties(room, custom, expected, LocalPlayer.ActorNumber));
			return true;
		}

		internal static void ServerSetRoomProperties(Room room, Hashtable props, Hashtable expected, int sender)
		{
			if (!ExpectedValuesMatch(room.CustomProperties, expected))
			{
				Debug.LogWarning("SetCustomProperties of room '" + room.Name + "' failed: the expected values did not match.");
				return;
			}
			room.InternalCacheProperties(props);
			UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message { Kind = UnityStandIn.PhotonSim.MessageKind.RoomProperties, Sender = sender, Content = props });
			if (LocalIsIn(room))
			{
				Callback<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(props));
				if (props.ContainsKey(CurrentSceneProperty)) LoadLevelIfSynced();
			}
			NotifyLobby(room);
		}

		/// <summary>A well-known room value (open, visible, max players...) changed through a Room setter.</summary>
		internal static void SendRoomStateChange(Room room, Hashtable wellKnown)
		{
			if (room.IsOffline) return;
			if (room != NetworkingClient.CurrentRoom)
			{
				NotifyLobby(room);
				return;
			}
			EnqueueForConnection(() =>
			{
				UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message { Kind = UnityStandIn.PhotonSim.MessageKind.RoomProperties, Sender = LocalPlayer.ActorNumber, Content = wellKnown });
				Callback<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(wellKnown));
				NotifyLobby(room);
			});
		}

		/// <summary>A client waiting in the default lobby gets the changed room in a room list update.</summary>
		internal static void NotifyLobby(Room room, bool removed = false)
		{
			if (OfflineMode || !NetworkingClient.InLobby || NetworkingClient.CurrentLobby.Type != LobbyType.Default) return;
			if (!room.Lobby.SameAs(NetworkingClient.CurrentLobby) || !InProcessServer.RegionMatches(room, NetworkingClient.CloudRegion)) return;
			RoomInfo listing = room.ToListing(removed || !room.IsVisible);
			EnqueueForConnection(() =>
			{
				if (!NetworkingClient.InLobby) return;
				Callback<ILobbyCallbacks>(t => t.OnRoomListUpdate(new List<RoomInfo> { listing }));
			});
		}

		/// <summary>Whether this client is (still) in that room of the server, so it gets the room's events.</summary>
		internal static bool LocalIsIn(Room room)
		{
			return room != null && room == NetworkingClient.CurrentRoom && room.GetPlayer(LocalPlayer.ActorNumber) == LocalPlayer;
		}

		private static bool ExpectedValuesMatch(Hashtable current, Hashtable expected)
		{
			if (expected == null) return true;
			foreach (KeyValuePair<object, object> pair in expected)
			{
				if (!InProcessServer.ValuesEqual(current[pair.Key], pair.Value)) return false;
			}
			return true;
		}

		private static Hashtable StringKeysOnly(Hashtable source)
		{
			Hashtable result = new Hashtable();
			if (source == null) return result;
			foreach (KeyValuePair<object, object> pair in source.ToList())
			{
				if (pair.Key is string) result[pair.Key] = pair.Value;
			}
			return result;
		}

		internal static Hashtable CopyTable(Hashtable source)
		{
			return source == null ? null : (Hashtable)source.Clone();
		}

		#endregion
	}
}
