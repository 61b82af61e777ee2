// Stand-in for Steamworks.NET (Steam platform API): SteamSim, the stand-in's own settings and test controls (friends, remote lobbies, invites, leaderboard rows, reset).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Steamworks;

namespace UnityStandIn
{
	/// <summary>
	/// Settings of the Steam stand-in (read from environment variables, changeable by tests) and
	/// the calls a test uses to play the other side: friends, lobbies someone else made, invites,
	/// leaderboard rows of other players. Nothing here exists in Steamworks.NET.
	/// </summary>
	public static class SteamSim
	{
		#region settings

		public const ulong DefaultUserId = 76561190000000001UL;
		public const string DefaultPersonaName = "Player";
		public const uint DefaultAppId = 100000;
		public const string DefaultWebApiHosts = "partner.steam-api.com,api.steampowered.com";

		/// <summary>The local signed-in user's id (STEAM_STANDIN_ID); call Reset after changing it so the user's stored stats load.</summary>
		public static ulong LocalUserId = ReadULong("STEAM_STANDIN_ID", DefaultUserId);

		/// <summary>The local user's persona name (STEAM_STANDIN_NAME).</summary>
		public static string LocalPersonaName = ReadString("STEAM_STANDIN_NAME", DefaultPersonaName);

		/// <summary>The app id SteamUtils.GetAppID reports (STEAM_STANDIN_APPID).</summary>
		public static uint AppId = (uint)ReadULong("STEAM_STANDIN_APPID", DefaultAppId);

		/// <summary>Whether a Steam client "runs": SteamAPI.Init fails when off (STEAM_STANDIN_OFFLINE=1).</summary>
		public static bool ClientRunning = !ReadBool("STEAM_STANDIN_OFFLINE");

		/// <summary>Hosts answered in-process as the Steam web API (STEAM_STANDIN_WEB_HOSTS, comma separated).</summary>
		public static string[] WebApiHosts = ReadString("STEAM_STANDIN_WEB_HOSTS", DefaultWebApiHosts)
			.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);

		/// <summary>
		/// Optional app config JSON (STEAM_STANDIN_APPCONFIG):
		/// {"achievements":[{"name","displayName","description","hidden"}],"leaderboards":[{"name","sortMethod","displayType"}]}.
		/// Without it every achievement and leaderboard name the game asks for exists.
		/// </summary>
		public static string AppConfigPath = ReadString("STEAM_STANDIN_APPCONFIG", null);

		/// <summary>The file under Application.persistentDataPath that keeps stored stats, achievements and leaderboards.</summary>
		public static string DataFileName = "steam_standin_stats.json";

		private static string ReadString(string name, string def)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? def : v;
		}

		private static ulong ReadULong(string name, ulong def)
		{
			ulong v;
			return ulong.TryParse(Environment.GetEnvironmentVariable(name), out v) && v != 0 ? v : def;
		}

		private static bool ReadBool(string name)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(v, "yes", StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region records

		/// <summary>Overlay requests in order ("dialog:Achievements", "web:https://...", "invite:lobbyId").</summary>
		public static readonly List<string> OverlayRequests = new List<string>();

		/// <summary>SteamFriends.InviteUserToGame calls: (friend id, connect string).</summary>
		public static readonly List<KeyValuePair<ulong, string>> GameInvitesSent = new List<KeyValuePair<ulong, string>>();

		/// <summary>SteamMatchmaking.InviteUserToLobby calls: (lobby id, invitee id).</summary>
		public static readonly List<KeyValuePair<ulong, ulong>> LobbyInvitesSent = new List<KeyValuePair<ulong, ulong>>();

		internal static void RecordOverlay(string what)
		{
			lock (SteamState.Sync)
				OverlayRequests.Add(what);
		}

		internal static void RecordGameInvite(ulong friend, string connect)
		{
			lock (SteamState.Sync)
				GameInvitesSent.Add(new KeyValuePair<ulong, string>(friend, connect));
		}

		internal static void RecordLobbyInvite(ulong lobby, ulong invitee)
		{
			lock (SteamState.Sync)
				LobbyInvitesSent.Add(new KeyValuePair<ulong, ulong>(lobby, invitee));
		}

		#endregion

		#region users

		/// <summary>Adds a friend (listed by SteamFriends.GetFriendCount/GetFriendByIndex).</summary>
		public static void AddFriend(ulong id, string name, EPersonaState state = EPersonaState.k_EPersonaStateOnline)
		{
			lock (SteamState.Sync)
			{
				SteamState.UserInfo u = SteamState.GetOrAddUser(id, name);
				u.State = state;
				u.IsFriend = true;
				if (!SteamState.FriendOrder.Contains(id))
					SteamState.FriendOrder.Add(id);
			}
		}

		#endregion

		#region lobbies

		/// <summary>A lobby made by another user (owner and first member), with its data. Returns the lobby id.</summary>
		public static ulong CreateRemoteLobby(ulong ownerId, string ownerName, IDictionary<string, string> data, ELobbyType type = ELobbyType.k_ELobbyTypePublic, int maxMembers = 6)
		{
			lock (SteamState.Sync)
			{
				SteamState.GetOrAddUser(ownerId, ownerName);
				SteamState.Lobby l = SteamState.NewLobby(ownerId, type, maxMembers);
				if (data != null)
					foreach (KeyValuePair<string, string> kv in data)
						l.Data[kv.Key] = kv.Value ?? string.Empty;
				return l.Id;
			}
		}

		/// <summary>The lobby's members (empty when it does not exist).</summary>
		public static ulong[] GetLobbyMembers(ulong lobbyId)
		{
			lock (SteamState.Sync)
			{
				SteamState.Lobby l = SteamState.GetLobby(lobbyId);
				return l == null ? new ulong[0] : l.Members.ToArray();
			}
		}

		/// <summary>The local user accepts an invite to a lobby (through the Steam overlay): GameLobbyJoinRequested_t follows.</summary>
		public static void PostInvite(ulong lobbyId, ulong fromFriendId = 0)
		{
			if (fromFriendId == 0)
				lock (SteamState.Sync)
				{
					SteamState.Lobby l = SteamState.GetLobby(lobbyId);
					if (l != null)
						fromFriendId = l.Owner;
				}
			SteamCallbackQueue.Post(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobbyId), m_steamIDFriend = new CSteamID(fromFriendId) });
		}

		#endregion

		#region leaderboards

		/// <summary>Sets another player's row on a leaderboard (created Descending/Numeric if missing), kept like any other row.</summary>
		public static void AddLeaderboardEntry(string boardName, ulong steamId, string name, int score, params int[] details)
		{
			lock (SteamState.Sync)
			{
				SteamState.EnsureLoaded();
				if (!string.IsNullOrEmpty(name))
					SteamState.GetOrAddUser(steamId, name);
				SteamState.Board b = SteamState.FindBoard(boardName) ?? SteamState.CreateBoard(boardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
				SteamState.SetScore(b, steamId, score, details, false);
			}
		}

		/// <summary>A player's score on a board, or null when there is no row.</summary>
		public static int? GetLeaderboardScore(string boardName, ulong steamId)
		{
			lock (SteamState.Sync)
			{
				SteamState.EnsureLoaded();
				SteamState.Board b = SteamState.FindBoard(boardName);
				if (b == null)
					return null;
				foreach (SteamState.Entry e in b.Entries)
					if (e.SteamId == steamId)
						return e.Score;
				return null;
			}
		}

		#endregion

		#region reset

		/// <summary>
		/// Clears friends, users, lobbies, downloads, tickets, records and queued callbacks. The
		/// stored file stays; stats, achievements and leaderboards are read from it again.
		/// Also runs on UnityStandIn.Engine.OnReset.
		/// </summary>
		public static void Reset()
		{
			SteamState.ResetAll();
			lock (SteamState.Sync)
			{
				OverlayRequests.Clear();
				GameInvitesSent.Clear();
				LobbyInvitesSent.Clear();
			}
			SteamWebApiStandIn.Register();
		}

		#endregion
	}

	/// <summary>Hooks the Steam stand-in to the engine when the stand-in assembly loads.</summary>
	internal static class SteamStandInModule
	{
#pragma warning disable CA2255 // the stand-in library hooks itself up when it loads
		[ModuleInitializer]
		internal static void Init()
		{
			try
			{
				Engine.OnReset += SteamSim.Reset;
				Engine.OnReset += SteamManager.OnEngineReset;
				Engine.OnPreUpdate += SteamManager.RestoreAfterReset;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[Steam stand-in] could not hook Engine.OnReset: " + e.Message);
			}
			SteamWebApiStandIn.Register();
		}
#pragma warning restore CA2255
	}
}
