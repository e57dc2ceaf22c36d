// Stand-in for UNet's NetworkServerSimple: a listening host on a transport layer with its connections and message handlers (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    public class NetworkServerSimple
    {
        private AbstractTransportLayer transport;
        private readonly List<NetworkConnection> connectionList = new List<NetworkConnection>();
        private readonly Dictionary<short, NetworkMessageDelegate> messageHandlers = new Dictionary<short, NetworkMessageDelegate>();
        private readonly byte[] msgBuffer = new byte[65536];

        public int listenPort { get; private set; }
        public int serverHostId { get; private set; }
        public HostTopology hostTopology { get; private set; }
        public ReadOnlyCollection<NetworkConnection> connections { get { return connectionList.AsReadOnly(); } }
        public Dictionary<short, NetworkMessageDelegate> handlers { get { return messageHandlers; } }

        // The transport this server listens on: the one given, else TransportAdapter's at Listen time.
        public AbstractTransportLayer transportLayer
        {
            get { return transport ?? TransportAdapter.transportLayer; }
            set { transport = value; }
        }

        public NetworkServerSimple()
        {
            serverHostId = -1;
        }

        public bool Configure(HostTopology topology)
        {
            hostTopology = topology;
            return true;
        }

        public bool Listen(int serverListenPort, HostTopology topology)
        {
            if (topology != null) hostTopology = topology;
            if (hostTopology == null) hostTopology = HostTopology.Default();
            transport = transportLayer;
            try
            {
                if (!transport.IsStarted) transport.Init();
                serverHostId = transport.AddHost(hostTopology, serverListenPort);
            }
            catch (Exception e)
            {
                Debug.LogError("NetworkServerSimple: cannot listen on port " + serverListenPort + ": " + e.Message);
                serverHostId = -1;
            }
            if (serverHostId == -1) return false;
            listenPort = serverListenPort;
            return true;
        }

        /// <summary>
        /// Stores any handler as given, null included; UNet logs an error for a null handler and
        /// registers nothing.
        /// </summary>
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { messageHandlers[msgType] = handler; }

        public void ClearHandlers() { messageHandlers.Clear(); }

        public NetworkConnection FindConnection(int connectionId) { return connectionList.Find(c => c.connectionId == connectionId); }

        public void Disconnect(int connectionId)
        {
            NetworkConnection conn = FindConnection(connectionId);
            if (conn == null) return;
            conn.Disconnect();
            RemoveConnection(conn);
        }

        public void DisconnectAllConnections()
        {
            foreach (NetworkConnection conn in connectionList.ToArray()) Disconnect(conn.connectionId);
        }

        public void Stop()
        {
            DisconnectAllConnections();
            if (serverHostId != -1)
            {
                try
                {
                    transport.RemoveHost(serverHostId);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("NetworkServerSimple: removing host " + serverHostId + " failed: " + e.Message);
                }
            }
            serverHostId = -1;
        }

        public void Update()
        {
            if (serverHostId == -1 || !transport.IsStarted) return;
            for (int i = 0; i < 1000 && serverHostId != -1; i++)
            {
                int connectionId, channelId, receivedSize;
                byte error;
                NetworkEventType kind = transport.ReceiveFromHost(serverHostId, out connectionId, out channelId, msgBuffer, msgBuffer.Length, out receivedSize, out error);
                if (kind == NetworkEventType.Nothing) return;
                NetworkConnection conn = FindConnection(connectionId);
                switch (kind)
                {
                    case NetworkEventType.ConnectEvent:
                        if (error != 0) { OnConnectError(connectionId, error); break; }
                        if (conn != null) RemoveConnection(conn);
                        HandleConnect(connectionId);
                        break;
                    case NetworkEventType.DataEvent:
                        if (conn == null) break;
                        if (error != 0) { conn.lastError = (NetworkError)error; OnDataError(conn, error); break; }
                        OnData(conn, receivedSize, channelId);
                        break;
                    case NetworkEventType.DisconnectEvent:
                        if (conn == null) { if (error != 0) OnConnectError(connectionId, error); break; }
                        conn.lastError = (NetworkError)error;
                        RemoveConnection(conn);
                        OnDisconnected(conn);
                        break;
                }
            }
        }

        /// <summary>
        /// UNet's HandleConnect stores the connection and raises Connect only on the server side;
        /// sending a Connect message to the client is this stub's addition.
        /// </summary>
        private void HandleConnect(int connectionId)
        {
            string address;
            int port;
            Types.NetworkID network;
            Types.NodeID node;
            byte error;
            transport.GetConnectionInfo(serverHostId, connectionId, out address, out port, out network, out node, out error);
            NetworkConnection conn = new NetworkConnection();
            conn.Initialize(transport, address, serverHostId, connectionId);
            conn.SetHandlers(messageHandlers);
            conn.lastMessageTime = Time.time;
            connectionList.Add(conn);
            // Greets the client: a transport that learns of the connection from the first server data (Photon's) completes it with this.
            conn.Send(MsgType.Connect, new NetworkSystem.EmptyMessage());
            OnConnected(conn);
        }

        protected void RemoveConnection(NetworkConnection conn) { connectionList.Remove(conn); }

        public virtual void OnConnectError(int connectionId, byte error)
        {
            Debug.LogError("NetworkServerSimple: connection " + connectionId + " failed: " + (NetworkError)error);
        }

        public virtual void OnDataError(NetworkConnection conn, byte error)
        {
            Debug.LogError("NetworkServerSimple: data error " + (NetworkError)error + " on " + conn);
        }

        public virtual void OnConnected(NetworkConnection conn) { conn.InvokeHandlerNoData(MsgType.Connect); }

        public virtual void OnDisconnected(NetworkConnection conn)
        {
            if (conn.lastError != NetworkError.Ok && conn.lastError != NetworkError.Timeout) conn.InvokeError((int)conn.lastError);
            conn.InvokeHandlerNoData(MsgType.Disconnect);
        }

        public virtual void OnData(NetworkConnection conn, int receivedSize, int channelId) { conn.TransportReceive(msgBuffer, receivedSize, channelId); }
    }
}
