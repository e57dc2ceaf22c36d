// Stand-in wire format shared by the Photon client stand-in (Stubs) and the loopback Photon server stand-in (StubServer, by link):
// length-prefixed frames over loopback TCP, each an operation request/response, an event or a ping, with typed parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PhotonStandIn
{
    internal class WireMessage
    {
        public const byte Request = 0, Response = 1, Event = 2, Ping = 3, Pong = 4;

        // Operation codes.
        public const byte OpAuthenticate = 230, OpJoinLobby = 229, OpLeaveLobby = 228, OpCreateGame = 227, OpJoinGame = 226,
            OpGetRegions = 220, OpLeave = 254, OpRaiseEvent = 253, OpSetProperties = 252;
        // Event codes.
        public const byte EvJoin = 255, EvLeave = 254, EvPropertiesChanged = 253, EvGameList = 230;
        // Parameter codes.
        public const byte PActorNr = 254, PRoomName = 255, PGameProperties = 248, PPlayerProperties = 249, PMasterClientId = 203,
            PActorList = 252, PTargetActorNr = 253, PProperties = 251, PCode = 244, PData = 245,
            PLobbyName = 213, PLobbyType = 212, PGameList = 222, PAddress = 230, PRegion = 210, PAppId = 224, PToken = 221;
        // Byte keys of the built-in room properties.
        public const byte RMaxPlayers = 255, RIsVisible = 254, RIsOpen = 253, RPlayerCount = 252, RLobbyProps = 250;
        // Return codes.
        public const short Ok = 0, ErrInvalidOperation = -2, ErrGameIdAlreadyExists = 32766, ErrGameFull = 32765, ErrGameClosed = 32764,
            ErrGameDoesNotExist = 32758, ErrInvalidRegion = 32756;

        public byte Kind, Code;
        public short ReturnCode;
        public string DebugMessage;
        public long Stamp;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public WireMessage() { }

        public WireMessage(byte kind, byte code)
        {
            Kind = kind;
            Code = code;
        }

        public byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write(Kind);
            w.Write(Code);
            w.Write(ReturnCode);
            WriteValue(w, DebugMessage);
            w.Write(Stamp);
            w.Write((short)Parameters.Count);
            foreach (KeyValuePair<byte, object> kv in Parameters)
            {
                w.Write(kv.Key);
                WriteValue(w, kv.Value);
            }
            w.Flush();
            return ms.ToArray();
        }

        public static WireMessage FromBytes(byte[] data)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
            WireMessage m = new WireMessage(r.ReadByte(), r.ReadByte());
            m.ReturnCode = r.ReadInt16();
            m.DebugMessage = (string)ReadValue(r);
            m.Stamp = r.ReadInt64();
            int n = r.ReadInt16();
            for (int i = 0; i < n; i++)
            {
                byte key = r.ReadByte();
                m.Parameters[key] = ReadValue(r);
            }
            return m;
        }

        public static void WriteFrame(Stream s, byte[] body)
        {
            byte[] frame = new byte[body.Length + 4];
            BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            s.Write(frame, 0, frame.Length);
            s.Flush();
        }

        /// <summary>Next frame of the stream, or null when the other side closed it.</summary>
        public static byte[] ReadFrame(Stream s)
        {
            byte[] head = ReadExactly(s, 4);
            if (head == null)
                return null;
            int len = BitConverter.ToInt32(head, 0);
            if (len < 0 || len > 16 * 1024 * 1024)
                throw new IOException("Bad frame length " + len);
            return ReadExactly(s, len);
        }

        private static byte[] ReadExactly(Stream s, int count)
        {
            byte[] buf = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = s.Read(buf, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buf;
        }

        private static IDictionary NewTable()
        {
#if STUB_SERVER
            return new Dictionary<object, object>();
#else
            return new ExitGames.Client.Photon.Hashtable();
#endif
        }

        public static void WriteValue(BinaryWriter w, object v)
        {
            switch (v)
            {
                case null: w.Write((byte)0); break;
                case bool b: w.Write((byte)1); w.Write(b); break;
                case byte b: w.Write((byte)2); w.Write(b); break;
                case short s: w.Write((byte)3); w.Write(s); break;
                case int i: w.Write((byte)4); w.Write(i); break;
                case long l: w.Write((byte)5); w.Write(l); break;
                case float f: w.Write((byte)6); w.Write(f); break;
                case double d: w.Write((byte)7); w.Write(d); break;
                case string s: w.Write((byte)8); w.Write(s); break;
                case byte[] a: w.Write((byte)9); w.Write(a.Length); w.Write(a); break;
                case int[] a: w.Write((byte)10); w.Write(a.Length); foreach (int x in a) w.Write(x); break;
                case string[] a: w.Write((byte)11); w.Write(a.Length); foreach (string x in a) WriteValue(w, x); break;
                case object[] a: w.Write((byte)12); w.Write(a.Length); foreach (object x in a) WriteValue(w, x); break;
                case IDictionary t:
                    w.Write((byte)13);
                    w.Write(t.Count);
                    foreach (DictionaryEntry e in t)
                    {
                        WriteValue(w, e.Key);
                        WriteValue(w, e.Value);
                    }
                    break;
                default: throw new ArgumentException("Type not serializable: " + v.GetType());
            }
        }

        public static object ReadValue(BinaryReader r)
        {
            byte tag = r.ReadByte();
            int n;
            switch (tag)
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt16();
                case 4: return r.ReadInt32();
                case 5: return r.ReadInt64();
                case 6: return r.ReadSingle();
                case 7: return r.ReadDouble();
                case 8: return r.ReadString();
                case 9: return r.ReadBytes(r.ReadInt32());
                case 10:
                    int[] ia = new int[r.ReadInt32()];
                    for (int i = 0; i < ia.Length; i++) ia[i] = r.ReadInt32();
                    return ia;
                case 11:
                    string[] sa = new string[r.ReadInt32()];
                    for (int i = 0; i < sa.Length; i++) sa[i] = (string)ReadValue(r);
                    return sa;
                case 12:
                    object[] oa = new object[r.ReadInt32()];
                    for (int i = 0; i < oa.Length; i++) oa[i] = ReadValue(r);
                    return oa;
                case 13:
                    IDictionary t = NewTable();
                    n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        object k = ReadValue(r);
                        t[k] = ReadValue(r);
                    }
                    return t;
                default: throw new IOException("Unknown value tag " + tag);
            }
        }
    }
}
