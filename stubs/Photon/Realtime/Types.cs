// Stand-in for Photon Realtime (Photon's LoadBalancing API): enums, options and small value types.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	public enum ClientState
	{
		PeerCreated,
		Authenticating,
		Authenticated,
		JoiningLobby,
		JoinedLobby,
		DisconnectingFromMasterServer,
		ConnectingToGameServer,
		ConnectedToGameServer,
		Joining,
		Joined,
		Leaving,
		DisconnectingFromGameServer,
		ConnectingToMasterServer,
		Disconnecting,
		Disconnected,
		ConnectedToMasterServer,
		ConnectingToNameServer,
		ConnectedToNameServer,
		DisconnectingFromNameServer,
		ConnectWithFallbackProtocol
	}

	public enum DisconnectCause
	{
		None,
		ExceptionOnConnect,
		DnsExceptionOnConnect,
		ServerAddressInvalid,
		Exception,
		ServerTimeout,
		ClientTimeout,
		DisconnectByServerLogic,
		DisconnectByServerReasonUnknown,
		InvalidAuthentication,
		CustomAuthenticationFailed,
		AuthenticationTicketExpired,
		MaxCcuReached,
		InvalidRegion,
		OperationNotAllowedInCurrentState,
		DisconnectByClientLogic,
		DisconnectByOperationLimit,
		DisconnectByDisconnectMessage,
		ApplicationQuit
	}

	public enum ServerConnection
	{
		MasterServer,
		GameServer,
		NameServer
	}

	public enum LobbyType : byte
	{
		Default = 0,
		SqlLobby = 2
	}

	public enum MatchmakingMode : byte
	{
		FillRoom = 0,
		SerialMatching = 1,
		RandomMatching = 2
	}

	/// <summary>
	/// Others (0), Photon's default receiver group, is not defined here, so a RaiseEventOptions
	/// left at its default holds an unnamed 0 in Receivers. In Photon that value sends the event to
	/// every other player.
	/// </summary>
	public enum ReceiverGroup : byte
	{
		All = 1,
		MasterClient = 2
	}

	/// <summary>
	/// DoNotCache (0) and the merge, replace and remove options are not defined here, so a default
	/// CachingOption is an unnamed 0. Photon names that value DoNotCache.
	/// </summary>
	public enum EventCaching : byte
	{
		AddToRoomCache = 4,
		AddToRoomCacheGlobal = 5
	}

	public enum CustomAuthenticationType : byte
	{
		None = byte.MaxValue
	}

	/// <summary>The server's operation return codes that the stand-in's server answers with.</summary>
	public static class ErrorCode
	{
		public const int NoRandomMatchFound = 32760;
		public const int GameIdAlreadyExists = 32766;
		public const int GameFull = 32765;
		public const int GameClosed = 32764;
		public const int GameDoesNotExist = 32758;
	}

	/// <summary>Well-known room property keys (bytes) as Photon sends them.</summary>
	public static class GamePropertyKey
	{
		public const byte MaxPlayers = 255;
		public const byte IsVisible = 254;
		public const byte IsOpen = 253;
		public const byte PlayerCount = 252;
		public const byte Removed = 251;
		public const byte PropsListedInLobby = 250;
		public const byte CleanupCacheOnLeave = 249;
		public const byte MasterClientId = 248;
	}

	/// <summary>Well-known player property keys.</summary>
	public static class ActorProperties
	{
		public const byte PlayerName = 255;
		public const byte IsInactive = 254;
		public const byte UserId = 253;
	}

	/// <summary>A lobby: name and type. Rooms are listed in the lobby they were created in.</summary>
	public class TypedLobby
	{
		public static readonly TypedLobby Default = new TypedLobby();

		public string Name;
		public LobbyType Type;

		public TypedLobby() { Name = string.Empty; Type = LobbyType.Default; }

		public TypedLobby(string name, LobbyType type)
		{
			Name = name;
			Type = type;
		}

		public bool IsDefault { get { return string.IsNullOrEmpty(Name); } }

		internal bool SameAs(TypedLobby other)
		{
			if (other == null) return IsDefault;
			if (IsDefault && other.IsDefault) return true;
			return Name == other.Name && Type == other.Type;
		}

		public override string ToString()
		{
			return string.Format("lobby '{0}'[{1}]", Name, Type);
		}
	}

	/// <summary>Options for a new room.</summary>
	public class RoomOptions
	{
		public bool IsVisible { get; set; } = true;
		public bool IsOpen { get; set; } = true;
		public byte MaxPlayers;
		public int PlayerTtl;
		public int EmptyRoomTtl;
		public bool CleanupCacheOnLeave { get; set; } = true;
		public Hashtable CustomRoomProperties;
		public string[] CustomRoomPropertiesForLobby = new string[0];
		public string[] Plugins;
	}

	/// <summary>Who receives a raised event, and how the server caches it.</summary>
	public class RaiseEventOptions
	{
		public static readonly RaiseEventOptions Default = new RaiseEventOptions();

		public EventCaching CachingOption;
		public int[] TargetActors;
		public ReceiverGroup Receivers;
	}

	/// <summary>Values the client authenticates with (user id, auth type, data).</summary>
	public class AuthenticationValues
	{
		public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
		public string UserId { get; set; }

		public AuthenticationValues() { }

		public AuthenticationValues(string userId)
		{
			UserId = userId;
		}

		public override string ToString()
		{
			return string.Format("AuthenticationValues Type: {0} UserId: {1}", AuthType, UserId);
		}
	}

	/// <summary>Connection settings (the AppSettings block of PhotonServerSettings).</summary>
	[System.Serializable]
	public class AppSettings
	{
		public string AppIdRealtime;
		public string AppVersion;
		public bool UseNameServer = true;
		public string FixedRegion;
		public string Server;
		public int Port;
		public ConnectionProtocol Protocol = ConnectionProtocol.Udp;

		public bool IsMasterServerAddress { get { return !UseNameServer; } }

		public override string ToString()
		{
			return string.Format("AppSettings [{0}] {1}{2}", AppVersion, UseNameServer ? "NameServer" : "MasterServer " + Server + ":" + Port,
				string.IsNullOrEmpty(FixedRegion) ? "" : " region: " + FixedRegion);
		}
	}

	/// <summary>A friend's online state (answer to a FindFriends request).</summary>
	public class FriendInfo
	{
		public string UserId { get; internal set; }
		public bool IsOnline { get; internal set; }
		public string Room { get; internal set; }
		public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }

		public override string ToString()
		{
			return string.Format("{0}\t is: {1}", UserId, !IsOnline ? "offline" : IsInRoom ? "playing" : "on master");
		}
	}

	/// <summary>One region of the cloud, with the ping measured to it.</summary>
	public class Region
	{
		public string Code { get; private set; }
		public string HostAndPort { get; protected internal set; }
		public int Ping { get; set; }

		public Region(string code, string address)
		{
			Code = code.ToLowerInvariant();
			HostAndPort = address;
		}

		public override string ToString()
		{
			return string.Format("'{0}' \t{1}ms \t{2}", Code, Ping, HostAndPort);
		}
	}

	/// <summary>The regions that the name server offers, and the best (lowest ping) one.</summary>
	public class RegionHandler
	{
		public List<Region> EnabledRegions { get; protected internal set; } = new List<Region>();

		public Region BestRegion
		{
			get
			{
				Region best = null;
				foreach (Region region in EnabledRegions)
				{
					if (best == null || region.Ping < best.Ping) best = region;
				}
				return best;
			}
		}
	}
}
