using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace UnityEngine.Networking
{
    public class PhotonUtils
    {
        /// <summary>Settings file under Resources (PhotonThunderConfig.json) holding the networking config.</summary>
        public const string THUNDER_CONFIG_PATH = "PhotonThunderConfig";

        private static PhotonThunderConfig thunderConfig;

        /// <summary>The one networking config, loaded from Resources on first use; changes made in code stay with it.</summary>
        public static PhotonThunderConfig getThunderConfig()
        {
            if (thunderConfig == null)
            {
                thunderConfig = Resources.Load<PhotonThunderConfig>(THUNDER_CONFIG_PATH);
            }

            return thunderConfig;
        }

        /// <summary>True for a dotted IPv4 address such as 127.0.0.1.</summary>
        public static bool validIP(string ip)
        {
            if (string.IsNullOrEmpty(ip) || ip.Split('.').Length != 4)
                return false;

            IPAddress address;
            return IPAddress.TryParse(ip, out address) && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>True for a port number from 1 to 65535.</summary>
        public static bool validPort(string port)
        {
            int value;
            return int.TryParse(port, out value) && value > 0 && value <= IPEndPoint.MaxPort;
        }
    }
}
