/*
 * Registers custom Photon serializers so that ulong, ushort, three serializable game classes,
 * GameObject references, Unity colors and condensed transform states can travel in network
 * messages. Register gives PhotonPeer each type with a one-byte code and a pair of write and read
 * callbacks, and both peers need the same codes for the bytes to decode. The number types become
 * fixed-width byte arrays. The serializable classes go through BinaryFormatter, with a binder that
 * limits which types may be read back. Colors and transform states are written as floats through
 * shared scratch buffers guarded by locks, and the transform layout depends on the current level's
 * syncHeight setting.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;

public static class WarpartyPUNCustomTypes
{
    /// <summary>
    /// Each call pairs a type with its own byte code. Codes must not repeat and must match on every
    /// peer, so this runs before any of these types is sent.
    /// </summary>
    public static void Register()
    {
        UInt64Serializer.RegisterUInt64(85);
        UInt16Serializer.RegisterUInt16(73);
        SerialiableClassSerializer<ScorePanel.PlayerMessage>.RegisterType(83);
        SerialiableClassSerializer<ScorePanel.GraphEntry>.RegisterType(69);
        SerialiableClassSerializer<SaveGame.TalentSave>.RegisterType(84);
        GameObjectSerializer.RegisterGameobject(71);
        ColorSerializer.RegisterColor(67);
        CondensedTransformViewSerializer.Register(68);
    }
    public static class UInt64Serializer
    {
        public static void RegisterUInt64(byte id)
        {
            PhotonPeer.RegisterType(typeof(ulong), id, Serialize, Deserialize);
        }

        /// <summary>
        /// Reads the first eight bytes, and BitConverter throws on a shorter array.
        /// </summary>
        public static object Deserialize(byte[] data)
        {
            return BitConverter.ToUInt64(data, 0);
        }

        /// <summary>
        /// BitConverter produces eight bytes in the host's byte order.
        /// </summary>
        public static byte[] Serialize(object customType)
        {
            return BitConverter.GetBytes((ulong)customType);
        }
    }
    public static class UInt16Serializer
    {
        public static void RegisterUInt16(byte id)
        {
            PhotonPeer.RegisterType(typeof(ushort), id, Serialize, Deserialize);
        }

        /// <summary>
        /// Reads the first two bytes, in the host's byte order, as written by Serialize below.
        /// </summary>
        public static object Deserialize(byte[] data)
        {
            return BitConverter.ToUInt16(data, 0);
        }

        public static byte[] Serialize(object customType)
        {
            return BitConverter.GetBytes((ushort)customType);
        }
    }

    /// <summary>
    /// Resolves each type name found in BinaryFormatter data. A name that does not resolve or fails
    /// IsAllowed throws SerializationException, which ends the whole deserialization.
    /// </summary>
    internal sealed class RestrictedTypeBinder : SerializationBinder
    {
        private readonly System.Reflection.Assembly allowedAssembly;

        public RestrictedTypeBinder(System.Reflection.Assembly allowedAssembly)
        {
            this.allowedAssembly = allowedAssembly;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Type not allowed in serialized data: " + typeName);
            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type, so int[][] reduces to int. Generic collections
        /// pass only if every type argument passes in turn: List&lt;int&gt; is accepted, but
        /// List&lt;object&gt; is rejected because object is in none of the accepted groups.
        /// UnityEngine value types such as Vector3 are accepted.
        /// </summary>
        private bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                return true;
            if (type.Assembly == allowedAssembly)
                return true;
            if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
            {
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (!IsAllowed(arg))
                        return false;
                }
                return true;
            }
            if (type.IsValueType && type.Namespace == "UnityEngine")
                return true;
            return false;
        }
    }

    /// <summary>
    /// The assembly that defines T becomes the only assembly the reading side accepts beyond the
    /// fixed set in RestrictedTypeBinder.
    /// </summary>
    public static class SerialiableClassSerializer<T>
    {
        public static void RegisterType(byte id)
        {
            PhotonPeer.RegisterType(typeof(T), id, ToByteArray, FromByteArray);
        }

        public static byte[] ToByteArray(object customType)
        {
            T data = (T)customType;
            // A null object yields a null array, and FromByteArray turns a null array back into
            // default(T).
            if (data == null)
                return null;
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, data);
                return ms.ToArray();
            }
        }

        public static object FromByteArray(byte[] data)
        {
            if (data == null)
                return default(T);
            BinaryFormatter bf = new BinaryFormatter();
            // The binder limits the types the stream may name to those IsAllowed accepts, and any
            // other type throws instead of being created.
            bf.Binder = new RestrictedTypeBinder(typeof(T).Assembly);
            using (MemoryStream ms = new MemoryStream(data))
            {
                return bf.Deserialize(ms);
            }
        }
    }

    public static class GameObjectSerializer
    {
        public static void RegisterGameobject(byte id)
        {
            PhotonPeer.RegisterType(typeof(GameObject), id, Serialize, Deserialize);
        }

        /// <summary>
        /// A GameObject is sent as its PhotonView ViewID in four bytes, so only objects carrying a
        /// PhotonView survive the trip.
        /// </summary>
        public static byte[] Serialize(object customType)
        {
            GameObject go = (GameObject)customType;
            // Unity's boolean conversion is false for both null and destroyed objects. Either
            // case, or an object without a PhotonView, writes -1.
            if (go)
            {
                PhotonView pv = go.GetComponent<PhotonView>();
                if (pv)
                {
                    return BitConverter.GetBytes(pv.ViewID);
                }
            }
            return BitConverter.GetBytes(-1);
        }

        public static object Deserialize(byte[] data)
        {
            // -1 means no object. Any other ID is looked up among local PhotonViews, and an ID not
            // known on this peer also gives null.
            int viewID = BitConverter.ToInt32(data, 0);
            if (viewID == -1)
                return null;
            PhotonView pv = PhotonView.Find(viewID);
            if (pv)
            {
                return pv.gameObject;
            }
            return null;
        }
    }
    public static class ColorSerializer
    {
        /// <summary>
        /// Shared scratch space for four 4-byte floats, used by both callbacks. The lock keeps
        /// concurrent calls from interleaving their bytes in it.
        /// </summary>
        public static readonly byte[] memColor = new byte[4 * 4];

        public static void RegisterColor(byte id)
        {
            PhotonPeer.RegisterType(typeof(Color), id, SerializeColor, DeserializeColor);
        }

        /// <summary>
        /// Protocol.Serialize advances index by four per float, so r, g, b and a fill the 16-byte
        /// buffer, and 16 is returned as the written length.
        /// </summary>
        private static short SerializeColor(StreamBuffer outStream, object customobject)
        {
            Color c = (Color)customobject;
            int index = 0;

            lock (memColor)
            {
                byte[] color = memColor;
                Protocol.Serialize(c.r, color, ref index);
                Protocol.Serialize(c.g, color, ref index);
                Protocol.Serialize(c.b, color, ref index);
                Protocol.Serialize(c.a, color, ref index);
                outStream.Write(color, 0, 4 * 4);
            }
            return 4 * 4;
        }

        private static object DeserializeColor(StreamBuffer inStream, short length)
        {
            Color c = new Color();
            lock (memColor)
            {
                // Reads a fixed 16 bytes, ignoring length, then decodes them in the same r, g, b,
                // a order as SerializeColor.
                inStream.Read(memColor, 0, 4 * 4);
                int index = 0;
                Protocol.Deserialize(out c.r, memColor, ref index);
                Protocol.Deserialize(out c.g, memColor, ref index);
                Protocol.Deserialize(out c.b, memColor, ref index);
                Protocol.Deserialize(out c.a, memColor, ref index);
            }
            return c;
        }
    }
    public static class CondensedTransformViewSerializer
    {
        /// <summary>
        /// Without height, position.x, position.z, direction.x, direction.z and rotation make 5
        /// floats, which is 20 bytes. With height, position.y and direction.y follow each x, giving
        /// 7 floats and 28 bytes.
        /// </summary>
        public const short memCondensedTransformViewSize = 5 * sizeof(float);
        public const short memCondensedTransformViewWithHeightSize = 7 * sizeof(float);
        public static readonly byte[] memCondensedTransformView = new byte[memCondensedTransformViewSize];
        public static readonly byte[] memCondensedTransformViewWithHeight = new byte[memCondensedTransformViewWithHeightSize];

        public static void Register(byte id)
        {
            PhotonPeer.RegisterType(typeof(WarpartyTransformView.CondensedTransformView), id, SerializeCondensedTransformView, DeserializeCondensedTransformView);
        }

        private static short SerializeCondensedTransformView(StreamBuffer outStream, object customobject)
        {
            WarpartyTransformView.CondensedTransformView c = (WarpartyTransformView.CondensedTransformView)customobject;
            int index = 0;

            // The layout comes from the current level and is not recorded in the data. Sender and
            // receiver must therefore agree on syncHeight, or the receiver reads 20 bytes where 28
            // were sent (or the reverse) and misaligns the stream.
            bool syncHeight = LevelGameState.Instance.levelType.syncHeight;

            // Each layout has its own buffer, and the lock is taken on the same buffer that is
            // then filled.
            lock (syncHeight ? memCondensedTransformViewWithHeight : memCondensedTransformView)
            {
                byte[] dat = syncHeight ? memCondensedTransformViewWithHeight : memCondensedTransformView;
                Protocol.Serialize(c.position.x, dat, ref index);
                if (syncHeight)
                    Protocol.Serialize(c.position.y, dat, ref index);
                Protocol.Serialize(c.position.z, dat, ref index);

                Protocol.Serialize(c.direction.x, dat, ref index);
                if (syncHeight)
                    Protocol.Serialize(c.direction.y, dat, ref index);
                Protocol.Serialize(c.direction.z, dat, ref index);

                Protocol.Serialize(c.rotation, dat, ref index);

                outStream.Write(dat, 0, syncHeight ? memCondensedTransformViewWithHeightSize : memCondensedTransformViewSize);
            }

            // The returned length equals the bytes written: 28 with height, 20 without.
            return syncHeight ? memCondensedTransformViewWithHeightSize : memCondensedTransformViewSize;
        }

        private static object DeserializeCondensedTransformView(StreamBuffer inStream, short length)
        {
            WarpartyTransformView.CondensedTransformView c = new WarpartyTransformView.CondensedTransformView();

            bool syncHeight = LevelGameState.Instance.levelType.syncHeight;

            lock (syncHeight ? memCondensedTransformViewWithHeight : memCondensedTransformView)
            {
                byte[] dat = syncHeight ? memCondensedTransformViewWithHeight : memCondensedTransformView;
                // Ignores length and reads the size implied by the local syncHeight.
                inStream.Read(dat, 0, syncHeight ? memCondensedTransformViewWithHeightSize : memCondensedTransformViewSize);
                int index = 0;

                // When syncHeight is off, position.y and direction.y are not read and keep the
                // values the new object starts with.
                Protocol.Deserialize(out c.position.x, dat, ref index);
                if (syncHeight)
                    Protocol.Deserialize(out c.position.y, dat, ref index);
                Protocol.Deserialize(out c.position.z, dat, ref index);

                Protocol.Deserialize(out c.direction.x, dat, ref index);
                if (syncHeight)
                    Protocol.Deserialize(out c.direction.y, dat, ref index);
                Protocol.Deserialize(out c.direction.z, dat, ref index);

                Protocol.Deserialize(out c.rotation, dat, ref index);
            }

            return c;
        }
    }
}
