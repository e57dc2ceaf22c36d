// Stand-in for UNet's message layer: MessageBase (public fields serialized by reflection), NetworkWriter/NetworkReader, NetworkMessage (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase
    {
        /// <summary>
        /// UNet's MessageBase has empty Serialize and Deserialize, and its weaver generates the
        /// overrides at build time; here the base itself reads and writes the public fields by
        /// reflection through FieldSerializer, so a message class needs no override.
        /// </summary>
        public virtual void Deserialize(NetworkReader reader) { FieldSerializer.ReadFields(reader, this, GetType()); }

        public virtual void Serialize(NetworkWriter writer) { FieldSerializer.WriteFields(writer, this, GetType()); }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        public override string ToString() { return "NetworkMessage(type " + msgType + ", " + conn + ")"; }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;
        private long messageStart = -1;

        public NetworkWriter() { writer = new BinaryWriter(stream, Encoding.UTF8); }

        // A message is [ushort payload size][short msgType][payload], as UNet frames it.
        public void StartMessage(short msgType)
        {
            messageStart = stream.Position;
            writer.Write((ushort)0);
            writer.Write(msgType);
        }

        public void FinishMessage()
        {
            long end = stream.Position, size = end - messageStart - 4;
            if (size > ushort.MaxValue) throw new InvalidOperationException("NetworkWriter: message of " + size + " bytes is too long");
            stream.Position = messageStart;
            writer.Write((ushort)size);
            stream.Position = end;
        }

        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }

        public void Write(int value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(bool value) { writer.Write(value); }
        /// <summary>
        /// UNet writes a string as a ushort byte count followed by UTF-8 bytes, with null written
        /// as count 0, which reads back as an empty string; here a bool flag comes before a
        /// length-prefixed BinaryWriter string, so null round-trips as null and the bytes differ
        /// from UNet's.
        /// </summary>
        public void Write(string value)
        {
            writer.Write(value != null);
            if (value != null) writer.Write(value);
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer) : this(buffer, 0, buffer.Length) { }

        public NetworkReader(byte[] buffer, int offset, int count) { reader = new BinaryReader(new MemoryStream(buffer, offset, count, false), Encoding.UTF8); }


        public int ReadInt32() { return reader.ReadInt32(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public string ReadString() { return reader.ReadBoolean() ? reader.ReadString() : null; }
    }

    // Writes the public instance fields of a message (base class first, in declaration order) and what they hold:
    // the field types the project's messages have (bool, int, float, string, and arrays of them).
    internal static class FieldSerializer
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] fields;
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out fields)) return fields;
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(MessageBase); t = t.BaseType) chain.Insert(0, t);
                fields = chain.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly).OrderBy(f => f.MetadataToken)).ToArray();
                fieldCache[type] = fields;
            }
            return fields;
        }

        public static void WriteFields(NetworkWriter w, object target, Type type)
        {
            foreach (FieldInfo f in Fields(type)) WriteValue(w, f.FieldType, f.GetValue(target));
        }

        public static void ReadFields(NetworkReader r, object target, Type type)
        {
            foreach (FieldInfo f in Fields(type)) f.SetValue(target, ReadValue(r, f.FieldType));
        }

        private static void WriteValue(NetworkWriter w, Type type, object value)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: w.Write((bool)value); return;
                case TypeCode.Int32: w.Write((int)value); return;
                case TypeCode.Single: w.Write((float)value); return;
                case TypeCode.String: w.Write((string)value); return;
            }
            CheckSupported(type);
            w.Write(value != null);
            if (value == null) return;
            Array array = (Array)value;
            w.Write(array.Length);
            foreach (object item in array) WriteValue(w, type.GetElementType(), item);
        }

        private static object ReadValue(NetworkReader r, Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.String: return r.ReadString();
            }
            CheckSupported(type);
            if (!r.ReadBoolean()) return null;
            Type element = type.GetElementType();
            Array array = Array.CreateInstance(element, r.ReadInt32());
            for (int i = 0; i < array.Length; i++) array.SetValue(ReadValue(r, element), i);
            return array;
        }

        private static void CheckSupported(Type type)
        {
            if (!type.IsArray)
                throw new InvalidOperationException("UNet cannot serialize a field of type " + type.FullName);
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
    }

    public class ErrorMessage : MessageBase
    {
        public int errorCode;
        public override string ToString() { return ((NetworkError)errorCode).ToString(); }
    }

    /// <summary>
    /// UNet's AddPlayerMessage also has playerControllerId and msgData; only msgSize exists here.
    /// </summary>
    public class AddPlayerMessage : MessageBase
    {
        public int msgSize;
    }
}
