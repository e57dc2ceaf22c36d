// Stand-in for UNet's UnityEngine.Networking.Types ids and tokens (headless engine; see README "Stand-ins").
using System;
using System.Text;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }

    public enum NodeID : ushort { Invalid = 0 }

    public enum SourceID : ulong { Invalid = ulong.MaxValue }

    public class NetworkAccessToken
    {
        public byte[] array;

        public NetworkAccessToken() { array = new byte[0]; }

        public NetworkAccessToken(byte[] array) { this.array = array == null ? new byte[0] : (byte[])array.Clone(); }

        /// <summary>
        /// The string is UTF-8 encoded here, whereas Unity's constructor decodes it as Base64.
        /// </summary>
        public NetworkAccessToken(string token) { array = token == null ? new byte[0] : Encoding.UTF8.GetBytes(token); }

        public string GetByteString() { return Convert.ToBase64String(array); }

        public override string ToString() { return GetByteString(); }
    }
}
