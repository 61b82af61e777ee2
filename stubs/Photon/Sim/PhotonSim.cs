// Stand-in for Photon PUN 2 (Photon Unity Networking): PhotonSim, the stand-in-only control of simulated remote peers (tests).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace UnityStandIn
{
	/// <summary>
	/// Remote peers exist only when a test adds them here. A simulated remote client runs no game
	/// code: it is a Player in a room of the in-process server that records what it would receive
	/// (RPCs, events, instantiations, serialized view state...) and can send messages to this client.
	/// Messages from the server reach the local client on the next frame, as network messages do.
	/// </summary>
	public static class PhotonSim
	{
		public enum MessageKind
		{
			Rpc,
			Event,
			Instantiate,
			Destroy,
			Serialize,
			PlayerJoined,
			PlayerLeft,
			PlayerProperties,
			RoomProperties,
			MasterClientSwitched
		}

		/// <summary>One message as a remote peer received it.</summary>
		public class Message
		{
			public MessageKind Kind;
			public int Sender;
			public int ViewID;
			public string Method;
			public byte Code;
			public object[] Args;
			public object Content;
			/// <summary>What this client does when a remote peer's message reaches it (kept in the room's cache for a later join).</summary>
			internal Action Arrival;

			public override string ToString()
			{
				switch (Kind)
				{
					case MessageKind.Rpc: return string.Format("Rpc {0} on view {1} from #{2} ({3} args)", Method, ViewID, Sender, Args == null ? 0 : Args.Length);
					case MessageKind.Event: return string.Format("Event {0} from #{1}: {2}", Code, Sender, Content);
					case MessageKind.Instantiate: return string.Format("Instantiate {0} as view {1} by #{2}", Method, ViewID, Sender);
					default: return string.Format("{0} view {1} from #{2}", Kind, ViewID, Sender);
				}
			}
		}

		/// <summary>Raised when a simulated remote player receives a message (a test can answer it, e.g. with SendRpc).</summary>
		public static event Action<Player, Message> MessageReceived;

		private static readonly Dictionary<Player, List<Message>> inboxes = new Dictionary<Player, List<Message>>(ReferenceEqualityComparer.Instance);

		/// <summary>Forgets every Photon state: connection, rooms, views, callback targets, custom types, remote peers.</summary>
		public static void Reset()
		{
			PhotonNetwork.ResetState();
		}

		internal static void ResetSimState()
		{
			inboxes.Clear();
			MessageReceived = null;
		}

		#region Remote players and rooms

		/// <summary>A remote client that is in no room yet (give it to CreateRemoteRoom or AddRemotePlayer).</summary>
		public static Player CreateRemotePlayer(string nickName, Hashtable customProperties = null, string userId = null)
		{
			Player player = new Player(nickName, -1, false, customProperties);
			player.UserId = userId ?? Guid.NewGuid().ToString();
			return player;
		}

		/// <summary>A remote client joins the room this client is in; OnPlayerEnteredRoom fires on the next frame.</summary>
		public static Player AddRemotePlayer(string nickName, Hashtable customProperties = null)
		{
			return AddRemotePlayer(CreateRemotePlayer(nickName, customProperties), CurrentOnlineRoom());
		}

		/// <summary>A remote client joins a room (the current one when room is null).</summary>
		public static Player AddRemotePlayer(Player player, Room room = null)
		{
			if (player == null || player.IsLocal) throw new ArgumentException("A remote player is needed (see CreateRemotePlayer).");
			if (room == null) room = CurrentOnlineRoom();
			if (!InProcessServer.Rooms.Contains(room)) throw new InvalidOperationException("The room '" + room.Name + "' is not on the server.");
			if (player.RoomReference != null) throw new InvalidOperationException(player + " is already in room '" + player.RoomReference.Name + "'.");
			if (!room.IsOpen || InProcessServer.IsFull(room)) throw new InvalidOperationException("The room '" + room.Name + "' is closed or full.");
			player.ChangeLocalID(room.NextActorNumber++);
			player.RoomReference = room;
			if (room == PhotonNetwork.NetworkingClient.CurrentRoom) PhotonNetwork.Enqueue(() => PhotonNetwork.ServerAddPlayer(room, player));
			else PhotonNetwork.ServerAddPlayer(room, player);
			return player;
		}

		/// <summary>A remote client leaves its room (or becomes inactive); OnPlayerLeftRoom fires on the next frame.</summary>
		public static void RemoveRemotePlayer(Player player, bool becomeInactive = false)
		{
			if (player == null || player.IsLocal) throw new ArgumentException("A remote player is needed.");
			Room room = player.RoomReference;
			if (room == null) return;
			Action leave = () =>
			{
				if (!becomeInactive)
				{
					PhotonNetwork.ServerRemovePlayer(room, player);
					return;
				}
				player.IsInactive = true;
				Deliver(room, null, new Message { Kind = MessageKind.PlayerLeft, Sender = player.ActorNumber });
				if (PhotonNetwork.LocalIsIn(room)) PhotonNetwork.Callback<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(player));
				if (room.MasterClientId == player.ActorNumber) PhotonNetwork.ServerSwitchMaster(room, room.LowestActiveActor());
			};
			if (room == PhotonNetwork.NetworkingClient.CurrentRoom) PhotonNetwork.Enqueue(leave);
			else leave();
		}

		/// <summary>The server makes this player the master client (OnMasterClientSwitched on the next frame).</summary>
		public static void MakeMaster(Player player)
		{
			Room room = player.RoomReference;
			if (room == null || room.GetPlayer(player.ActorNumber) != player) throw new InvalidOperationException(player + " is not in a room.");
			if (room == PhotonNetwork.NetworkingClient.CurrentRoom) PhotonNetwork.Enqueue(() => PhotonNetwork.ServerSwitchMaster(room, player.ActorNumber));
			else PhotonNetwork.ServerSwitchMaster(room, player.ActorNumber);
		}

		/// <summary>
		/// A room that another client created (the owner is its master, actor 1), listed and joinable
		/// like any other. A room without region is reachable from every region.
		/// </summary>
		public static Room CreateRemoteRoom(string name, RoomOptions options, Player owner = null, TypedLobby lobby = null, string region = null)
		{
			if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
			string normalized = InProcessServer.NormalizeRegion(region);
			if (InProcessServer.Find(name, normalized) != null) throw new InvalidOperationException("A game with the specified id already exist: " + name);
			Room room = new Room(name, options ?? new RoomOptions());
			room.Lobby = lobby ?? TypedLobby.Default;
			room.Region = normalized;
			InProcessServer.Rooms.Add(room);
			if (owner == null) owner = CreateRemotePlayer("Host");
			owner.ChangeLocalID(room.NextActorNumber++);
			owner.RoomReference = room;
			room.masterClientId = owner.ActorNumber;
			PhotonNetwork.ServerAddPlayer(room, owner);
			return room;
		}

		/// <summary>Every room on the in-process server.</summary>
		public static IReadOnlyList<Room> Rooms { get { return InProcessServer.Rooms; } }

		private static Room CurrentOnlineRoom()
		{
			Room room = PhotonNetwork.NetworkingClient.CurrentRoom;
			if (room == null || room.IsOffline || PhotonNetwork.OfflineMode) throw new InvalidOperationException("The local client is not in an online room; remote players can't join offline rooms.");
			return room;
		}

		#endregion

		#region Messages from remote peers

		/// <summary>A remote player calls an RPC on a view; it runs here on the next frame (arguments cross the wire).</summary>
		public static void SendRpc(Player from, PhotonView view, string methodName, params object[] args)
		{
			SendRpc(from, view.ViewID, methodName, args);
		}

		/// <summary>An RPC on the view with this id (e.g. one that Instantiate made and that arrives with the same message queue).</summary>
		public static void SendRpc(Player from, int viewId, string methodName, params object[] args)
		{
			object[] wire = (object[])PhotonPeer.WireCopy(args ?? new object[0]);
			int timestamp = PhotonNetwork.ServerTimestamp;
			PhotonNetwork.Enqueue(() =>
			{
				PhotonView target = PhotonNetwork.GetPhotonView(viewId);
				if (target == null) return;
				RpcInvoker.Execute(target, methodName, wire, from, timestamp);
			});
		}

		/// <summary>
		/// A remote player's PhotonNetwork.Instantiate (InstantiateRoomObject when roomObject: master only):
		/// on the next frame this client loads the Resources prefab and makes the object with view ids of
		/// the sender's range, the sender as owner and the instantiation data (OnPhotonInstantiate is
		/// called). A client that joins the room later makes it on joining (the room's cache). Returns the
		/// instantiation's view id, as the sender knows it (for SendRpc).
		/// </summary>
		public static int Instantiate(Player from, string prefabName, Vector3 position, Quaternion rotation, object[] data = null, bool roomObject = false)
		{
			Room room = from.RoomReference;
			if (room == null || from.IsLocal) throw new InvalidOperationException(from + " is not a remote player in a room.");
			if (roomObject && room.MasterClientId != from.ActorNumber) throw new InvalidOperationException("Only the master client instantiates room objects.");
			object[] wire = data == null ? null : (object[])PhotonPeer.WireCopy(data);
			return PhotonNetwork.RemoteInstantiate(room, from, prefabName, position, rotation, wire, roomObject);
		}

		/// <summary>A remote player's PhotonNetwork.Destroy of what it instantiated (by instantiation id); this client destroys its copy on the next frame.</summary>
		public static void Destroy(Player from, int instantiationId)
		{
			Room room = from.RoomReference;
			if (room == null || from.IsLocal) throw new InvalidOperationException(from + " is not a remote player in a room.");
			PhotonNetwork.RemoteDestroy(room, from, instantiationId);
		}

		/// <summary>A remote player raises an event to this client (delivered on the next frame).</summary>
		public static void RaiseEvent(Player from, byte eventCode, object content)
		{
			object wire = PhotonPeer.WireCopy(content);
			PhotonNetwork.Enqueue(() => PhotonNetwork.DeliverEvent(eventCode, wire, from.ActorNumber));
		}

		#endregion

		#region What remote peers received

		public static IReadOnlyList<Message> Received(Player remote)
		{
			List<Message> inbox;
			return inboxes.TryGetValue(remote, out inbox) ? inbox : new List<Message>();
		}

		public static void ClearReceived(Player remote = null)
		{
			if (remote == null) inboxes.Clear();
			else inboxes.Remove(remote);
		}

		/// <summary>The server passes a message to the remote players of a room (all, or only the listed actors).</summary>
		internal static void Deliver(Room room, int[] onlyActors, Message message, int excludeActor = 0, bool cache = false)
		{
			if (room == null || room.IsOffline) return;
			foreach (Player player in room.Players.Values.ToList())
			{
				if (player.IsLocal || player.IsInactive || player.ActorNumber == excludeActor) continue;
				if (onlyActors != null && Array.IndexOf(onlyActors, player.ActorNumber) < 0) continue;
				Inbox(player).Add(message);
				if (MessageReceived != null) MessageReceived(player, message);
			}
			if (cache) room.EventCache.Add(message);
		}

		/// <summary>A player who joins gets the room's cached messages (instantiations, buffered RPCs, cached events).</summary>
		internal static void DeliverCache(Room room, Player newcomer)
		{
			if (newcomer.IsLocal) return;
			Inbox(newcomer).AddRange(room.EventCache);
		}

		internal static void RemoveFromCache(Room room, int instantiationId)
		{
			if (room == null) return;
			room.EventCache.RemoveAll(m => m.ViewID == instantiationId && (m.Kind == MessageKind.Instantiate || m.Kind == MessageKind.Rpc));
		}

		private static List<Message> Inbox(Player player)
		{
			List<Message> inbox;
			if (!inboxes.TryGetValue(player, out inbox))
			{
				inbox = new List<Message>();
				inboxes[player] = inbox;
			}
			return inbox;
		}

		#endregion
	}
}
