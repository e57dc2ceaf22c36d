// Stand-in for UNet's message layer: MessageBase (public fields serialized by reflection), NetworkWriter/NetworkReader, NetworkMessage (headless engine; see README "Stand-ins").
using System;
using System.Collections;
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

        public void Write(byte value) { writer.Write(value); }
        public void Write(sbyte value) { writer.Write(value); }
        public void Write(short value) { writer.Write(value); }
        public void Write(ushort value) { writer.Write(value); }
        public void Write(int value) { writer.Write(value); }
        public void Write(uint value) { writer.Write(value); }
        public void Write(long value) { writer.Write(value); }
        public void Write(ulong value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        public void Write(double value) { writer.Write(value); }
        public void Write(bool value) { writer.Write(value); }
        public void Write(char value) { writer.Write(value); }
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


        public byte ReadByte() { return reader.ReadByte(); }
        public sbyte ReadSByte() { return reader.ReadSByte(); }
        public short ReadInt16() { return reader.ReadInt16(); }
        public ushort ReadUInt16() { return reader.ReadUInt16(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public uint ReadUInt32() { return reader.ReadUInt32(); }
        public long ReadInt64() { return reader.ReadInt64(); }
        public ulong ReadUInt64() { return reader.ReadUInt64(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public double ReadDouble() { return reader.ReadDouble(); }
        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public char ReadChar() { return reader.ReadChar(); }
        public string ReadString() { return reader.ReadBoolean() ? reader.ReadString() : null; }
    }

    // Writes the public instance fields of a message (base class first, in declaration order) and what they hold.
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
                for (Type t = type; t != null && t != typeof(object) && t != typeof(MessageBase) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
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

        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
            return null;
        }

        private static void WriteValue(NetworkWriter w, Type type, object value)
        {
            if (type.IsEnum) { w.Write(Convert.ToInt64(value)); return; }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: w.Write((bool)value); return;
                case TypeCode.Byte: w.Write((byte)value); return;
                case TypeCode.SByte: w.Write((sbyte)value); return;
                case TypeCode.Int16: w.Write((short)value); return;
                case TypeCode.UInt16: w.Write((ushort)value); return;
                case TypeCode.Int32: w.Write((int)value); return;
                case TypeCode.UInt32: w.Write((uint)value); return;
                case TypeCode.Int64: w.Write((long)value); return;
                case TypeCode.UInt64: w.Write((ulong)value); return;
                case TypeCode.Single: w.Write((float)value); return;
                case TypeCode.Double: w.Write((double)value); return;
                case TypeCode.Char: w.Write((char)value); return;
                case TypeCode.String: w.Write((string)value); return;
            }
            CheckSupported(type);
            if (!type.IsValueType)
            {
                w.Write(value != null);
                if (value == null) return;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                IList list = (IList)value;
                w.Write(list.Count);
                foreach (object item in list) WriteValue(w, element, item);
                return;
            }
            if (value is MessageBase) { ((MessageBase)value).Serialize(w); return; }
            WriteFields(w, value, type);
        }

        private static object ReadValue(NetworkReader r, Type type)
        {
            if (type.IsEnum) return Enum.ToObject(type, r.ReadInt64());
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.SByte: return r.ReadSByte();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.UInt16: return r.ReadUInt16();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.UInt32: return r.ReadUInt32();
                case TypeCode.Int64: return r.ReadInt64();
                case TypeCode.UInt64: return r.ReadUInt64();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.Char: return r.ReadChar();
                case TypeCode.String: return r.ReadString();
            }
            CheckSupported(type);
            if (!type.IsValueType && !r.ReadBoolean()) return null;
            Type element = ElementType(type);
            if (element != null)
            {
                int count = r.ReadInt32();
                IList list = type.IsArray ? (IList)Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                {
                    object item = ReadValue(r, element);
                    if (type.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
            object result = Activator.CreateInstance(type, true);
            if (result is MessageBase) ((MessageBase)result).Deserialize(r);
            else ReadFields(r, result, type);
            return result;
        }

        private static void CheckSupported(Type type)
        {
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract)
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

    public class AddPlayerMessage : MessageBase
    {
        public int msgSize;
    }
}
