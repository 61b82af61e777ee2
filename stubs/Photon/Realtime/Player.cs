// Stand-in for Photon Realtime (Photon's LoadBalancing API): Player, one actor in a room.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
	/// <summary>
	/// A player (actor) in a room. The local player object lives as long as the client and gets an
	/// actor number when it enters a room (-1 outside rooms); remote players belong to one room.
	/// </summary>
	public class Player
	{
		private int actorNumber = -1;
		private string nickName = string.Empty;

		public readonly bool IsLocal;

		protected internal Room RoomReference { get; set; }

		protected internal Player(string nickName, int actorNumber, bool isLocal)
			: this(nickName, actorNumber, isLocal, null)
		{
		}

		protected internal Player(string nickName, int actorNumber, bool isLocal, Hashtable playerProperties)
		{
			IsLocal = isLocal;
			this.actorNumber = actorNumber;
			this.nickName = nickName ?? string.Empty;
			CustomProperties = new Hashtable();
			InternalCacheProperties(playerProperties);
		}

		public int ActorNumber { get { return actorNumber; } }

		public string NickName
		{
			get { return nickName; }
			set
			{
				if (!string.IsNullOrEmpty(nickName) && nickName.Equals(value)) return;
				nickName = value ?? string.Empty;
				if (IsLocal)
				{
					PhotonNetwork.SendLocalNickName(this);
				}
			}
		}

		public string UserId { get; internal set; }

		public bool IsMasterClient
		{
			get { return RoomReference != null && ActorNumber == RoomReference.MasterClientId; }
		}

		public bool IsInactive { get; protected internal set; }

		public Hashtable CustomProperties { get; set; }

		internal void ChangeLocalID(int newID)
		{
			actorNumber = newID;
		}

		/// <summary>Merges well-known and custom properties into this player's cache; a null value removes a key.</summary>
		internal void InternalCacheProperties(Hashtable properties)
		{
			if (properties == null || properties.Count == 0) return;
			foreach (KeyValuePair<object, object> pair in properties)
			{
				if (pair.Key is byte)
				{
					byte key = (byte)pair.Key;
					if (key == ActorProperties.PlayerName && !IsLocal) nickName = (string)pair.Value;
					else if (key == ActorProperties.UserId) UserId = (string)pair.Value;
					else if (key == ActorProperties.IsInactive) IsInactive = (bool)pair.Value;
					continue;
				}
				if (!(pair.Key is string)) continue;
				if (pair.Value == null) CustomProperties.Remove(pair.Key);
				else CustomProperties[pair.Key] = pair.Value;
			}
		}

		/// <summary>
		/// Updates this player's custom properties. In a room the server applies them and every client
		/// (this one too) gets OnPlayerPropertiesUpdate; outside rooms and offline they apply at once.
		/// </summary>
		public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
		{
			if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
			return PhotonNetwork.SetPlayerProperties(this, propertiesToSet, expectedValues);
		}

		public override bool Equals(object p)
		{
			Player pp = p as Player;
			return pp != null && GetHashCode() == pp.GetHashCode();
		}

		public override int GetHashCode()
		{
			return ActorNumber;
		}

		public override string ToString()
		{
			return string.Format("#{0:00} '{1}'{2}", ActorNumber, NickName, IsInactive ? " (inactive)" : "");
		}
	}
}
