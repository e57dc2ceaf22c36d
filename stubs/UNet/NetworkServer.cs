// Stand-in for UNet's static NetworkServer: the game's server, its remote connections, the host's local client and external connections (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        private static readonly NetworkServerSimple server = new NetworkServerSimple();
        private static readonly List<NetworkConnection> extraConnections = new List<NetworkConnection>();
        private static LocalConnection localConnection;

        public static bool active { get; private set; }
        public static HostTopology hostTopology { get { return server.hostTopology; } }

        // Every connection the server sends to: the host's local client first, then the remote and external ones.
        public static ReadOnlyCollection<NetworkConnection> connections
        {
            get
            {
                List<NetworkConnection> all = new List<NetworkConnection>();
                if (localConnection != null) all.Add(localConnection);
                all.AddRange(server.connections);
                all.AddRange(extraConnections);
                return all.AsReadOnly();
            }
        }

        public static bool Configure(HostTopology topology) { return server.Configure(topology); }

        public static bool Listen(int serverPort)
        {
            server.transportLayer = null;
            if (!server.Listen(serverPort, null)) return false;
            active = true;
            NetworkUpdater.Ensure();
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { server.RegisterHandler(msgType, handler); }

        public static void ClearHandlers() { server.ClearHandlers(); }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            bool result = true;
            foreach (NetworkConnection conn in connections) result &= conn.Send(msgType, msg);
            return result;
        }

        // A connection made by another server (a NAT punch server) joins this one: it uses these handlers from now on.
        public static bool AddExternalConnection(NetworkConnection conn)
        {
            if (extraConnections.Contains(conn)) return false;
            extraConnections.Add(conn);
            conn.SetHandlers(server.handlers);
            active = true;
            NetworkUpdater.Ensure();
            conn.InvokeHandlerNoData(MsgType.Connect);
            return true;
        }

        public static void RemoveExternalConnection(int connectionId)
        {
            extraConnections.RemoveAll(c => c.connectionId == connectionId);
        }

        public static void DisconnectAll()
        {
            server.DisconnectAllConnections();
            foreach (NetworkConnection conn in extraConnections) conn.Disconnect();
            extraConnections.Clear();
            if (localConnection != null) localConnection.Disconnect();
            localConnection = null;
        }

        public static void Shutdown()
        {
            DisconnectAll();
            server.Stop();
            active = false;
        }

        // The host's own client: connected at once through a pair of local connections, its Connect raised on both sides.
        internal static LocalConnection AddLocalClient(NetworkClient client)
        {
            if (localConnection != null) localConnection.Disconnect();
            localConnection = new LocalConnection();
            localConnection.Initialize(null, "localClient", 0, 0);
            localConnection.SetHandlers(server.handlers);
            LocalConnection toServer = new LocalConnection { peer = localConnection };
            toServer.Initialize(null, "localServer", 0, 0);
            localConnection.peer = toServer;
            localConnection.InvokeHandlerNoData(MsgType.Connect);
            return toServer;
        }

        internal static void Update()
        {
            server.Update();
            if (localConnection != null) localConnection.DeliverIncoming();
        }
    }

    // Runs UNet's per-frame work (Unity's player loop does it for UNet): the server and every client read their transport.
    internal class NetworkUpdater : MonoBehaviour
    {
        private static NetworkUpdater instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("UNetUpdater");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<NetworkUpdater>();
        }

        private void Update()
        {
            try
            {
                NetworkServer.Update();
            }
            catch (Exception e)
            {
                Debug.LogError("NetworkServer update failed: " + e);
            }
            foreach (NetworkClient client in NetworkClient.allClients.ToArray())
            {
                try
                {
                    client.Update();
                }
                catch (Exception e)
                {
                    Debug.LogError("NetworkClient update failed: " + e);
                }
            }
        }
    }
}
