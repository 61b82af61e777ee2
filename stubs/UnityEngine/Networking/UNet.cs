// Stand-in for UnityEngine.Networking (Unity's legacy UNet high-level API): identities, behaviours, messages, reader/writer, sync lists, discovery and manager holders for a single process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkSettingsAttribute : Attribute
	{
		public int channel = 0;
		public float sendInterval = 0.1f;
	}

	[Serializable]
	public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
	{
		public NetworkInstanceId(uint value) { Value = value; }
		public uint Value { get; }
		public bool Equals(NetworkInstanceId other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is NetworkInstanceId && Equals((NetworkInstanceId)obj); }
		public override int GetHashCode() { return (int)Value; }
		public override string ToString() { return Value.ToString(); }
	}

	/// <summary>
	/// One process is server and client at once: an active identity is server, client and has authority.
	/// The net id is the object's instance id.
	/// </summary>
	[DisallowMultipleComponent]
	public sealed class NetworkIdentity : MonoBehaviour
	{
		public bool serverOnly;

		public bool isServer { get { return isActiveAndEnabled; } }
		public bool isClient { get { return isActiveAndEnabled && !serverOnly; } }
		/// <summary>
		/// Known at once here. In UNet, netId stays 0 until the server spawns the object.
		/// </summary>
		public NetworkInstanceId netId { get { return new NetworkInstanceId((uint)gameObject.GetInstanceID()); } }
	}

	public class NetworkBehaviour : MonoBehaviour
	{
		public bool isServer { get { return isActiveAndEnabled; } }
		public bool isClient { get { return isActiveAndEnabled; } }
		public NetworkInstanceId netId { get { return new NetworkInstanceId((uint)gameObject.GetInstanceID()); } }
	}

	/// <summary>A binary message writer (strings and integers as in UNet: packed, little-endian).</summary>
	public class NetworkWriter
	{
		readonly MemoryStream m_Stream = new MemoryStream();
		readonly BinaryWriter m_Writer;

		public NetworkWriter() { m_Writer = new BinaryWriter(m_Stream, new UTF8Encoding(false)); }

		public void WritePackedUInt32(uint value)
		{
			// Seven bits per byte, low bits first, with the high bit set while more follow: 300
			// gives 0xAC 0x02. UNet's packed form writes values up to 240 as one byte, so these
			// bytes differ from UNet's.
			while (value >= 0x80)
			{
				m_Writer.Write((byte)(value | 0x80));
				value >>= 7;
			}
			m_Writer.Write((byte)value);
		}

		public void Write(string value)
		{
			if (value == null) { m_Writer.Write((ushort)0); return; }
			byte[] b = Encoding.UTF8.GetBytes(value);
			if (b.Length >= 32768) throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
			m_Writer.Write((ushort)b.Length);
			m_Writer.Write(b);
		}

		public void Write(bool value) { m_Writer.Write(value); }

		/// <summary>A GameObject travels as its instance id (one process: the reader finds the same object).</summary>
		public void Write(GameObject value)
		{
			// Any GameObject goes out as its instance id. UNet writes the netId of its
			// NetworkIdentity instead, or 0 with a warning when it has none.
			if (value == null) { WritePackedUInt32(0); return; }
			uint id = (uint)value.GetInstanceID();
			NetworkReader.Remember(id, value);
			WritePackedUInt32(id);
		}
	}

	public class NetworkReader
	{
		static readonly Dictionary<uint, WeakReference<GameObject>> s_Objects = new Dictionary<uint, WeakReference<GameObject>>();
		readonly BinaryReader m_Reader;
		readonly MemoryStream m_Stream;

		internal static void Remember(uint id, GameObject go)
		{
			lock (s_Objects) s_Objects[id] = new WeakReference<GameObject>(go);
		}

		public NetworkReader() : this(new byte[0]) { }

		public NetworkReader(byte[] buffer)
		{
			m_Stream = new MemoryStream(buffer ?? new byte[0], false);
			m_Reader = new BinaryReader(m_Stream, new UTF8Encoding(false));
		}

		public uint ReadPackedUInt32()
		{
			uint result = 0;
			int shift = 0;
			while (true)
			{
				byte b = m_Reader.ReadByte();
				result |= (uint)(b & 0x7F) << shift;
				if ((b & 0x80) == 0) return result;
				shift += 7;
				if (shift > 28) throw new IndexOutOfRangeException("ReadPackedUInt32() failure");
			}
		}

		public string ReadString()
		{
			ushort n = m_Reader.ReadUInt16();
			if (n == 0) return "";
			return Encoding.UTF8.GetString(m_Reader.ReadBytes(n));
		}

		public bool ReadBoolean() { return m_Reader.ReadBoolean(); }

		public GameObject ReadGameObject()
		{
			uint id = ReadPackedUInt32();
			if (id == 0) return null;
			WeakReference<GameObject> w;
			GameObject go;
			lock (s_Objects)
			{
				if (!s_Objects.TryGetValue(id, out w) || !w.TryGetTarget(out go)) return null;
			}
			return go != null ? go : null;
		}
	}

	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader) { }
		public virtual void Serialize(NetworkWriter writer) { }
	}

	/// <summary>A plain list; the serialisation hooks run only when someone serialises it.</summary>
	public abstract class SyncList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable
	{
		public enum Operation
		{
			OP_ADD,
			OP_CLEAR,
			OP_INSERT,
			OP_REMOVE,
			OP_REMOVEAT,
			OP_SET,
			OP_DIRTY
		}

		public delegate void SyncListChanged(Operation op, int itemIndex);

		readonly List<T> m_Objects = new List<T>();

		public SyncListChanged Callback { get; set; }

		protected abstract void SerializeItem(NetworkWriter writer, T item);
		protected abstract T DeserializeItem(NetworkReader reader);

		public int Count { get { return m_Objects.Count; } }
		public bool IsReadOnly { get { return false; } }

		public T this[int i]
		{
			get { return m_Objects[i]; }
			set
			{
				m_Objects[i] = value;
				Changed(Operation.OP_SET, i);
			}
		}

		void Changed(Operation op, int index)
		{
			if (Callback != null) Callback(op, index);
		}

		public void Add(T item) { m_Objects.Add(item); Changed(Operation.OP_ADD, m_Objects.Count - 1); }
		public void Clear() { m_Objects.Clear(); Changed(Operation.OP_CLEAR, 0); }
		public bool Contains(T item) { return m_Objects.Contains(item); }
		public void CopyTo(T[] array, int index) { m_Objects.CopyTo(array, index); }
		public int IndexOf(T item) { return m_Objects.IndexOf(item); }
		public void Insert(int index, T item) { m_Objects.Insert(index, item); Changed(Operation.OP_INSERT, index); }

		public bool Remove(T item)
		{
			int i = m_Objects.IndexOf(item);
			if (i < 0) return false;
			m_Objects.RemoveAt(i);
			Changed(Operation.OP_REMOVE, i);
			return true;
		}

		public void RemoveAt(int index) { m_Objects.RemoveAt(index); Changed(Operation.OP_REMOVEAT, index); }
		public IEnumerator<T> GetEnumerator() { return m_Objects.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return m_Objects.GetEnumerator(); }
	}

	public class NetworkMessage
	{
		public short msgType;
	}

	/// <summary>A client that never connects: there is no UNet network in this process.</summary>
	public class NetworkClient
	{
		static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();

		public NetworkClient() { s_Clients.Add(this); }
		/// <summary>
		/// Always false here. In UNet it is true once a client is active.
		/// </summary>
		public static bool active { get { return false; } }
	}

	public static class NetworkServer
	{
		public static bool active { get; private set; }

		/// <summary>Destroys the object on the server: here, the one process.</summary>
		public static void Destroy(GameObject obj)
		{
			// Only destroys the local object. UNet also tells clients to destroy their copies.
			if (obj != null) Object.Destroy(obj);
		}
	}

	public class NetworkManager : MonoBehaviour
	{
	}

	public class NetworkManagerHUD : MonoBehaviour
	{
	}

	public class NetworkLobbyPlayer : NetworkBehaviour
	{
		public byte slot;
		public bool readyToBegin;
	}

	/// <summary>
	/// LAN discovery. Nothing is broadcast on the network (no LAN here): a server and a client in this process
	/// find each other, the client receiving the server's broadcastData every broadcastInterval.
	/// </summary>
	public class NetworkDiscovery : MonoBehaviour
	{
		static readonly List<NetworkDiscovery> s_Running = new List<NetworkDiscovery>();

		public int broadcastPort = 47777;
		public int broadcastKey = 2222;
		public int broadcastVersion = 1;
		public int broadcastInterval = 1000;
		public string broadcastData = "HELLO";

		[NonSerialized] bool m_Running;
		[NonSerialized] bool m_IsServer;
		[NonSerialized] bool m_IsClient;
		[NonSerialized] float m_NextBroadcast;
		[NonSerialized] Dictionary<string, NetworkBroadcastResult> m_Received;

		public int hostId { get; set; } = -1;
		public bool running { get { return m_Running; } set { m_Running = value; } }
		public bool isServer { get { return m_IsServer; } set { m_IsServer = value; } }
		public bool isClient { get { return m_IsClient; } set { m_IsClient = value; } }

		public bool Initialize()
		{
			if (hostId == -1) hostId = 0;
			return true;
		}

		public bool StartAsServer()
		{
			if (hostId == -1 && !Initialize()) return false;
			if (m_Running) return false;
			m_Running = true;
			m_IsServer = true;
			s_Running.Add(this);
			return true;
		}

		public bool StartAsClient()
		{
			if (hostId == -1 && !Initialize()) return false;
			if (m_Running) return false;
			m_Running = true;
			m_IsClient = true;
			m_Received = new Dictionary<string, NetworkBroadcastResult>();
			m_NextBroadcast = 0f;
			s_Running.Add(this);
			return true;
		}

		public void StopBroadcast()
		{
			if (!m_Running) return;
			m_Running = false;
			m_IsServer = false;
			m_IsClient = false;
			s_Running.Remove(this);
		}

		public virtual void OnReceivedBroadcast(string fromAddress, string data) { }

		/// <summary>Listening clients receive the running servers' data (same process, same key and version).</summary>
		internal void DeliverIfDue()
		{
			if (!m_IsClient || !m_Running || Time.time < m_NextBroadcast) return;
			m_NextBroadcast = Time.time + Mathf.Max(0.01f, broadcastInterval / 1000f);
			foreach (NetworkDiscovery server in s_Running.ToArray())
			{
				if (server == null || server == this || !server.m_IsServer || !server.isActiveAndEnabled) continue;
				if (server.broadcastKey != broadcastKey || server.broadcastVersion != broadcastVersion || server.broadcastPort != broadcastPort) continue;
				byte[] bytes = Encoding.UTF8.GetBytes(server.broadcastData ?? "");
				m_Received["127.0.0.1"] = new NetworkBroadcastResult { serverAddress = "127.0.0.1", broadcastData = bytes };
				OnReceivedBroadcast("127.0.0.1", server.broadcastData ?? "");
			}
		}

		void Update()
		{
			DeliverIfDue();
		}

		void OnDestroy()
		{
			s_Running.Remove(this);
		}
	}

	public struct NetworkBroadcastResult
	{
		public string serverAddress;
		public byte[] broadcastData;
	}
}
