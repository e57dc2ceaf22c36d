// Stand-in for UNet's NetworkClient: a connection to a server over the transport layer (or the host's local one) (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        private enum ConnectState { None, Pending, Connecting, Connected, Disconnected }

        public static List<NetworkClient> allClients = new List<NetworkClient>();

        // The transport host this client reads from; -1 until a host is opened (PhotonNetworkManager sets it to its punched host).
        private int m_ClientId = -1;
        private ConnectState state = ConnectState.None;
        private AbstractTransportLayer transport;
        private MatchInfo relayMatch;
        private LocalConnection localToServer;
        private readonly Dictionary<short, NetworkMessageDelegate> messageHandlers = new Dictionary<short, NetworkMessageDelegate>();
        private readonly byte[] msgBuffer = new byte[65536];

        public NetworkConnection connection { get; private set; }
        public HostTopology hostTopology { get; private set; }
        public string serverIp { get; private set; }
        public int serverPort { get; private set; }
        public bool isConnected { get { return state == ConnectState.Connected; } }

        public NetworkClient()
        {
            allClients.Add(this);
        }

        public bool Configure(HostTopology topology)
        {
            hostTopology = topology;
            return true;
        }

        /// <summary>
        /// Stores any handler as given, null included, replacing an earlier one for that type;
        /// UNet's NetworkClient logs an error for a null handler and registers nothing.
        /// </summary>
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { messageHandlers[msgType] = handler; }

        // The transport connect runs on the next network update, so a host id set after Connect is the one used.
        public void Connect(string serverIp, int serverPort)
        {
            this.serverIp = serverIp;
            this.serverPort = serverPort;
            relayMatch = null;
            BeginConnect();
        }

        public void Connect(MatchInfo matchInfo)
        {
            serverIp = matchInfo.address;
            serverPort = matchInfo.port;
            relayMatch = matchInfo;
            BeginConnect();
        }

        private void BeginConnect()
        {
            if (!allClients.Contains(this)) allClients.Add(this);
            transport = TransportAdapter.transportLayer;
            connection = new NetworkConnection();
            connection.SetHandlers(messageHandlers);
            state = ConnectState.Pending;
            NetworkUpdater.Ensure();
        }

        internal void ConnectLocalServer()
        {
            if (!allClients.Contains(this)) allClients.Add(this);
            localToServer = NetworkServer.AddLocalClient(this);
            connection = localToServer;
            connection.SetHandlers(messageHandlers);
            connection.lastMessageTime = Time.time;
            state = ConnectState.Connected;
            NetworkUpdater.Ensure();
            connection.InvokeHandlerNoData(MsgType.Connect);
        }

        public bool Send(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, 0); }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (state != ConnectState.Connected || connection == null)
            {
                Debug.LogError("NetworkClient: send of message " + msgType + " while not connected");
                return false;
            }
            return connection.SendByChannel(msgType, msg, channelId);
        }

        public void Disconnect()
        {
            state = ConnectState.Disconnected;
            if (connection != null)
            {
                connection.Disconnect();
                connection.Dispose();
            }
        }

        public void Shutdown()
        {
            if (state == ConnectState.Connected || state == ConnectState.Connecting) Disconnect();
            if (m_ClientId != -1 && transport != null && localToServer == null)
            {
                try
                {
                    transport.RemoveHost(m_ClientId);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("NetworkClient: removing host " + m_ClientId + " failed: " + e.Message);
                }
            }
            m_ClientId = -1;
            state = ConnectState.None;
            allClients.Remove(this);
        }

        public static void ShutdownAll()
        {
            foreach (NetworkClient client in allClients.ToArray()) client.Shutdown();
        }

        internal void Update()
        {
            if (localToServer != null)
            {
                if (state == ConnectState.Connected) localToServer.DeliverIncoming();
                return;
            }
            if (transport == null || !transport.IsStarted) return;
            if (state == ConnectState.Pending) StartTransportConnect();
            if (state != ConnectState.Connecting && state != ConnectState.Connected) return;

            for (int i = 0; i < 1000 && (state == ConnectState.Connecting || state == ConnectState.Connected); i++)
            {
                int connectionId, channelId, receivedSize;
                byte error;
                NetworkEventType kind = transport.ReceiveFromHost(m_ClientId, out connectionId, out channelId, msgBuffer, msgBuffer.Length, out receivedSize, out error);
                if (kind == NetworkEventType.Nothing) return;
                if (connectionId != connection.connectionId) continue;
                connection.lastError = (NetworkError)error;
                switch (kind)
                {
                    case NetworkEventType.ConnectEvent:
                        if (error != 0) { connection.InvokeError(error); break; }
                        state = ConnectState.Connected;
                        connection.lastMessageTime = Time.time;
                        connection.InvokeHandlerNoData(MsgType.Connect);
                        break;
                    case NetworkEventType.DataEvent:
                        if (error != 0) { connection.InvokeError(error); break; }
                        connection.TransportReceive(msgBuffer, receivedSize, channelId);
                        break;
                    case NetworkEventType.DisconnectEvent:
                        state = ConnectState.Disconnected;
                        if (error != 0 && error != (byte)NetworkError.Timeout) connection.InvokeError(error);
                        connection.InvokeHandlerNoData(MsgType.Disconnect);
                        break;
                }
            }
        }

        private void StartTransportConnect()
        {
            byte error = 0;
            int connectionId = 0;
            try
            {
                if (m_ClientId == -1) m_ClientId = transport.AddHost(hostTopology ?? HostTopology.Default(), 0);
                if (m_ClientId != -1)
                {
                    if (relayMatch != null)
                        connectionId = transport.ConnectToNetworkPeer(m_ClientId, serverIp, serverPort, 0, 0, relayMatch.networkId, Utility.GetSourceID(), relayMatch.nodeId, out error);
                    else
                        connectionId = transport.Connect(m_ClientId, serverIp, serverPort, 0, out error);
                }
                else error = (byte)NetworkError.NoResources;
            }
            catch (Exception e)
            {
                Debug.LogError("NetworkClient: connect to " + serverIp + ":" + serverPort + " failed: " + e.Message);
                error = (byte)NetworkError.WrongOperation;
            }
            connection.Initialize(transport, serverIp, m_ClientId, connectionId);
            if (error != 0)
            {
                state = ConnectState.Disconnected;
                connection.lastError = (NetworkError)error;
                connection.InvokeError(error);
                return;
            }
            state = ConnectState.Connecting;
        }
    }
}
