// Stand-in for Photon PUN 2 (Photon Unity Networking): PunRPC, RpcTarget, PhotonStream, PhotonMessageInfo, IPunObservable.
using System;
using System.Collections.Generic;
using Photon.Realtime;

namespace Photon.Pun
{
	/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class PunRPC : Attribute
	{
	}

	public enum RpcTarget
	{
		All,
		Others,
		MasterClient,
		AllBuffered,
		OthersBuffered,
		AllViaServer,
		AllBufferedViaServer
	}

	public enum ViewSynchronization
	{
		Off,
		ReliableDeltaCompressed,
		Unreliable,
		UnreliableOnChange
	}

	public interface IPunObservable
	{
		void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
	}

	public interface IPunInstantiateMagicCallback
	{
		void OnPhotonInstantiate(PhotonMessageInfo info);
	}

	/// <summary>Who sent a message, when, and through which view.</summary>
	public struct PhotonMessageInfo
	{
		private readonly int timeInt;
		public readonly Player Sender;
		public readonly PhotonView photonView;

		public PhotonMessageInfo(Player player, int timestamp, PhotonView view)
		{
			Sender = player;
			timeInt = timestamp;
			photonView = view;
		}

		public double SentServerTime { get { return (uint)timeInt / 1000.0d; } }

		public override string ToString()
		{
			return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", SentServerTime, Sender);
		}
	}

	/// <summary>
	/// The data a view's observed components write (owner) or read (others) in OnPhotonSerializeView:
	/// an ordered list of values.
	/// </summary>
	public class PhotonStream
	{
		private List<object> writeData;
		private object[] readData;
		private int currentItem;

		public bool IsWriting { get; private set; }
		public bool IsReading { get { return !IsWriting; } }

		public PhotonStream(bool write, object[] incomingData)
		{
			IsWriting = write;
			if (!write && incomingData != null) readData = incomingData;
		}

		public int Count { get { return IsWriting ? (writeData == null ? 0 : writeData.Count) : (readData == null ? 0 : readData.Length); } }

		public object ReceiveNext()
		{
			if (IsWriting)
			{
				UnityEngine.Debug.LogError("Error: you cannot read this stream that you are writing!");
				return null;
			}
			object obj = readData[currentItem];
			currentItem++;
			return obj;
		}

		public void SendNext(object obj)
		{
			if (!IsWriting)
			{
				UnityEngine.Debug.LogError("Error: you cannot write/send to this stream that you are reading!");
				return;
			}
			if (writeData == null) writeData = new List<object>();
			writeData.Add(obj);
		}

		public object[] ToArray()
		{
			return IsWriting ? (writeData == null ? new object[0] : writeData.ToArray()) : readData;
		}
	}
}
