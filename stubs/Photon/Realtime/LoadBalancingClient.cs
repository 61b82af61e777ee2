// Stand-in for Photon Realtime (Photon's LoadBalancing API): LoadBalancingClient and LoadBalancingPeer (client state).
using System;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	/// <summary>
	/// This stub's body is empty, while Photon's LoadBalancingPeer adds the operation calls such as
	/// OpJoinRoom and OpCreateRoom.
	/// </summary>
	public class LoadBalancingPeer : PhotonPeer
	{
	}

	/// <summary>
	/// The client's state: connection state, server, region, local player and current room. PUN's
	/// PhotonNetwork drives it; the in-process server answers its operations.
	/// </summary>
	public class LoadBalancingClient
	{
		private ClientState state = ClientState.PeerCreated;

		public LoadBalancingPeer LoadBalancingPeer { get; private set; } = new LoadBalancingPeer();
		public string AppId { get; set; }
		public string AppVersion { get; set; }
		public AuthenticationValues AuthValues { get; set; }
		public ServerConnection Server { get; internal set; }
		public string CurrentServerAddress { get; internal set; }
		public string CloudRegion { get; internal set; }
		public RegionHandler RegionHandler { get; internal set; }
		public DisconnectCause DisconnectedCause { get; internal set; }
		public Player LocalPlayer { get; internal set; }
		public Room CurrentRoom { get; internal set; }
		public TypedLobby CurrentLobby { get; internal set; } = TypedLobby.Default;
		public bool InLobby { get { return State == ClientState.JoinedLobby; } }

		public event Action<ClientState, ClientState> StateChanged;
		public event Action<EventData> EventReceived;

		public LoadBalancingClient()
		{
			LocalPlayer = new Player(string.Empty, -1, true);
		}

		public ClientState State
		{
			get { return state; }
			set
			{
				if (state == value) return;
				ClientState previous = state;
				state = value;
				// The peer state is set here from the client state, while in Photon it follows the
				// socket connection.
				if (value == ClientState.Disconnected || value == ClientState.PeerCreated) LoadBalancingPeer.PeerState = PeerStateValue.Disconnected;
				else if (value == ClientState.Disconnecting) LoadBalancingPeer.PeerState = PeerStateValue.Disconnecting;
				else LoadBalancingPeer.PeerState = PeerStateValue.Connected;
				if (StateChanged != null) StateChanged(previous, value);
			}
		}

		public string NickName
		{
			get { return LocalPlayer.NickName; }
			set { LocalPlayer.NickName = value; }
		}

		public bool IsConnected
		{
			get { return state != ClientState.PeerCreated && state != ClientState.Disconnected; }
		}

		public bool IsConnectedAndReady
		{
			get
			{
				switch (state)
				{
					case ClientState.PeerCreated:
					case ClientState.Disconnected:
					case ClientState.Disconnecting:
					case ClientState.DisconnectingFromGameServer:
					case ClientState.DisconnectingFromMasterServer:
					case ClientState.DisconnectingFromNameServer:
					case ClientState.Authenticating:
					case ClientState.ConnectingToGameServer:
					case ClientState.ConnectingToMasterServer:
					case ClientState.ConnectingToNameServer:
					case ClientState.Joining:
					case ClientState.Leaving:
						return false;
				}
				return true;
			}
		}

		internal void RaiseEventReceived(EventData eventData)
		{
			if (EventReceived != null) EventReceived(eventData);
		}
	}
}
