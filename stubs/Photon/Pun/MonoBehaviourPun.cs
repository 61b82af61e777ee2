// Stand-in for Photon PUN 2 (Photon Unity Networking): MonoBehaviourPun and MonoBehaviourPunCallbacks.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
	/// <summary>A MonoBehaviour with a cached photonView (the PhotonView on this object or a parent).</summary>
	public class MonoBehaviourPun : MonoBehaviour
	{
		[System.NonSerialized] private PhotonView pvCache;

		public PhotonView photonView
		{
			get
			{
				if (pvCache == null) pvCache = PhotonView.Get(this);
				return pvCache;
			}
		}
	}

	/// <summary>
	/// A MonoBehaviourPun that receives every PUN callback while enabled: it registers itself as a
	/// callback target in OnEnable and removes itself in OnDisable.
	/// </summary>
	public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
	{
		public virtual void OnEnable()
		{
			PhotonNetwork.AddCallbackTarget(this);
		}

		public virtual void OnDisable()
		{
			PhotonNetwork.RemoveCallbackTarget(this);
		}

		public virtual void OnConnected() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnMasterClientSwitched(Player newMasterClient) { }
		public virtual void OnCreateRoomFailed(short returnCode, string message) { }
		public virtual void OnJoinRoomFailed(short returnCode, string message) { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnDisconnected(DisconnectCause cause) { }
		public virtual void OnRegionListReceived(RegionHandler regionHandler) { }
		public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
		public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
		public virtual void OnJoinRandomFailed(short returnCode, string message) { }
		public virtual void OnConnectedToMaster() { }
		public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
		public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
		public virtual void OnFriendListUpdate(List<FriendInfo> friendList) { }
		public virtual void OnCustomAuthenticationResponse(Dictionary<string, object> data) { }
		public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
	}
}
