// Stand-in for Steamworks.NET (Steam platform API): SteamUser (the one local signed-in user, auth session tickets).
using System;
using System.Text;

namespace Steamworks
{
	public static class SteamUser
	{
		/// <summary>The local user's id (SteamSim.LocalUserId, from STEAM_STANDIN_ID); Nil while Steam is not initialised.</summary>
		public static CSteamID GetSteamID()
		{
			if (!SteamAPI.Ready)
				return CSteamID.Nil;
			return new CSteamID(SteamState.LocalId);
		}

		/// <summary>
		/// Writes a ticket into pTicket and answers with GetAuthSessionTicketResponse_t on a later
		/// RunCallbacks. The ticket names the local user; the stand-in's Steam web API accepts it
		/// in AuthenticateUserTicket until it is cancelled.
		/// </summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			if (!SteamAPI.Ready || pTicket == null)
				return HAuthTicket.Invalid;

			HAuthTicket handle;
			byte[] ticket;
			lock (SteamState.Sync)
			{
				handle = new HAuthTicket(SteamState.NextTicket++);
				// Layout of the stand-in's ticket: "STST", ticket handle, user id, app id, 8 random bytes.
				ticket = new byte[4 + 4 + 8 + 4 + 8];
				Encoding.ASCII.GetBytes("STST").CopyTo(ticket, 0);
				BitConverter.GetBytes(handle.m_HAuthTicket).CopyTo(ticket, 4);
				BitConverter.GetBytes(SteamState.LocalId).CopyTo(ticket, 8);
				BitConverter.GetBytes(UnityStandIn.SteamSim.AppId).CopyTo(ticket, 16);
				byte[] nonce = new byte[8];
				Random.Shared.NextBytes(nonce);
				nonce.CopyTo(ticket, 20);
			}

			int max = Math.Min(cbMaxTicket, pTicket.Length);
			if (max < ticket.Length)
			{
				SteamCallbackQueue.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = handle, m_eResult = EResult.k_EResultLimitExceeded });
				return handle;
			}

			Array.Copy(ticket, pTicket, ticket.Length);
			pcbTicket = (uint)ticket.Length;
			string hex = Convert.ToHexString(ticket).ToLowerInvariant();
			lock (SteamState.Sync)
			{
				SteamState.TicketsByHandle[handle.m_HAuthTicket] = hex;
				SteamState.TicketOwners[hex] = SteamState.LocalId;
			}
			SteamCallbackQueue.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = handle, m_eResult = EResult.k_EResultOK });
			return handle;
		}

		public static void CancelAuthTicket(HAuthTicket hAuthTicket)
		{
			lock (SteamState.Sync)
			{
				string hex;
				if (SteamState.TicketsByHandle.TryGetValue(hAuthTicket.m_HAuthTicket, out hex))
				{
					SteamState.TicketsByHandle.Remove(hAuthTicket.m_HAuthTicket);
					SteamState.TicketOwners.Remove(hex);
				}
			}
		}
	}
}
