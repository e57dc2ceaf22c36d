// Stand-in for UNet's Utility (access tokens per network, this process's source id) and ClientScene.Ready (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public class Utility
    {
        private static readonly Dictionary<NetworkID, NetworkAccessToken> tokens = new Dictionary<NetworkID, NetworkAccessToken>();
        private static readonly SourceID sourceId = (SourceID)(ulong)new System.Random().NextInt64(1, long.MaxValue);

        public static SourceID GetSourceID() { return sourceId; }

        public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken) { tokens[netId] = accessToken; }

        public static NetworkAccessToken GetAccessTokenForNetwork(NetworkID netId)
        {
            NetworkAccessToken token;
            return tokens.TryGetValue(netId, out token) ? token : null;
        }
    }

    public class ClientScene
    {
        public static bool ready { get; private set; }

        // Tells the server at the other end of conn that this side is ready.
        public static bool Ready(NetworkConnection conn)
        {
            if (conn == null)
            {
                Debug.LogError("ClientScene.Ready: no connection");
                return false;
            }
            if (!conn.Send(MsgType.Ready, new EmptyMessage())) return false;
            ready = true;
            conn.isReady = true;
            return true;
        }
    }
}
