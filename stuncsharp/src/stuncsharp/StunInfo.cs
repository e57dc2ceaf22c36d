/*
 * Holds one address string and port pair. StunUtils.processData fills it from a STUN reply, and
 * StunManager turns it into an IPEndPoint.
 */
namespace stuncsharp
{
    /// <summary>Public address and port of the local player given by the STUN server.</summary>
    internal class StunInfo
    {
        private string address_;

        /// <summary>
        /// The port is not range-checked here. StunManager casts it to int when it builds the
        /// endpoint.
        /// </summary>
        private uint port_;

        public StunInfo(string address, uint port)
        {
            this.address = address;
            this.port = port;
        }

        public string address
        {
            get
            {
                return address_;
            }
            set
            {
                address_ = value;
            }
        }

        public uint port
        {
            get
            {
                return port_;
            }
            set
            {
                port_ = value;
            }
        }
    }
}
