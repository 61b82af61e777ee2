// Stand-in for ExitGames Photon client (Photon's low-level client library): Hashtable, send options and event data.
using System.Collections.Generic;
using System.Text;

namespace ExitGames.Client.Photon
{
	/// <summary>Photon's Hashtable: a Dictionary whose indexer returns null for a missing key.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }

		public Hashtable(int capacity) : base(capacity) { }

		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}

		public object Clone()
		{
			Hashtable copy = new Hashtable(Count);
			foreach (KeyValuePair<object, object> pair in this)
			{
				copy.Add(pair.Key, pair.Value);
			}
			return copy;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("{");
			bool first = true;
			foreach (KeyValuePair<object, object> pair in this)
			{
				if (!first) sb.Append(", ");
				first = false;
				sb.Append('(').Append(pair.Key == null ? "null" : pair.Key.GetType().Name).Append(')').Append(pair.Key).Append('=');
				sb.Append('(').Append(pair.Value == null ? "null" : pair.Value.GetType().Name).Append(')').Append(pair.Value);
			}
			return sb.Append('}').ToString();
		}
	}

	public enum DeliveryMode : byte
	{
		Unreliable = 0,
		Reliable = 1
	}

	/// <summary>How an operation or event is sent (reliability, encryption, channel).</summary>
	public struct SendOptions
	{
		public DeliveryMode DeliveryMode;
		public bool Encrypt;

		public bool Reliability
		{
			get { return DeliveryMode == DeliveryMode.Reliable; }
			set { DeliveryMode = value ? DeliveryMode.Reliable : DeliveryMode.Unreliable; }
		}
	}

	public enum ConnectionProtocol : byte
	{
		Udp = 0
	}

	public enum SerializationProtocol
	{
		GpBinaryV16,
		GpBinaryV18
	}

	public enum PeerStateValue : byte
	{
		Disconnected = 0,
		Connected = 3,
		Disconnecting = 4
	}

	/// <summary>An event as the client receives it: code, sender actor number and content.</summary>
	public class EventData
	{
		public const byte SenderKey = 254;
		public const byte CustomDataKey = 245;

		public byte Code;
		public readonly Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

		public object this[byte key]
		{
			get
			{
				object value;
				Parameters.TryGetValue(key, out value);
				return value;
			}
			set { Parameters[key] = value; }
		}

		public object CustomData { get { return this[CustomDataKey]; } }

		public override string ToString()
		{
			return string.Format("Event {0}: {1}", Code, CustomData);
		}
	}
}
