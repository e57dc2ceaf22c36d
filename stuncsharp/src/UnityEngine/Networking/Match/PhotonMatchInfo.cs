/*
 * Adds public setters for seven MatchInfo fields: address, port, domain, network ID, access token,
 * node ID and relay flag. Match details can then be filled in one at a time after construction,
 * and each setter assigns its value without checks.
 */
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    /// <summary>Match details that PhotonMatchmaker fills in from its room and player.</summary>
    public class PhotonMatchInfo : MatchInfo
    {
        public void setAddress(string address) { this.address = address; }

        public void setPort(int port) { this.port = port; }

        public void setDomain(int domain) { this.domain = domain; }

        public void setNetworkId(NetworkID networkId) { this.networkId = networkId; }

        public void setAccessToken(NetworkAccessToken accessToken) { this.accessToken = accessToken; }

        public void setNodeId(NodeID nodeId) { this.nodeId = nodeId; }

        public void setUsingRelay(bool usingRelay) { this.usingRelay = usingRelay; }
    }
}
