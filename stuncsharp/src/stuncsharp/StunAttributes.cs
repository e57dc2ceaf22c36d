using System;

namespace stuncsharp
{
    /// <summary>
    /// Data representing the header of STUN messages. More information about the whole protocol can be found at :
    /// http://www.ietf.org/rfc/rfc3489.txt for STUNCLASSIC infrastructure, which lack a full resolution with a NA behind a symmetric NAT.
    /// http://tools.ietf.org/html/rfc5780 for STUN infrastructure, which is the one provider by Google Server.
    /// http://tools.ietf.org/html/rfc5389 for STUN infrastructure, which is the one provider by Google Server.
    /// 
    /// In the classic usage of STUN, we send .type as request and receive in response .type .
    /// In this implementation the strongly mandatory parameters for encoding are type , length , magic , ts_id and have to be in big endian format.
    /// The length parameter has to be the length of the whole send packet without counting the 20 first octets for the header.
    /// In this implementation, all packets are octets aligned.
    /// </summary>
    public struct StunMsgHeader
    {
        /// <summary>Type of the message. This is the message type for classic STUN and the class and the method for STUN+.</summary>
        public uint type;

        /// <summary> Length of bytes of the whole message except the first 20 octets dedicated to the header.</summary>
        public uint length;

        /// <summary> Should take The value 0x2112A442.</summary>
        public uint magic;

        /// <summary> Unique identifier of the message. Should be generate randomly and differ when two messages are send in short time. It use to associate requests and answers. </summary>
        public byte[] ts_id;

        public StunMsgHeader(uint type, uint length, uint magic, byte[] ts_id)
        {
            this.type = type;
            this.length = length;
            this.magic = magic;
            this.ts_id = ts_id;
        }

        /// <summary> Encode this data structure on 20 octets.</summary>
        public byte[] encode()
        {
            uint typeAndLength = 0;
            typeAndLength |= type << 16;
            typeAndLength |= length;
            byte[] bytesHeader = BitConverter.GetBytes(typeAndLength);
            byte[] bytesMagic = BitConverter.GetBytes(magic);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytesHeader);
            Array.Reverse(bytesMagic);
            byte[] enc = new byte[20];
            Buffer.BlockCopy(bytesHeader, 0, enc, 0, bytesHeader.Length);
            Buffer.BlockCopy(bytesMagic, 0, enc, 4, bytesMagic.Length);
            Buffer.BlockCopy(ts_id, 0, enc, 8, ts_id.Length);
            return enc;
        }

        /// <summary> Decode a byte array to the current data structure.</summary>
        public void decode(byte[] data)
        {
            type = (uint)(data[0] << 8 | data[1]);
            length = (uint)(data[2] << 8 | data[3]);
            magic = (uint)(data[4] << 24 | data[5] << 16 | data[6] << 8 | data[7]);
            Buffer.BlockCopy(data, 8, ts_id, 0, 12);
        }
    }

    /// <summary>
    /// The attributes follows the header and use the TLV classic protocol.
    /// An integer is reserved for the type, length can be null and has a maximum value.
    /// Only the two attributes that concern the required processing for this pack are defined.
    /// </summary>
    internal struct StunAttrHeader
    {
        /// <summary>Type of the attibutes. See http://tools.ietf.org/html/rfc5389#section-15 for comprehensive description.</summary>
        public UInt16 type;

        /// <summary>Length of the attribute.</summary>
        public UInt16 length;

        public StunAttrHeader(UInt16 type, UInt16 length)
        {
            this.type = type;
            this.length = length;
        }
    }

    /// <summary>
    /// A specific attribute capable of IPv4 and IPv6 in accord to RFC for sending IP address. An union would be more proper for representation.
    /// According to RFC, ADRESS and XORED-ADRESS have the same construction, so we implemented a single structure for both, action is triggered by the headers which can differ.
    /// </summary>
    internal struct StunAttrSocketAddr
    {
        /// <summary>See above.</summary>
        public StunAttrHeader header;

        public byte unused;

        /// <summary>See above.</summary>
        public byte family;

        /// <summary>First 16 bits of the endpoint address.</summary>
        public UInt16 port;

        /// <summary>IPv4 usage : 32 bits of the endpoint address.</summary>
        public byte[] v4;

        /// <summary>IPv6 usage : 128 bits of the endpoint address</summary>
        public byte[] v6;

        public StunAttrSocketAddr(StunAttrHeader header, byte family, UInt16 port, byte[] addr)
        {
            this.header = header;
            this.unused = 0;
            this.family = family;
            this.v4 = new byte[4];
            this.v6 = new byte[16];
            if (family == (byte)defines.StunAddrFamily.STUN_IPV4)
                this.v4 = addr;
            else if (family == (byte)defines.StunAddrFamily.STUN_IPV6)
                this.v6 = addr;
            this.port = port;
        }
    }
}
