// Stand-in for Steamworks.NET (Steam platform API): SteamUserStats (stats, achievements, leaderboards).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private static ulong GameId
		{
			get { return new CGameID(new AppId_t(UnityStandIn.SteamSim.AppId)).m_GameID; }
		}

		#region stats and achievements

		/// <summary>Asks for the local user's stored stats; UserStatsReceived_t follows on a later RunCallbacks.</summary>
		public static bool RequestCurrentStats()
		{
			if (!SteamAPI.Ready)
				return false;
			SteamCallbackQueue.Post(new UserStatsReceived_t
			{
				m_nGameID = GameId,
				m_eResult = EResult.k_EResultOK,
				m_steamIDUser = new CSteamID(SteamState.LocalId)
			});
			return true;
		}

		/// <summary>Stats and achievements can be read and written once the stats have arrived (UserStatsReceived_t delivered).</summary>
		private static bool StatsAvailable
		{
			get { return SteamAPI.Ready && SteamState.StatsReceived; }
		}

		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			if (!StatsAvailable || string.IsNullOrEmpty(pchName))
				return false;
			lock (SteamState.Sync)
			{
				int v;
				if (SteamState.Stats.TryGetValue(pchName, out v))
					pData = v;
				return true;
			}
		}

		/// <summary>Sets the value in memory; StoreStats makes it permanent.</summary>
		public static bool SetStat(string pchName, int nData)
		{
			if (!StatsAvailable || string.IsNullOrEmpty(pchName))
				return false;
			lock (SteamState.Sync)
			{
				SteamState.Stats[pchName] = nData;
				return true;
			}
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			if (!StatsAvailable)
				return false;
			lock (SteamState.Sync)
			{
				if (!SteamState.IsAchievementDefined(pchName))
					return false;
				pbAchieved = SteamState.Achievements.ContainsKey(pchName);
				return true;
			}
		}

		public static bool SetAchievement(string pchName)
		{
			if (!StatsAvailable)
				return false;
			lock (SteamState.Sync)
			{
				if (!SteamState.IsAchievementDefined(pchName))
					return false;
				if (!SteamState.Achievements.ContainsKey(pchName))
				{
					SteamState.Achievements[pchName] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					if (!SteamState.UnlockedSinceStore.Contains(pchName))
						SteamState.UnlockedSinceStore.Add(pchName);
				}
				return true;
			}
		}

		/// <summary>"name", "desc" or "hidden" of an achievement (from the optional app config; the API name and "" otherwise).</summary>
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			if (!SteamAPI.Ready)
				return string.Empty;
			lock (SteamState.Sync)
				return SteamState.AchievementAttribute(pchName, pchKey);
		}

		/// <summary>Shows progress (recorded as UserAchievementStored_t with the progress); false once the achievement is unlocked.</summary>
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			if (!StatsAvailable)
				return false;
			lock (SteamState.Sync)
			{
				if (!SteamState.IsAchievementDefined(pchName) || SteamState.Achievements.ContainsKey(pchName))
					return false;
			}
			SteamCallbackQueue.Post(new UserAchievementStored_t
			{
				m_nGameID = GameId,
				m_bGroupAchievement = false,
				m_rgchAchievementName = pchName,
				m_nCurProgress = nCurProgress,
				m_nMaxProgress = nMaxProgress
			});
			return true;
		}

		/// <summary>Writes the current stats and achievements to the stand-in's file; UserStatsStored_t (and UserAchievementStored_t for each new unlock) follow.</summary>
		public static bool StoreStats()
		{
			if (!StatsAvailable)
				return false;
			List<string> unlocked;
			bool ok;
			lock (SteamState.Sync)
			{
				SteamState.StoreLocalUserStats();
				ok = true;
				unlocked = new List<string>(SteamState.UnlockedSinceStore);
				SteamState.UnlockedSinceStore.Clear();
			}
			SteamCallbackQueue.Post(new UserStatsStored_t { m_nGameID = GameId, m_eResult = ok ? EResult.k_EResultOK : EResult.k_EResultFail });
			foreach (string name in unlocked)
				SteamCallbackQueue.Post(new UserAchievementStored_t { m_nGameID = GameId, m_rgchAchievementName = name });
			return true;
		}

		/// <summary>Resets the stats (and achievements if asked) and stores at once, as Steam does.</summary>
		public static bool ResetAllStats(bool bAchievementsToo)
		{
			if (!StatsAvailable)
				return false;
			lock (SteamState.Sync)
			{
				SteamState.Stats.Clear();
				if (bAchievementsToo)
				{
					SteamState.Achievements.Clear();
					SteamState.UnlockedSinceStore.Clear();
				}
				SteamState.StoreLocalUserStats();
			}
			return true;
		}

		#endregion

		#region leaderboards

		/// <summary>LeaderboardFindResult_t follows (found for every board the app has, see SteamState.FindDefinedBoard).</summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			if (!SteamAPI.Ready)
				return SteamAPICall_t.Invalid;
			SteamAPICall_t call = SteamCallbackQueue.NewCall();
			LeaderboardFindResult_t result;
			lock (SteamState.Sync)
			{
				SteamState.Board b = string.IsNullOrEmpty(pchLeaderboardName) ? null : SteamState.FindDefinedBoard(pchLeaderboardName);
				result = new LeaderboardFindResult_t
				{
					m_hSteamLeaderboard = new SteamLeaderboard_t(b != null ? b.Id : 0),
					m_bLeaderboardFound = (byte)(b != null ? 1 : 0)
				};
			}
			SteamCallbackQueue.Complete(call, result, false);
			return call;
		}

		public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
		{
			if (!SteamAPI.Ready)
				return 0;
			lock (SteamState.Sync)
			{
				SteamState.Board b = SteamState.BoardByHandle(hSteamLeaderboard.m_SteamLeaderboard);
				return b != null ? b.Entries.Count : 0;
			}
		}

		/// <summary>
		/// Global: ranks nRangeStart..nRangeEnd (1-based, inclusive). GlobalAroundUser: the local
		/// user's rank plus the offsets. Friends: the local user and friends (range ignored).
		/// LeaderboardScoresDownloaded_t follows.
		/// </summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			if (!SteamAPI.Ready)
				return SteamAPICall_t.Invalid;
			lock (SteamState.Sync)
			{
				SteamState.Board b = SteamState.BoardByHandle(hSteamLeaderboard.m_SteamLeaderboard);
				if (b == null)
					return SteamAPICall_t.Invalid;
				List<SteamState.Entry> ranked = b.Ranked();
				IEnumerable<SteamState.Entry> picked;
				switch (eLeaderboardDataRequest)
				{
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
						{
							int first = Math.Max(1, nRangeStart);
							int last = Math.Min(ranked.Count, nRangeEnd);
							picked = last >= first ? ranked.GetRange(first - 1, last - first + 1) : new List<SteamState.Entry>();
							break;
						}
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
						{
							int own = b.RankOf(SteamState.LocalId);
							if (own == 0)
							{
								picked = new List<SteamState.Entry>();
								break;
							}
							int first = Math.Max(1, own + nRangeStart);
							int last = Math.Min(ranked.Count, own + nRangeEnd);
							picked = last >= first ? ranked.GetRange(first - 1, last - first + 1) : new List<SteamState.Entry>();
							break;
						}
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
						picked = ranked.Where(e => e.SteamId == SteamState.LocalId || SteamState.FriendOrder.Contains(e.SteamId)).ToList();
						break;
					default:
						picked = new List<SteamState.Entry>();
						break;
				}
				return CompleteDownload(b, picked);
			}
		}

		/// <summary>The rows of the given users that exist (in rank order); LeaderboardScoresDownloaded_t follows.</summary>
		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			if (!SteamAPI.Ready || prgUsers == null)
				return SteamAPICall_t.Invalid;
			lock (SteamState.Sync)
			{
				SteamState.Board b = SteamState.BoardByHandle(hSteamLeaderboard.m_SteamLeaderboard);
				if (b == null)
					return SteamAPICall_t.Invalid;
				HashSet<ulong> wanted = new HashSet<ulong>(prgUsers.Take(Math.Max(0, Math.Min(cUsers, prgUsers.Length))).Select(u => u.m_SteamID));
				return CompleteDownload(b, b.Ranked().Where(e => wanted.Contains(e.SteamId)).ToList());
			}
		}

		private static SteamAPICall_t CompleteDownload(SteamState.Board b, IEnumerable<SteamState.Entry> picked)
		{
			List<SteamState.Entry> list = picked.ToList();
			SteamLeaderboardEntries_t entries = SteamState.StoreDownload(b, list);
			SteamAPICall_t call = SteamCallbackQueue.NewCall();
			SteamCallbackQueue.Complete(call, new LeaderboardScoresDownloaded_t
			{
				m_hSteamLeaderboard = new SteamLeaderboard_t(b.Id),
				m_hSteamLeaderboardEntries = entries,
				m_cEntryCount = list.Count
			}, false);
			return call;
		}

		/// <summary>One row of a download; copies up to cDetailsMax detail ints into pDetails.</summary>
		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			lock (SteamState.Sync)
			{
				List<SteamState.DownloadedEntry> list;
				if (!SteamState.Downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out list) || index < 0 || index >= list.Count)
					return false;
				SteamState.DownloadedEntry e = list[index];
				pLeaderboardEntry = e.Entry;
				if (pDetails != null)
				{
					int n = Math.Min(Math.Min(cDetailsMax, pDetails.Length), e.Details.Length);
					Array.Copy(e.Details, pDetails, Math.Max(0, n));
				}
				return true;
			}
		}

		/// <summary>
		/// KeepBest keeps the better of the old and new score (by the board's sort method);
		/// ForceUpdate always stores. LeaderboardScoreUploaded_t follows with the ranks.
		/// </summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			if (!SteamAPI.Ready)
				return SteamAPICall_t.Invalid;
			LeaderboardScoreUploaded_t result;
			lock (SteamState.Sync)
			{
				SteamState.Board b = SteamState.BoardByHandle(hSteamLeaderboard.m_SteamLeaderboard);
				if (b == null || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodNone)
					return SteamAPICall_t.Invalid;
				int count = pScoreDetails == null ? 0 : Math.Max(0, Math.Min(Math.Min(cScoreDetailsCount, pScoreDetails.Length), 64));
				int[] details = new int[count];
				if (count > 0)
					Array.Copy(pScoreDetails, details, count);
				SteamState.UploadResult r = SteamState.SetScore(b, SteamState.LocalId, nScore, details,
					eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest);
				result = new LeaderboardScoreUploaded_t
				{
					m_bSuccess = 1,
					m_hSteamLeaderboard = hSteamLeaderboard,
					m_nScore = nScore,
					m_bScoreChanged = (byte)(r.Changed ? 1 : 0),
					m_nGlobalRankNew = r.RankNew,
					m_nGlobalRankPrevious = r.RankPrevious
				};
			}
			SteamAPICall_t call = SteamCallbackQueue.NewCall();
			SteamCallbackQueue.Complete(call, result, false);
			return call;
		}

		#endregion
	}
}
