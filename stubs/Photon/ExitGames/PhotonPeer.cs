// Stand-in for ExitGames Photon client (Photon's low-level client library): PhotonPeer, custom type registry, StreamBuffer and Protocol.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
	public delegate byte[] SerializeMethod(object customObject);
	public delegate object DeserializeMethod(byte[] serializedCustomObject);
	public delegate short SerializeStreamMethod(StreamBuffer outStream, object customobject);
	public delegate object DeserializeStreamMethod(StreamBuffer inStream, short length);

	/// <summary>A registered custom type: how values of it are written to and read from the wire.</summary>
	public class CustomType
	{
		public readonly byte Code;
		public readonly Type Type;
		public readonly SerializeMethod SerializeFunction;
		public readonly DeserializeMethod DeserializeFunction;
		public readonly SerializeStreamMethod SerializeStreamFunction;
		public readonly DeserializeStreamMethod DeserializeStreamFunction;

		public CustomType(Type type, byte code, SerializeMethod serializeFunction, DeserializeMethod deserializeFunction)
		{
			Type = type;
			Code = code;
			SerializeFunction = serializeFunction;
			DeserializeFunction = deserializeFunction;
		}

		public CustomType(Type type, byte code, SerializeStreamMethod serializeFunction, DeserializeStreamMethod deserializeFunction)
		{
			Type = type;
			Code = code;
			SerializeStreamFunction = serializeFunction;
			DeserializeStreamFunction = deserializeFunction;
		}
	}

	/// <summary>
	/// The low level peer. In this stand-in it holds the connection settings that the game sets, the
	/// round trip time, and (statically) the custom type registry.
	/// </summary>
	public class PhotonPeer
	{
		internal static readonly Dictionary<Type, CustomType> TypeDict = new Dictionary<Type, CustomType>();
		internal static readonly Dictionary<byte, CustomType> CodeDict = new Dictionary<byte, CustomType>();

		public SerializationProtocol SerializationProtocolType { get; set; } = SerializationProtocol.GpBinaryV18;
		public ConnectionProtocol TransportProtocol { get; set; } = ConnectionProtocol.Udp;
		public int SentCountAllowance { get; set; } = 7;
		public PeerStateValue PeerState { get; internal set; } = PeerStateValue.Disconnected;
		/// <summary>Milliseconds a message takes to the server and back; the in-process server answers at once.</summary>
		public int RoundTripTime { get; internal set; }

		public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
		{
			return TryRegister(new CustomType(customType, code, serializeMethod, constructor));
		}

		public static bool RegisterType(Type customType, byte code, SerializeStreamMethod serializeMethod, DeserializeStreamMethod constructor)
		{
			return TryRegister(new CustomType(customType, code, serializeMethod, constructor));
		}

		private static bool TryRegister(CustomType customType)
		{
			if (customType.Type == null || TypeDict.ContainsKey(customType.Type) || CodeDict.ContainsKey(customType.Code))
			{
				return false;
			}
			TypeDict.Add(customType.Type, customType);
			CodeDict.Add(customType.Code, customType);
			return true;
		}

		internal static void ClearCustomTypes()
		{
			TypeDict.Clear();
			CodeDict.Clear();
		}

		/// <summary>
		/// Sends a value over the "wire" and back: registered custom types go through their serialize
		/// and deserialize methods, enums become their underlying number, containers are copied item by
		/// item. A type that Photon cannot send throws, as Photon's serializer does.
		/// </summary>
		internal static object WireCopy(object value)
		{
			if (value == null) return null;
			Type type = value.GetType();
			CustomType custom;
			if (TypeDict.TryGetValue(type, out custom))
			{
				if (custom.SerializeStreamFunction != null)
				{
					StreamBuffer outStream = new StreamBuffer();
					short length = custom.SerializeStreamFunction(outStream, value);
					StreamBuffer inStream = new StreamBuffer(outStream.ToArray());
					return custom.DeserializeStreamFunction(inStream, length);
				}
				byte[] bytes = custom.SerializeFunction(value);
				return custom.DeserializeFunction(bytes);
			}
			if (type.IsEnum)
			{
				return Convert.ChangeType(value, Enum.GetUnderlyingType(type));
			}
			if (type.IsPrimitive || value is string || IsBuiltInCustom(type))
			{
				return value;
			}
			if (value is Hashtable)
			{
				Hashtable copy = new Hashtable();
				foreach (KeyValuePair<object, object> pair in (Hashtable)value)
				{
					copy[WireCopy(pair.Key)] = WireCopy(pair.Value);
				}
				return copy;
			}
			if (type.IsArray)
			{
				Array source = (Array)value;
				Type elementType = type.GetElementType();
				Type copiedElementType = elementType.IsEnum ? Enum.GetUnderlyingType(elementType) : elementType;
				Array copy = Array.CreateInstance(copiedElementType, source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					copy.SetValue(WireCopy(source.GetValue(i)), i);
				}
				return copy;
			}
			if (value is IDictionary && type.IsGenericType)
			{
				IDictionary source = (IDictionary)value;
				IDictionary copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry entry in source)
				{
					copy[WireCopy(entry.Key)] = WireCopy(entry.Value);
				}
				return copy;
			}
			throw new Exception("cannot serialize(): " + type);
		}

		/// <summary>Types that PUN itself registers (vectors, quaternion, player).</summary>
		private static bool IsBuiltInCustom(Type type)
		{
			return type == typeof(UnityEngine.Vector2) || type == typeof(UnityEngine.Vector3) || type == typeof(UnityEngine.Quaternion)
				|| type == typeof(global::Photon.Realtime.Player);
		}
	}

	/// <summary>A growable byte buffer with a read/write position.</summary>
	public class StreamBuffer
	{
		private byte[] buf;
		private int len;
		private int pos;

		public StreamBuffer(int size = 0)
		{
			buf = new byte[size];
		}

		public StreamBuffer(byte[] data)
		{
			buf = data ?? new byte[0];
			len = buf.Length;
		}

		public byte[] ToArray()
		{
			byte[] result = new byte[len];
			Buffer.BlockCopy(buf, 0, result, 0, len);
			return result;
		}

		public void SetLength(long value)
		{
			int newLength = (int)value;
			if (newLength > buf.Length)
			{
				Array.Resize(ref buf, Math.Max(newLength, buf.Length * 2));
			}
			len = newLength;
			if (pos > len) pos = len;
		}

		public int Read(byte[] buffer, int dstOffset, int count)
		{
			int available = len - pos;
			if (available <= 0) return 0;
			if (count > available) count = available;
			Buffer.BlockCopy(buf, pos, buffer, dstOffset, count);
			pos += count;
			return count;
		}

		public void Write(byte[] buffer, int srcOffset, int count)
		{
			int end = pos + count;
			if (end > len) SetLength(end);
			Buffer.BlockCopy(buffer, srcOffset, buf, pos, count);
			pos = end;
		}
	}

	/// <summary>Big-endian conversion of numbers into byte arrays, as Photon writes them.</summary>
	public static class Protocol
	{
		public static void Serialize(float value, byte[] target, ref int targetOffset)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
			Buffer.BlockCopy(bytes, 0, target, targetOffset, 4);
			targetOffset += 4;
		}

		public static void Deserialize(out float value, byte[] source, ref int offset)
		{
			byte[] bytes = new byte[4];
			Buffer.BlockCopy(source, offset, bytes, 0, 4);
			if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
			value = BitConverter.ToSingle(bytes, 0);
			offset += 4;
		}
	}
}
