/*
 * Unity asset holding networking settings that inspector edits or serialized values overwrite;
 * only the connection mode is set in code.
 */
using UnityEngine;
using ExitGames.Client.Photon;

namespace UnityEngine.Networking
{
    public class PhotonThunderConfig : ScriptableObject
    {
        public string appId = "";
        public bool useLocalServer = false;
        public long punchthroughTimeout = 20000;
        public PhotonRegions.Regions currentRegion = PhotonRegions.Regions.US;
        public string localServerIp = "";
        /// <summary>
        /// Kept as text, so nothing here rejects an empty or non-numeric port.
        /// </summary>
        public string localServerPort = "";
        public ConnectionProtocol localServerProtocol = ConnectionProtocol.Udp;
        public PhotonThunderConnectionType connectionType;
        /// <summary>STUN server "ip:port" for StunManager; empty means StunServers.GOOGLE_1.</summary>
        public string stunServer = "";

        public PhotonThunderConfig()
        {
            // Applies only to new instances; serialized asset values replace it on load.
            connectionType = PhotonThunderConnectionType.PUNCH_RELAY;
        }
    }
}
