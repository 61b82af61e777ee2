// Stand-in for Steamworks.NET (Steam platform API): SteamFriends (persona, friends list, avatars, overlay and invites).
namespace Steamworks
{
	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			if (!SteamAPI.Ready)
				return string.Empty;
			return UnityStandIn.SteamSim.LocalPersonaName;
		}

		/// <summary>The name Steam knows for a user: the local user, friends and users a test added; "[unknown]" otherwise.</summary>
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			if (!SteamAPI.Ready)
				return string.Empty;
			lock (SteamState.Sync)
				return SteamState.NameOf(steamIDFriend.m_SteamID);
		}

		public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
		{
			if (!SteamAPI.Ready)
				return EPersonaState.k_EPersonaStateOffline;
			if (steamIDFriend.m_SteamID == SteamState.LocalId)
				return EPersonaState.k_EPersonaStateOnline;
			lock (SteamState.Sync)
			{
				SteamState.UserInfo u;
				return SteamState.Users.TryGetValue(steamIDFriend.m_SteamID, out u) ? u.State : EPersonaState.k_EPersonaStateOffline;
			}
		}

		/// <summary>Friends are the users added with SteamSim.AddFriend (none by default); every flag set that includes "immediate" counts them.</summary>
		public static int GetFriendCount(EFriendFlags iFriendFlags)
		{
			if (!SteamAPI.Ready || (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) == 0)
				return 0;
			lock (SteamState.Sync)
				return SteamState.FriendOrder.Count;
		}

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
		{
			if (!SteamAPI.Ready || (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) == 0)
				return CSteamID.Nil;
			lock (SteamState.Sync)
			{
				if (iFriend < 0 || iFriend >= SteamState.FriendOrder.Count)
					return CSteamID.Nil;
				return new CSteamID(SteamState.FriendOrder[iFriend]);
			}
		}

		public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
		{
			return Avatar(steamIDFriend, 64);
		}

		public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
		{
			return Avatar(steamIDFriend, 184);
		}

		private static int Avatar(CSteamID id, int size)
		{
			if (!SteamAPI.Ready)
				return 0;
			lock (SteamState.Sync)
				return SteamState.AvatarHandle(id.m_SteamID, size);
		}

		/// <summary>Everything about known users is already at hand, so there is nothing to fetch: false, as Steam answers when no request is needed.</summary>
		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
		{
			return false;
		}

		public static void ActivateGameOverlay(string pchDialog)
		{
			UnityStandIn.SteamSim.RecordOverlay("dialog:" + pchDialog);
		}

		public static void ActivateGameOverlayToWebPage(string pchURL)
		{
			UnityStandIn.SteamSim.RecordOverlay("web:" + pchURL);
		}

		/// <summary>Recorded in SteamSim.GameInvitesSent; true for a friend, false otherwise (as Steam).</summary>
		public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString)
		{
			if (!SteamAPI.Ready)
				return false;
			lock (SteamState.Sync)
			{
				SteamState.UserInfo u;
				if (!SteamState.Users.TryGetValue(steamIDFriend.m_SteamID, out u) || !u.IsFriend)
					return false;
			}
			UnityStandIn.SteamSim.RecordGameInvite(steamIDFriend.m_SteamID, pchConnectString ?? string.Empty);
			return true;
		}
	}
}
