// Stand-in for Photon Realtime (Photon's LoadBalancing API): RoomInfo (lobby listing) and Room.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
	/// <summary>What a lobby lists about a room: name, counts, state and the lobby-listed properties.</summary>
	public class RoomInfo
	{
		public bool RemovedFromList;

		private Hashtable customProperties = new Hashtable();
		protected byte maxPlayers;
		protected int emptyRoomTtl;
		protected int playerTtl;
		protected bool isOpen = true;
		protected bool isVisible = true;
		protected bool autoCleanUp = true;
		protected string name;
		public int masterClientId;
		protected string[] propertiesListedInLobby;

		public Hashtable CustomProperties { get { return customProperties; } }
		public string Name { get { return name; } }
		public int PlayerCount { get; private set; }
		public byte MaxPlayers { get { return maxPlayers; } }

		protected internal RoomInfo(string roomName, Hashtable roomProperties)
		{
			name = roomName;
			InternalCacheProperties(roomProperties);
		}

		/// <summary>Merges well-known (byte keys) and custom (string keys) properties; a null value removes a key.</summary>
		protected internal virtual void InternalCacheProperties(Hashtable propertiesToCache)
		{
			if (propertiesToCache == null || propertiesToCache.Count == 0) return;
			foreach (KeyValuePair<object, object> pair in propertiesToCache.ToList())
			{
				if (pair.Key is byte)
				{
					switch ((byte)pair.Key)
					{
						// A Removed value of true does not stop the merge here. Photon returns as
						// soon as it reads Removed as true and skips every other property.
						case GamePropertyKey.Removed: RemovedFromList = (bool)pair.Value; break;
						case GamePropertyKey.MaxPlayers: maxPlayers = System.Convert.ToByte(pair.Value); break;
						case GamePropertyKey.IsOpen: isOpen = (bool)pair.Value; break;
						case GamePropertyKey.IsVisible: isVisible = (bool)pair.Value; break;
						case GamePropertyKey.PlayerCount: PlayerCount = System.Convert.ToInt32(pair.Value); break;
						case GamePropertyKey.CleanupCacheOnLeave: autoCleanUp = (bool)pair.Value; break;
						case GamePropertyKey.MasterClientId: masterClientId = (int)pair.Value; break;
						case GamePropertyKey.PropsListedInLobby: propertiesListedInLobby = pair.Value as string[]; break;
					}
					continue;
				}
				if (!(pair.Key is string)) continue;
				if (pair.Value == null) customProperties.Remove(pair.Key);
				else customProperties[pair.Key] = pair.Value;
			}
		}

		public override bool Equals(object other)
		{
			RoomInfo otherRoomInfo = other as RoomInfo;
			return otherRoomInfo != null && Name.Equals(otherRoomInfo.name);
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("Room: '{0}' {1},{2} {4}/{3} players.", name, isVisible ? "visible" : "hidden", isOpen ? "open" : "closed", maxPlayers, PlayerCount);
		}
	}

	/// <summary>
	/// A room in the in-process server. The client that is inside it sees this same object as
	/// PhotonNetwork.CurrentRoom; changes made through the setters reach the server and come back as
	/// callbacks, as they do in Photon.
	/// </summary>
	public class Room : RoomInfo
	{
		private static int s_creationCounter;

		public LoadBalancingClient LoadBalancingClient { get; set; }
		public bool IsOffline { get; private set; }
		public Dictionary<int, Player> Players { get; private set; } = new Dictionary<int, Player>();
		public string[] ExpectedUsers { get; internal set; }
		public string[] Plugins { get; internal set; }

		// server side bookkeeping
		internal TypedLobby Lobby = TypedLobby.Default;
		internal string Region;
		internal int NextActorNumber = 1;
		internal readonly int CreationOrder;
		internal readonly List<UnityStandIn.PhotonSim.Message> EventCache = new List<UnityStandIn.PhotonSim.Message>();

		protected internal Room(string roomName, RoomOptions options, bool isOffline = false) : base(roomName, options != null ? options.CustomRoomProperties : null)
		{
			IsOffline = isOffline;
			CreationOrder = ++s_creationCounter;
			if (options != null)
			{
				isVisible = options.IsVisible;
				isOpen = options.IsOpen;
				maxPlayers = options.MaxPlayers;
				propertiesListedInLobby = options.CustomRoomPropertiesForLobby;
				playerTtl = options.PlayerTtl;
				emptyRoomTtl = options.EmptyRoomTtl;
				autoCleanUp = options.CleanupCacheOnLeave;
				Plugins = options.Plugins;
			}
		}

		public new int PlayerCount { get { return Players == null ? 0 : Players.Count; } }

		public new byte MaxPlayers
		{
			get { return maxPlayers; }
			set
			{
				if (value == maxPlayers) return;
				maxPlayers = value;
				PhotonNetwork.SendRoomStateChange(this, new Hashtable { { GamePropertyKey.MaxPlayers, value } });
			}
		}

		public new bool IsOpen
		{
			get { return isOpen; }
			set
			{
				if (value == isOpen) return;
				isOpen = value;
				PhotonNetwork.SendRoomStateChange(this, new Hashtable { { GamePropertyKey.IsOpen, value } });
			}
		}

		public new bool IsVisible
		{
			get { return isVisible; }
			set
			{
				if (value == isVisible) return;
				isVisible = value;
				PhotonNetwork.SendRoomStateChange(this, new Hashtable { { GamePropertyKey.IsVisible, value } });
			}
		}

		public int MasterClientId { get { return masterClientId; } }
		public string[] PropertiesListedInLobby { get { return propertiesListedInLobby ?? new string[0]; } private set { propertiesListedInLobby = value; } }
		public bool AutoCleanUp { get { return autoCleanUp; } }

		/// <summary>Sets custom room properties; every client in the room gets OnRoomPropertiesUpdate.</summary>
		public virtual bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
		{
			if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
			return PhotonNetwork.SetRoomProperties(this, propertiesToSet, expectedProperties);
		}

		/// <summary>Asks the server to make another player the master client.</summary>
		public bool SetMasterClient(Player masterClientPlayer)
		{
			return PhotonNetwork.RequestMasterClient(this, masterClientPlayer);
		}

		public Player GetPlayer(int id, bool findMaster = false)
		{
			int idToFind = (findMaster && id == 0) ? MasterClientId : id;
			Player result;
			Players.TryGetValue(idToFind, out result);
			return result;
		}

		internal void StorePlayer(Player player)
		{
			Players[player.ActorNumber] = player;
			player.RoomReference = this;
		}

		internal void RemovePlayer(Player player)
		{
			Players.Remove(player.ActorNumber);
			if (!player.IsLocal) player.RoomReference = null;
		}

		/// <summary>The lowest actor number among the active players (Photon's pick for a new master).</summary>
		internal int LowestActiveActor()
		{
			int lowest = 0;
			foreach (Player p in Players.Values)
			{
				if (p.IsInactive) continue;
				if (lowest == 0 || p.ActorNumber < lowest) lowest = p.ActorNumber;
			}
			return lowest;
		}

		/// <summary>What the lobby shows: counts, state and only the lobby-listed custom properties.</summary>
		internal RoomInfo ToListing(bool removed)
		{
			Hashtable listed = new Hashtable();
			listed[GamePropertyKey.MaxPlayers] = maxPlayers;
			listed[GamePropertyKey.IsOpen] = isOpen;
			listed[GamePropertyKey.IsVisible] = isVisible;
			listed[GamePropertyKey.PlayerCount] = PlayerCount;
			listed[GamePropertyKey.Removed] = removed;
			foreach (string key in PropertiesListedInLobby)
			{
				if (CustomProperties.ContainsKey(key)) listed[key] = CustomProperties[key];
			}
			RoomInfo info = new RoomInfo(Name, listed);
			info.masterClientId = masterClientId;
			return info;
		}

		public override string ToString()
		{
			return string.Format("Room: '{0}' {1},{2} {4}/{3} players.", name, isVisible ? "visible" : "hidden", isOpen ? "open" : "closed", maxPlayers, PlayerCount);
		}
	}
}
