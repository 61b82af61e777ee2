// Stand-in for Steamworks.NET (Steam platform API): the in-process "Steam": local user, known users, stats file, leaderboards, lobbies, tickets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityStandIn;

namespace Steamworks
{
	/// <summary>
	/// Everything the stand-in's Steam knows. One local signed-in user (SteamSim settings); other
	/// users exist only when a test adds them through SteamSim. Stats/achievements as last stored
	/// and the leaderboards live in a plain JSON file under Application.persistentDataPath.
	/// </summary>
	internal static class SteamState
	{
		internal static readonly object Sync = new object();

		#region users

		internal class UserInfo
		{
			public ulong Id;
			public string Name;
			public EPersonaState State = EPersonaState.k_EPersonaStateOnline;
			public bool IsFriend;
		}

		internal static readonly Dictionary<ulong, UserInfo> Users = new Dictionary<ulong, UserInfo>();
		internal static readonly List<ulong> FriendOrder = new List<ulong>();

		internal static ulong LocalId { get { return SteamSim.LocalUserId; } }

		internal static UserInfo GetOrAddUser(ulong id, string name)
		{
			UserInfo u;
			if (!Users.TryGetValue(id, out u))
				Users[id] = u = new UserInfo { Id = id };
			if (!string.IsNullOrEmpty(name))
				u.Name = name;
			return u;
		}

		internal static string NameOf(ulong id)
		{
			if (id == LocalId)
				return SteamSim.LocalPersonaName;
			UserInfo u;
			if (Users.TryGetValue(id, out u) && u.Name != null)
				return u.Name;
			return "[unknown]";
		}

		internal static bool IsKnownUser(ulong id)
		{
			return id == LocalId || Users.ContainsKey(id);
		}

		#endregion

		#region avatars

		private static readonly Dictionary<int, int> s_imageSizes = new Dictionary<int, int>();
		private static readonly Dictionary<(ulong, int), int> s_avatarHandles = new Dictionary<(ulong, int), int>();
		private static int s_nextImage = 1;

		/// <summary>Image handle of a user's avatar of the given edge length; 0 (no avatar) for unknown users.</summary>
		internal static int AvatarHandle(ulong id, int size)
		{
			if (!IsKnownUser(id))
				return 0;
			int h;
			if (!s_avatarHandles.TryGetValue((id, size), out h))
			{
				h = s_nextImage++;
				s_avatarHandles[(id, size)] = h;
				s_imageSizes[h] = size;
			}
			return h;
		}

		internal static bool ImageSize(int handle, out uint w, out uint h)
		{
			int size;
			if (s_imageSizes.TryGetValue(handle, out size))
			{
				w = h = (uint)size;
				return true;
			}
			w = h = 0;
			return false;
		}

		#endregion

		#region auth tickets

		internal static readonly Dictionary<uint, string> TicketsByHandle = new Dictionary<uint, string>();
		internal static readonly Dictionary<string, ulong> TicketOwners = new Dictionary<string, ulong>(StringComparer.OrdinalIgnoreCase);
		internal static uint NextTicket = 1;

		#endregion

		#region stats and achievements

		/// <summary>The local user's (int) stats as currently set.</summary>
		internal static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
		/// <summary>Achievement API name → unlock time (unix seconds); absent = locked.</summary>
		internal static readonly Dictionary<string, uint> Achievements = new Dictionary<string, uint>();
		/// <summary>Unlocked since the last StoreStats (they get a UserAchievementStored_t then).</summary>
		internal static readonly List<string> UnlockedSinceStore = new List<string>();
		internal static bool StatsReceived;

		#endregion

		#region leaderboards

		internal class Entry
		{
			public ulong SteamId;
			public int Score;
			public int[] Details = new int[0];
			public long Seq;
		}

		internal class Board
		{
			public ulong Id;
			public string Name;
			public ELeaderboardSortMethod Sort = ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending;
			public ELeaderboardDisplayType Display = ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric;
			public List<Entry> Entries = new List<Entry>();

			/// <summary>Entries in rank order: by score (sort method), ties to whoever set the score first.</summary>
			public List<Entry> Ranked()
			{
				IOrderedEnumerable<Entry> q = Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
					? Entries.OrderBy(e => e.Score)
					: Entries.OrderByDescending(e => e.Score);
				return q.ThenBy(e => e.Seq).ToList();
			}

			public int RankOf(ulong steamId)
			{
				List<Entry> r = Ranked();
				for (int i = 0; i < r.Count; i++)
					if (r[i].SteamId == steamId)
						return i + 1;
				return 0;
			}

			public bool IsBetter(int score, int than)
			{
				return Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? score < than : score > than;
			}
		}

		internal struct UploadResult
		{
			public bool Changed;
			public int RankPrevious;
			public int RankNew;
		}

		internal static readonly Dictionary<ulong, Board> Boards = new Dictionary<ulong, Board>();
		internal static ulong NextBoardId = 1001;
		internal static long NextSeq = 1;

		internal static Board FindBoard(string name)
		{
			foreach (Board b in Boards.Values)
				if (b.Name == name)
					return b;
			return null;
		}

		internal static Board BoardByHandle(ulong id)
		{
			Board b;
			return Boards.TryGetValue(id, out b) ? b : null;
		}

		internal static Board CreateBoard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display)
		{
			if (sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodNone)
				sort = ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending;
			if (display == ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNone)
				display = ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric;
			Board b = new Board { Id = NextBoardId++, Name = name, Sort = sort, Display = display };
			Boards[b.Id] = b;
			return b;
		}

		/// <summary>
		/// A board the app "has": one the app config lists, or (without an app config listing
		/// leaderboards) any name the game asks for, created Descending/Numeric on first use.
		/// </summary>
		internal static Board FindDefinedBoard(string name)
		{
			Board b = FindBoard(name);
			if (b != null)
				return b;
			// With no listing, any name asked for gets a board here. On Steam a board exists only
			// once it is defined for the app or created through FindOrCreateLeaderboard.
			AppConfigBoard def = AppConfig.Leaderboards?.FirstOrDefault(l => l.name == name);
			if (AppConfig.Leaderboards != null && AppConfig.Leaderboards.Count > 0 && def == null)
				return null;
			b = CreateBoard(name, ParseSort(def?.sortMethod), ParseDisplay(def?.displayType));
			SaveFile();
			return b;
		}

		internal static UploadResult SetScore(Board b, ulong steamId, int score, int[] details, bool keepBest)
		{
			UploadResult r = new UploadResult();
			r.RankPrevious = b.RankOf(steamId);
			Entry e = b.Entries.FirstOrDefault(x => x.SteamId == steamId);
			if (e == null)
			{
				b.Entries.Add(new Entry { SteamId = steamId, Score = score, Details = details ?? new int[0], Seq = NextSeq++ });
				r.Changed = true;
			}
			else if (!keepBest || b.IsBetter(score, e.Score))
			{
				r.Changed = e.Score != score;
				if (e.Score != score)
					e.Seq = NextSeq++;
				e.Score = score;
				e.Details = details ?? new int[0];
			}
			r.RankNew = b.RankOf(steamId);
			SaveFile();
			return r;
		}

		internal class DownloadedEntry
		{
			public LeaderboardEntry_t Entry;
			public int[] Details;
		}

		internal static readonly Dictionary<ulong, List<DownloadedEntry>> Downloads = new Dictionary<ulong, List<DownloadedEntry>>();
		internal static ulong NextDownload = 1;

		internal static SteamLeaderboardEntries_t StoreDownload(Board b, IEnumerable<Entry> entries)
		{
			List<Entry> ranked = b.Ranked();
			List<DownloadedEntry> list = new List<DownloadedEntry>();
			foreach (Entry e in entries)
			{
				list.Add(new DownloadedEntry
				{
					Entry = new LeaderboardEntry_t
					{
						m_steamIDUser = new CSteamID(e.SteamId),
						m_nGlobalRank = ranked.IndexOf(e) + 1,
						m_nScore = e.Score,
						m_cDetails = e.Details.Length
					},
					Details = (int[])e.Details.Clone()
				});
			}
			ulong h = NextDownload++;
			Downloads[h] = list;
			// Steam frees a download after its callback; keep a bounded number around.
			if (Downloads.Count > 256)
				Downloads.Remove(Downloads.Keys.Min());
			return new SteamLeaderboardEntries_t(h);
		}

		internal static ELeaderboardSortMethod ParseSort(string s)
		{
			if (s != null && s.IndexOf("asc", StringComparison.OrdinalIgnoreCase) >= 0)
				return ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
			return ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending;
		}

		internal static ELeaderboardDisplayType ParseDisplay(string s)
		{
			if (s == null)
				return ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric;
			if (s.IndexOf("milli", StringComparison.OrdinalIgnoreCase) >= 0)
				return ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds;
			if (s.IndexOf("sec", StringComparison.OrdinalIgnoreCase) >= 0)
				return ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeSeconds;
			return ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric;
		}

		internal static string SortName(ELeaderboardSortMethod m)
		{
			return m == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? "Ascending" : "Descending";
		}

		internal static string DisplayName(ELeaderboardDisplayType d)
		{
			switch (d)
			{
				case ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeSeconds: return "TimeSeconds";
				case ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds: return "TimeMilliSeconds";
				default: return "Numeric";
			}
		}

		#endregion

		#region lobbies

		internal class Lobby
		{
			public ulong Id;
			public ulong Owner;
			public List<ulong> Members = new List<ulong>();
			public Dictionary<string, string> Data = new Dictionary<string, string>();
			public ELobbyType Type;
			public bool Joinable = true;
			public int MaxMembers;
		}

		internal enum FilterKind { String, Numerical }

		internal class LobbyFilter
		{
			public FilterKind Kind;
			public string Key;
			public string StringValue;
			public int IntValue;
			public ELobbyComparison Comparison;
		}

		internal static readonly Dictionary<ulong, Lobby> Lobbies = new Dictionary<ulong, Lobby>();
		internal static readonly List<ulong> LobbyOrder = new List<ulong>();
		internal static readonly List<LobbyFilter> PendingFilters = new List<LobbyFilter>();
		internal static ELobbyDistanceFilter PendingDistance = ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault;
		internal static List<ulong> LastLobbyList = new List<ulong>();
		// Lobby ids look like Steam's: universe 1, chat account type, lobby instance flag.
		internal static ulong NextLobbyId = 0x0186000000000001UL;

		internal static Lobby GetLobby(ulong id)
		{
			Lobby l;
			return Lobbies.TryGetValue(id, out l) ? l : null;
		}

		internal static Lobby NewLobby(ulong owner, ELobbyType type, int maxMembers)
		{
			Lobby l = new Lobby { Id = NextLobbyId++, Owner = owner, Type = type, MaxMembers = maxMembers };
			l.Members.Add(owner);
			Lobbies[l.Id] = l;
			LobbyOrder.Add(l.Id);
			return l;
		}

		internal static void RemoveMember(Lobby l, ulong member)
		{
			l.Members.Remove(member);
			if (l.Members.Count == 0)
			{
				Lobbies.Remove(l.Id);
				LobbyOrder.Remove(l.Id);
			}
			else if (l.Owner == member)
				l.Owner = l.Members[0];
		}

		#endregion

		#region app config (optional)

		internal class AppConfigAchievement
		{
			public string name { get; set; }
			public string displayName { get; set; }
			public string description { get; set; }
			public bool hidden { get; set; }
		}

		internal class AppConfigBoard
		{
			public string name { get; set; }
			public string sortMethod { get; set; }
			public string displayType { get; set; }
		}

		internal class AppConfigFile
		{
			public List<AppConfigAchievement> achievements { get; set; }
			public List<AppConfigBoard> leaderboards { get; set; }
		}

		internal static class AppConfig
		{
			internal static List<AppConfigAchievement> Achievements;
			internal static List<AppConfigBoard> Leaderboards;
		}

		private static void LoadAppConfig()
		{
			AppConfig.Achievements = null;
			AppConfig.Leaderboards = null;
			string path = SteamSim.AppConfigPath;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return;
			try
			{
				AppConfigFile f = JsonSerializer.Deserialize<AppConfigFile>(File.ReadAllText(path));
				if (f != null)
				{
					AppConfig.Achievements = f.achievements;
					AppConfig.Leaderboards = f.leaderboards;
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("[Steam stand-in] could not read app config " + path + ": " + e.Message);
			}
		}

		/// <summary>An achievement the app defines: one the app config lists, or any name without an app config list.</summary>
		internal static bool IsAchievementDefined(string name)
		{
			if (string.IsNullOrEmpty(name))
				return false;
			// Without a list, every non-empty name counts as defined here. Steam accepts only
			// achievements that are defined for the app.
			if (AppConfig.Achievements == null || AppConfig.Achievements.Count == 0)
				return true;
			return AppConfig.Achievements.Any(a => a.name == name);
		}

		internal static string AchievementAttribute(string name, string key)
		{
			if (!IsAchievementDefined(name) || key == null)
				return string.Empty;
			AppConfigAchievement def = AppConfig.Achievements?.FirstOrDefault(a => a.name == name);
			switch (key)
			{
				case "name": return def?.displayName ?? name;
				case "desc": return def?.description ?? string.Empty;
				case "hidden": return def != null && def.hidden ? "1" : "0";
				default: return string.Empty;
			}
		}

		#endregion

		#region file

		internal class UserFile
		{
			/// <summary>
			/// Int stats only; Steam's float and average-rate stats have no place in this file.
			/// </summary>
			public Dictionary<string, int> intStats { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, uint> achievements { get; set; } = new Dictionary<string, uint>();
		}

		internal class EntryFile
		{
			public ulong steamId { get; set; }
			public string name { get; set; }
			public int score { get; set; }
			public int[] details { get; set; }
			public long seq { get; set; }
		}

		internal class BoardFile
		{
			public ulong id { get; set; }
			public string name { get; set; }
			public string sortMethod { get; set; }
			public string displayType { get; set; }
			public List<EntryFile> entries { get; set; } = new List<EntryFile>();
		}

		internal class DataFile
		{
			public Dictionary<string, UserFile> users { get; set; } = new Dictionary<string, UserFile>();
			public List<BoardFile> leaderboards { get; set; } = new List<BoardFile>();
		}

		private static DataFile s_file = new DataFile();
		private static bool s_loaded;

		internal static string FilePath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, SteamSim.DataFileName); }
		}

		/// <summary>Loads the file into memory the first time anything needs the state (and after each reset).</summary>
		internal static void EnsureLoaded()
		{
			if (s_loaded)
				return;
			s_loaded = true;
			LoadAppConfig();
			s_file = new DataFile();
			try
			{
				string path = FilePath;
				if (File.Exists(path))
					s_file = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(path)) ?? new DataFile();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("[Steam stand-in] could not read " + SteamSim.DataFileName + ": " + e.Message);
				s_file = new DataFile();
			}
			if (s_file.users == null)
				s_file.users = new Dictionary<string, UserFile>();
			if (s_file.leaderboards == null)
				s_file.leaderboards = new List<BoardFile>();

			LoadLocalUserStats();

			Boards.Clear();
			foreach (BoardFile bf in s_file.leaderboards)
			{
				Board b = new Board { Id = bf.id, Name = bf.name, Sort = ParseSort(bf.sortMethod), Display = ParseDisplay(bf.displayType) };
				foreach (EntryFile ef in bf.entries ?? new List<EntryFile>())
				{
					b.Entries.Add(new Entry { SteamId = ef.steamId, Score = ef.score, Details = ef.details ?? new int[0], Seq = ef.seq });
					if (!string.IsNullOrEmpty(ef.name) && ef.steamId != LocalId && !Users.ContainsKey(ef.steamId))
						GetOrAddUser(ef.steamId, ef.name);
					NextSeq = Math.Max(NextSeq, ef.seq + 1);
				}
				Boards[b.Id] = b;
				NextBoardId = Math.Max(NextBoardId, b.Id + 1);
			}
		}

		/// <summary>Memory takes the local user's stats and achievements as last stored.</summary>
		private static void LoadLocalUserStats()
		{
			Stats.Clear();
			Achievements.Clear();
			UnlockedSinceStore.Clear();
			UserFile uf;
			if (s_file.users.TryGetValue(LocalId.ToString(), out uf) && uf != null)
			{
				foreach (KeyValuePair<string, int> kv in uf.intStats ?? new Dictionary<string, int>())
					Stats[kv.Key] = kv.Value;
				foreach (KeyValuePair<string, uint> kv in uf.achievements ?? new Dictionary<string, uint>())
					Achievements[kv.Key] = kv.Value;
			}
		}

		/// <summary>StoreStats: the local user's current stats and achievements become the stored ones.</summary>
		internal static void StoreLocalUserStats()
		{
			UserFile uf = new UserFile();
			foreach (KeyValuePair<string, int> kv in Stats)
				uf.intStats[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, uint> kv in Achievements)
				uf.achievements[kv.Key] = kv.Value;
			s_file.users[LocalId.ToString()] = uf;
			SaveFile();
		}

		/// <summary>Writes the stored stats and the leaderboards.</summary>
		internal static bool SaveFile()
		{
			s_file.leaderboards = Boards.Values.OrderBy(b => b.Id).Select(b => new BoardFile
			{
				id = b.Id,
				name = b.Name,
				sortMethod = SortName(b.Sort),
				displayType = DisplayName(b.Display),
				entries = b.Entries.Select(e => new EntryFile
				{
					steamId = e.SteamId,
					name = e.SteamId == LocalId ? SteamSim.LocalPersonaName : (Users.ContainsKey(e.SteamId) ? Users[e.SteamId].Name : null),
					score = e.Score,
					details = e.Details,
					seq = e.Seq
				}).ToList()
			}).ToList();
			try
			{
				string path = FilePath;
				string dir = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(dir))
					Directory.CreateDirectory(dir);
				string tmp = path + ".tmp";
				File.WriteAllText(tmp, JsonSerializer.Serialize(s_file, new JsonSerializerOptions { WriteIndented = true }));
				File.Move(tmp, path, true);
				return true;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("[Steam stand-in] could not write " + SteamSim.DataFileName + ": " + e.Message);
				return false;
			}
		}

		#endregion

		#region reset

		internal static bool ApiInitialized;

		/// <summary>
		/// Clears the process state (users, lobbies, downloads, tickets, queued callbacks and
		/// pending call results); the file stays and is read again on next use. As with a Steam
		/// client that keeps running, the API stays initialised, stats already received stay
		/// readable (reloaded as stored) and Callback&lt;T&gt; registrations stay with their owners.
		/// </summary>
		internal static void ResetAll()
		{
			lock (Sync)
			{
				Users.Clear();
				FriendOrder.Clear();
				s_imageSizes.Clear();
				s_avatarHandles.Clear();
				s_nextImage = 1;
				TicketsByHandle.Clear();
				TicketOwners.Clear();
				Stats.Clear();
				Achievements.Clear();
				UnlockedSinceStore.Clear();
				Boards.Clear();
				Downloads.Clear();
				Lobbies.Clear();
				LobbyOrder.Clear();
				PendingFilters.Clear();
				PendingDistance = ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault;
				LastLobbyList = new List<ulong>();
				s_loaded = false;
				s_file = new DataFile();
				SteamCallbackQueue.Clear();
			}
		}

		#endregion
	}
}
