// Stand-in for the patched UNet's NetworkManager: server/client/host start and stop, its matchmaker component and the On… callbacks (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public int networkPort = 7777;
        public string networkAddress = "localhost";
        public int maxConnections = 4;
        public bool customConfig;
        public List<QosType> channels = new List<QosType>();
        public NetworkMatch matchMaker;
        public MatchInfo matchInfo;
        public List<MatchInfoSnapshot> matches;
        public NetworkClient client;

        private ConnectionConfig m_ConnectionConfig = new ConnectionConfig();
        private GlobalConfig m_GlobalConfig = new GlobalConfig();
        private Type matchmakerType = typeof(NetworkMatch);

        public ConnectionConfig connectionConfig { get { return m_ConnectionConfig ?? (m_ConnectionConfig = new ConnectionConfig()); } }
        public GlobalConfig globalConfig { get { return m_GlobalConfig ?? (m_GlobalConfig = new GlobalConfig()); } }
        public bool isNetworkActive { get; private set; }

        // The matchmaker component StartMatchMaker adds: a NetworkMatch subclass (a CustomMatchmaker).
        public void RegisterMatchmakerType(Type type)
        {
            if (type == null || !typeof(NetworkMatch).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("Not a matchmaker type: " + type);
            matchmakerType = type;
        }

        public void StartMatchMaker()
        {
            if (matchMaker != null) return;
            if (matchmakerType.IsAbstract)
            {
                Debug.LogError("NetworkManager: no matchmaker registered (RegisterMatchmakerType)");
                return;
            }
            matchMaker = (NetworkMatch)gameObject.AddComponent(matchmakerType);
        }

        public void StopMatchMaker()
        {
            if (matchMaker != null) Destroy(matchMaker);
            matchMaker = null;
        }

        private HostTopology BuildTopology()
        {
            ConnectionConfig config = connectionConfig;
            if (!customConfig || channels == null)
            {
                config = new ConnectionConfig();
                config.AddChannel(QosType.ReliableSequenced);
                config.AddChannel(QosType.Unreliable);
            }
            else
            {
                config.Channels.Clear();
                foreach (QosType channel in channels) config.AddChannel(channel);
            }
            return new HostTopology(config, maxConnections);
        }

        public bool StartServer(MatchInfo info)
        {
            if (info != null) matchInfo = info;
            NetworkServer.Configure(BuildTopology());
            if (!NetworkServer.Listen(networkPort))
            {
                Debug.LogError("NetworkManager: StartServer listen on port " + networkPort + " failed");
                return false;
            }
            // Only Connect, Disconnect and Error get server handlers here; UNet's NetworkManager
            // also registers Ready, AddPlayer and RemovePlayer.
            NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Error, m => OnServerError(m.conn, m.ReadMessage<ErrorMessage>().errorCode));
            isNetworkActive = true;
            return true;
        }

        public NetworkClient StartHost(MatchInfo info)
        {
            if (!StartServer(info)) return null;
            if (client != null) client.Shutdown();
            client = new NetworkClient();
            RegisterClientHandlers(client);
            client.ConnectLocalServer();
            return client;
        }

        public NetworkClient StartClient(MatchInfo info)
        {
            if (info != null) matchInfo = info;
            if (client != null) client.Shutdown();
            client = new NetworkClient();
            client.Configure(BuildTopology());
            RegisterClientHandlers(client);
            if (info != null) client.Connect(info);
            else client.Connect(networkAddress, networkPort);
            isNetworkActive = true;
            return client;
        }

        public void UseExternalClient(NetworkClient externalClient)
        {
            client = externalClient;
            RegisterClientHandlers(client);
            isNetworkActive = true;
        }

        /// <summary>
        /// Only Disconnect and Error are registered here, and the stub has no OnClientConnect;
        /// UNet's NetworkManager also handles the client's Connect, NotReady and Scene messages.
        /// </summary>
        private void RegisterClientHandlers(NetworkClient c)
        {
            c.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
            c.RegisterHandler(MsgType.Error, m => OnClientError(m.conn, m.ReadMessage<ErrorMessage>().errorCode));
        }

        public void StopHost()
        {
            StopServer();
            StopClient();
        }

        // Stopping a server that hosts a match also takes the match down.
        public void StopServer()
        {
            if (!NetworkServer.active) return;
            NetworkServer.Shutdown();
            isNetworkActive = false;
            if (matchMaker != null && matchInfo != null)
            {
                try
                {
                    matchMaker.DestroyMatch(matchInfo.networkId, matchInfo.domain, OnDestroyMatch);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("NetworkManager: destroying match " + matchInfo.networkId + " failed: " + e.Message);
                }
            }
            matchInfo = null;
        }

        public void StopClient()
        {
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            if (!NetworkServer.active) isNetworkActive = false;
        }

        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success) StartHost(matchInfo);
            else Debug.LogError("NetworkManager: create match failed: " + extendedInfo);
        }

        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success) StartClient(matchInfo);
            else Debug.LogError("NetworkManager: join match failed: " + extendedInfo);
        }

        public virtual void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList)
        {
            matches = matchList;
        }

        public virtual void OnDestroyMatch(bool success, string extendedInfo)
        {
            if (!success) Debug.LogWarning("NetworkManager: destroy match failed: " + extendedInfo);
        }

        public virtual void OnDropConnection(bool success, string extendedInfo)
        {
            if (!success) Debug.LogWarning("NetworkManager: drop connection failed: " + extendedInfo);
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
            Debug.Log("NetworkManager: client connected: " + conn);
        }

        /// <summary>
        /// Only logs here; UNet's OnServerDisconnect also destroys the player objects owned by the
        /// connection before it logs.
        /// </summary>
        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            if (conn.lastError != NetworkError.Ok) Debug.LogWarning("NetworkManager: client " + conn.connectionId + " disconnected: " + conn.lastError);
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode)
        {
            Debug.LogError("NetworkManager: server error " + (NetworkError)errorCode + " on " + conn);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
            if (conn.lastError != NetworkError.Ok) Debug.LogWarning("NetworkManager: client disconnected: " + conn.lastError);
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode)
        {
            Debug.LogError("NetworkManager: client error " + (NetworkError)errorCode + " on " + conn);
        }
    }
}
