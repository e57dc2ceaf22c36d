using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System.Net;

namespace stuncsharp
{
    class StunUtils
    {
        /// <summary>Get the first byte of the type of any STUN message.</summary>
        public static Byte getMethod(Byte msgType)
        {
            return (byte)(msgType & 0xfeef);
        }

        /// <summary> Return if type is STUN+ request.</summary>
        public static bool isRequest(UInt32 msgType)
        {
            return (msgType & 0x110) == 0x000;
        }

        /// <summary> Return if type is STUN+ success answer.</summary>
        public static bool isSuccessResponse(UInt32 msgType)
        {
            return (msgType & 0x110) == 0x100;
        }

        /// <summary> Return if type is STUN+ error answer.</summary>
        public static bool isErrorResponse(UInt32 msgType)
        {
            return (msgType & 0x110) == 0x110;
        }

        /// <summary> Return if type is STUN+ answer.</summary>
        public static bool isResponse(UInt32 msgType)
        {
            return (msgType & 0x100) == 0x100;
        }

        /// <summary> Return if type is STUN+ indication.</summary>
        public static bool isIndication(UInt32 msgType)
        {
            return (msgType & 0x110) == 0x010;
        }

        /// <summary> Get the size in bytes of the SocketAddr attribute structure depending of the STUN+ infrastructure chosen.</summary>
        public static Byte getStunAttrSockAddrSize(Byte family)
        {
            return (byte)(8 + (family == (byte)defines.StunAddrFamily.STUN_IPV4 ? 4 : 16));
        }

        /// <summary> Extract the IPv4 and Port from the packet. Depending for the infrastructure, you should select MAPPED-ADRESS or XORED-MAPPED-ADRESS (which is obscure for avoiding problems of detection). We only support IPv4.</summary>
        public static StunInfo processData(byte[] data)
        {
            byte[] type = new byte[2];
            byte[] msglen = new byte[2];
            byte[] magic = new byte[4];
            byte[] tsid = new byte[12];

            getBytes(data, type, 0);
            getBytes(data, msglen, 2);
            getBytes(data, magic, 4);
            getBytes(data, tsid, 8);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(type);
                Array.Reverse(msglen);
            }

            byte[] attributes = new byte[12];
            getBytes(data, attributes, 20);

            byte[] atttype = new byte[2];
            byte[] attlen = new byte[2];
            byte[] value = new byte[8];
            getBytes(attributes, atttype, 0);
            getBytes(attributes, attlen, 2);
            getBytes(attributes, value, 4);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(atttype);
                Array.Reverse(attlen);
            }

            byte[] xorPortBytes = new byte[2];
            byte[] xorAddressBytes = new byte[4];
            getBytes(value, xorPortBytes, 2);
            getBytes(value, xorAddressBytes, 4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(xorPortBytes);
                Array.Reverse(xorAddressBytes);
            }

            UInt16 xorPort = (UInt16)BitConverter.ToInt16(xorPortBytes, 0);
            UInt32 xorAddress = (UInt32)BitConverter.ToInt32(xorAddressBytes, 0);

            UInt16 magiccookiecomp = 0x2112;
            UInt32 magiccookiecomp2 = (UInt32)defines.StunGlobalDefines.STUN_MAGIC_COOKIE;

            UInt32 finalport = ((UInt32)xorPort ^ magiccookiecomp);
            UInt32 address = xorAddress ^ magiccookiecomp2;

            byte[] addressBytes = BitConverter.GetBytes(address);
            Array.Reverse(addressBytes);
            byte[] portBytes = BitConverter.GetBytes(finalport);
            Array.Reverse(portBytes);

            return new StunInfo(
                    String.Format("{0}.{1}.{2}.{3}", addressBytes[0], addressBytes[1], addressBytes[2], addressBytes[3]),
                    finalport);
        }

        /// <summary> Supportive function for array copying.</summary>
        private static void getBytes(byte[] src, byte[] dst, int start)
        {
            Buffer.BlockCopy(src, start, dst, 0, dst.Length);
        }

        /// <summary>Extract IPv4 address of a NetworkPlayer.</summary>
        public static string localAddress()
        {
            return UnityEngine.Network.player.ipAddress;
        }

        /// <summary> Extract a public address informations given by the photon server for another player, format IP_ADDRESS:PORT -> IPEndPoint, or null if the data does not match this format.</summary>
        public static IPEndPoint buildEndPoint(string data)
        {
            if (data == null)
                return null;
            String[] split = data.Split(':');
            if (split.Length != 2)
                return null;
            IPAddress ip;
            int port;
            if (!IPAddress.TryParse(split[0], out ip) || !int.TryParse(split[1], out port))
                return null;
            if (port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
                return null;
            return new IPEndPoint(ip, port);
        }

    }
}
