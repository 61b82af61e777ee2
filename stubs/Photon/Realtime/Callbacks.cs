// Stand-in for Photon Realtime (Photon's LoadBalancing API): the callback interfaces.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	public interface IConnectionCallbacks
	{
		void OnConnected();
		void OnConnectedToMaster();
		void OnDisconnected(DisconnectCause cause);
		void OnRegionListReceived(RegionHandler regionHandler);
		void OnCustomAuthenticationResponse(Dictionary<string, object> data);
		void OnCustomAuthenticationFailed(string debugMessage);
	}

	/// <summary>
	/// This stub lacks OnLeftLobby and OnLobbyStatisticsUpdate, which Photon's ILobbyCallbacks also
	/// declares.
	/// </summary>
	public interface ILobbyCallbacks
	{
		void OnJoinedLobby();
		void OnRoomListUpdate(List<RoomInfo> roomList);
	}

	public interface IMatchmakingCallbacks
	{
		void OnFriendListUpdate(List<FriendInfo> friendList);
		void OnCreatedRoom();
		void OnCreateRoomFailed(short returnCode, string message);
		void OnJoinedRoom();
		void OnJoinRoomFailed(short returnCode, string message);
		void OnJoinRandomFailed(short returnCode, string message);
		void OnLeftRoom();
	}

	public interface IInRoomCallbacks
	{
		void OnPlayerEnteredRoom(Player newPlayer);
		void OnPlayerLeftRoom(Player otherPlayer);
		void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
		void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
		void OnMasterClientSwitched(Player newMasterClient);
	}

	public interface IOnEventCallback
	{
		void OnEvent(EventData photonEvent);
	}
}
