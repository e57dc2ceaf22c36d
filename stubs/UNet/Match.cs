// Stand-in for UNet's UnityEngine.Networking.Match: MatchInfo, MatchInfoSnapshot, NetworkMatch and the patched UNet's CustomMatchmaker (headless engine; see README "Stand-ins").
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
        public string address { get; protected set; }
        public int port { get; protected set; }
        public int domain { get; protected set; }
        public NetworkID networkId { get; protected set; }
        public NetworkAccessToken accessToken { get; protected set; }
        public NodeID nodeId { get; protected set; }
        public bool usingRelay { get; protected set; }

        public MatchInfo()
        {
            networkId = NetworkID.Invalid;
            nodeId = NodeID.Invalid;
            accessToken = new NetworkAccessToken();
        }

        public override string ToString()
        {
            return string.Format("{0} @ {1}:{2} [{3},{4}] relay:{5}", networkId, address, port, nodeId, domain, usingRelay);
        }
    }

    public class MatchInfoSnapshot
    {
        /// <summary>
        /// UNet's direct-connect snapshot holds a node ID, public and private addresses and a host
        /// priority; this one holds nothing.
        /// </summary>
        public class MatchInfoDirectConnectSnapshot
        {
        }

        public NetworkID networkId { get; protected set; }
        public string name { get; protected set; }
        public int averageEloScore { get; protected set; }
        public int maxSize { get; protected set; }
        public int currentSize { get; protected set; }
        public bool isPrivate { get; protected set; }
        public Dictionary<string, long> matchAttributes { get; protected set; }
        public List<MatchInfoDirectConnectSnapshot> directConnectInfos { get; protected set; }

        public override string ToString()
        {
            return string.Format("{0} \"{1}\" {2}/{3}{4}", networkId, name, currentSize, maxSize, isPrivate ? " private" : "");
        }
    }

    /// <summary>
    /// UNet's NetworkMatch is a concrete component whose methods send requests to Unity's
    /// matchmaking service; here each method is abstract, so a subclass must supply all six.
    /// </summary>
    public abstract class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        public abstract Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback, Dictionary<string, long> matchAttributes = null, List<string> advertiseAttributes = null);
        public abstract Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback);
        public abstract Coroutine DestroyMatch(NetworkID netId, int requestDomain, BasicResponseDelegate callback);
        public abstract Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, int requestDomain, BasicResponseDelegate callback);
        public abstract Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback, Dictionary<string, long> matchFilterAttributes = null);
        public abstract Coroutine SetMatchAttributes(NetworkID networkId, bool isListed, int requestDomain, BasicResponseDelegate callback);
    }

    // The patched UNet's base for a matchmaker of one's own, registered with NetworkManager.RegisterMatchmakerType.
    public abstract class CustomMatchmaker : NetworkMatch
    {
        // Puts UNet's own transport back as TransportAdapter.transportLayer.
        public abstract void loadUnetTransportLayer();
        public abstract void startKeepAlive();
        public abstract void stopKeepAlive();
    }
}
