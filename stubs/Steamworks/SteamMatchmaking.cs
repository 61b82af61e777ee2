// Stand-in for Steamworks.NET (Steam platform API): SteamMatchmaking (lobbies kept in memory: create, data, join, leave, list with filters, owner, invite).

using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	/// <summary>
	/// Lobbies live in this process. Remote lobbies and members exist only where a test adds them
	/// with SteamSim.CreateRemoteLobby / AddRemoteLobbyMember.
	/// </summary>
	public static class SteamMatchmaking
	{
		private const int k_MaxLobbyMembers = 250;
		// Steam returns at most 50 lobbies unless asked otherwise.
		private const int k_MaxLobbyListResults = 50;

		private static bool IsMember(SteamState.Lobby l)
		{
			return l != null && l.Members.Contains(SteamState.LocalId);
		}

		#region create, join, leave

		/// <summary>LobbyCreated_t and then LobbyEnter_t follow (callbacks and call result).</summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			if (!SteamAPI.Ready)
				return SteamAPICall_t.Invalid;
			SteamAPICall_t call = SteamCallbackQueue.NewCall();
			if (cMaxMembers < 1 || cMaxMembers > k_MaxLobbyMembers)
			{
				SteamCallbackQueue.Complete(call, new LobbyCreated_t { m_eResult = EResult.k_EResultInvalidParam }, true);
				return call;
			}
			SteamState.Lobby l;
			lock (SteamState.Sync)
				l = SteamState.NewLobby(SteamState.LocalId, eLobbyType, cMaxMembers);
			SteamCallbackQueue.Complete(call, new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = l.Id }, true);
			SteamCallbackQueue.Post(new LobbyEnter_t
			{
				m_ulSteamIDLobby = l.Id,
				m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess
			});
			return call;
		}

		/// <summary>LobbyEnter_t follows: Success, DoesntExist, NotAllowed (not joinable) or Full.</summary>
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			if (!SteamAPI.Ready)
				return SteamAPICall_t.Invalid;
			SteamAPICall_t call = SteamCallbackQueue.NewCall();
			EChatRoomEnterResponse response;
			lock (SteamState.Sync)
			{
				SteamState.Lobby l = SteamState.GetLobby(steamIDLobby.m_SteamID);
				if (l == null)
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
				else if (IsMember(l))
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
				else if (!l.Joinable)
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
				else if (l.Members.Count >= l.MaxMembers)
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
				else
				{
					l.Members.Add(SteamState.LocalId);
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
				}
			}
			SteamCallbackQueue.Complete(call, new LobbyEnter_t
			{
				m_ulSteamIDLobby = steamIDLobby.m_SteamID,
				m_EChatRoomEnterResponse = (uint)response
			}, true);
			return call;
		}

		/// <summary>Leaves at once; the next member becomes owner, an empty lobby is gone.</summary>
		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			lock (SteamState.Sync)
			{
				SteamState.Lobby l = SteamState.GetLobby(steamIDLobby.m_SteamID);
				if (IsMember(l))
					SteamState.RemoveMember(l, SteamState.LocalId);
			}
		}

		/// <summary>Recorded in SteamSim.LobbyInvitesSent; only members can invite.</summary>
		public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
		{
			if (!SteamAPI.Ready)
				return false;
			lock (SteamState.Sync)
			{
				if (!IsMember(SteamState.GetLobby(steamIDLobby.m_SteamID)) || !steamIDInvitee.IsValid())
					return false;
			}
			UnityStandIn.SteamSim.RecordLobbyInvite(steamIDLobby.m_SteamID, steamIDInvitee.m_SteamID);
			return true;
		}

		#endregion

		#region data

		/// <summary>A lobby's data value, "" when the key or the lobby is unknown.</summary>
		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			if (pchKey == null)
				return string.Empty;
			lock (SteamState.Sync)
			{
				SteamState.Lobby l = SteamState.GetLobby(steamIDLobby.m_SteamID);
				string value;
				if (l != null && l.Data.TryGetValue(pchKey, out value))
					return value ?? string.Empty;
				return string.Empty;
			}
		}

		/// <summary>Owner only; members get LobbyDataUpdate_t when the value changes.</summary>
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			if (!SteamAPI.Ready || string.IsNullOrEmpty(pchKey))
				return false;
			lock (SteamState.Sync)
			{
				SteamState.Lobby l = SteamState.GetLobby(steamIDLobby.m_SteamID);
				if (l == null || l.Owner != SteamState.LocalId)
					return false;
				string old;
				string value = pchValue ?? string.Empty;
				if (l.Data.TryGetValue(pchKey, out old) && old == value)
					return true;
				l.Data[pchKey] = value;
			}
			SteamCallbackQueue.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = 1 });
			return true;
		}

		/// <summary>Refreshes a lobby's data; LobbyDataUpdate_t follows (m_bSuccess 0 when the lobby is gone).</summary>
		public static bool RequestLobbyData(CSteamID steamIDLobby)
		{
			if (!SteamAPI.Ready || !steamIDLobby.IsValid())
				return false;
			bool exists;
			lock (SteamState.Sync)
				exists = SteamState.GetLobby(steamIDLobby.m_SteamID) != null;
			SteamCallbackQueue.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = (byte)(exists ? 1 : 0) });
			return true;
		}

		#endregion

		#region members and settings

		/// <summary>The owner, for members of the lobby (Nil otherwise, as Steam).</summary>
		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			lock (SteamState.Sync)
			{
				SteamState.Lobby l = SteamState.GetLobby(steamIDLobby.m_SteamID);
				return IsMember(l) ? new CSteamID(l.Owner) : CSteamID.Nil;
			}
		}

		/// <summary>Owner only. Only public lobbies are listed by RequestLobbyList.</summary>
		public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
		{
			lock (SteamState.Sync)
			{
				SteamState.Lobby l = SteamState.GetLobby(steamIDLobby.m_SteamID);
				if (l == null || l.Owner != SteamState.LocalId)
					return false;
				l.Type = eLobbyType;
				return true;
			}
		}

		/// <summary>Owner only. A lobby that is not joinable refuses JoinLobby and is not listed.</summary>
		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
		{
			lock (SteamState.Sync)
			{
				SteamState.Lobby l = SteamState.GetLobby(steamIDLobby.m_SteamID);
				if (l == null || l.Owner != SteamState.LocalId)
					return false;
				l.Joinable = bLobbyJoinable;
				return true;
			}
		}

		#endregion

		#region lobby list

		public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
		{
			lock (SteamState.Sync)
				SteamState.PendingFilters.Add(new SteamState.LobbyFilter { Kind = SteamState.FilterKind.String, Key = pchKeyToMatch, StringValue = pchValueToMatch ?? string.Empty, Comparison = eComparisonType });
		}

		public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType)
		{
			lock (SteamState.Sync)
				SteamState.PendingFilters.Add(new SteamState.LobbyFilter { Kind = SteamState.FilterKind.Numerical, Key = pchKeyToMatch, IntValue = nValueToMatch, Comparison = eComparisonType });
		}

		/// <summary>Every lobby is in this process, so each distance matches all of them.</summary>
		public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
		{
			lock (SteamState.Sync)
				SteamState.PendingDistance = eLobbyDistanceFilter;
		}

		/// <summary>
		/// Lists the public, joinable, not full lobbies that pass the filters added since the last
		/// request (the filters are then cleared); LobbyMatchList_t follows and GetLobbyByIndex
		/// reads the result.
		/// </summary>
		public static SteamAPICall_t RequestLobbyList()
		{
			if (!SteamAPI.Ready)
				return SteamAPICall_t.Invalid;
			List<ulong> found;
			lock (SteamState.Sync)
			{
				List<SteamState.LobbyFilter> filters = new List<SteamState.LobbyFilter>(SteamState.PendingFilters);
				SteamState.PendingFilters.Clear();
				SteamState.PendingDistance = ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault;

				IEnumerable<SteamState.Lobby> q = SteamState.LobbyOrder
					.Select(id => SteamState.Lobbies[id])
					.Where(l => l.Type == ELobbyType.k_ELobbyTypePublic && l.Joinable && l.Members.Count > 0 && l.Members.Count < l.MaxMembers)
					.Where(l => filters.All(f => Passes(l, f)));
				found = q.Take(k_MaxLobbyListResults).Select(l => l.Id).ToList();
				SteamState.LastLobbyList = found;
			}
			SteamAPICall_t call = SteamCallbackQueue.NewCall();
			SteamCallbackQueue.Complete(call, new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count }, true);
			return call;
		}

		public static CSteamID GetLobbyByIndex(int iLobby)
		{
			lock (SteamState.Sync)
			{
				if (iLobby < 0 || iLobby >= SteamState.LastLobbyList.Count)
					return CSteamID.Nil;
				return new CSteamID(SteamState.LastLobbyList[iLobby]);
			}
		}

		private static bool Passes(SteamState.Lobby l, SteamState.LobbyFilter f)
		{
			string value;
			switch (f.Kind)
			{
				case SteamState.FilterKind.String:
					if (!l.Data.TryGetValue(f.Key ?? string.Empty, out value))
						value = string.Empty;
					return Compare(string.CompareOrdinal(value, f.StringValue), f.Comparison);
				case SteamState.FilterKind.Numerical:
					int n;
					if (!l.Data.TryGetValue(f.Key ?? string.Empty, out value) || !int.TryParse(value, out n))
						return false;
					return Compare(n.CompareTo(f.IntValue), f.Comparison);
				default:
					return true;
			}
		}

		/// <summary>The lobby's value compared with the value to match (sign of lobby - match).</summary>
		private static bool Compare(int sign, ELobbyComparison c)
		{
			switch (c)
			{
				case ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan: return sign <= 0;
				case ELobbyComparison.k_ELobbyComparisonLessThan: return sign < 0;
				case ELobbyComparison.k_ELobbyComparisonEqual: return sign == 0;
				case ELobbyComparison.k_ELobbyComparisonGreaterThan: return sign > 0;
				case ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan: return sign >= 0;
				case ELobbyComparison.k_ELobbyComparisonNotEqual: return sign != 0;
				default: return false;
			}
		}

		#endregion
	}
}
