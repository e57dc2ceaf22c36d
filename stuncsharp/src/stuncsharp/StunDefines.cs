namespace stuncsharp
{
    internal class StunServers
    {
        public static System.Net.IPEndPoint GOOGLE_1 = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("74.125.143.127"), 19302); //GOOGLE1
        public static System.Net.IPEndPoint GOOGLE_2 = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("64.233.165.127"), 19302);//GOOGLE2
        public static System.Net.IPEndPoint STUNSERVER = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("69.172.201.153"), 3478); //YSTUN2.ROUNDPAL.COM
    }
}

namespace stuncsharp.defines
{
    /// <summary> Available STUN address families</summary>
    enum StunAddrFamily : byte
    {
        /// <summary> Address family for IPv4 addresses</summary>
        STUN_IPV4 = 0x01,
        /// <summary> Address family for IPv6 addresses</summary>
        STUN_IPV6 = 0x02
    }
}
