// Stand-in for the patched UNet's transport hooks: AbstractTransportLayer, TransportAdapter, NetworkTransport (headless engine; see README "Stand-ins").
using System.Net;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    // The NetworkTransport surface that NetworkServer/NetworkClient talk to; TransportAdapter.transportLayer picks the one in use.
    public abstract class AbstractTransportLayer
    {
        public abstract bool IsStarted { get; }

        public virtual void Init() { Init(null); }
        public abstract void Init(GlobalConfig config);
        public abstract void Shutdown();

        public virtual int AddHost(HostTopology topology) { return AddHost(topology, 0); }
        public virtual int AddHost(HostTopology topology, int port) { return AddHost(topology, port, null); }
        public abstract int AddHost(HostTopology topology, int port, string ip);
        public abstract bool RemoveHost(int hostId);

        public virtual int AddWebsocketHost(HostTopology topology, int port) { return AddWebsocketHost(topology, port, null); }
        /// <summary>
        /// Unlike Unity's NetworkTransport, which can open WebSocket hosts, a layer that does not
        /// override this logs an error and returns -1.
        /// </summary>
        public virtual int AddWebsocketHost(HostTopology topology, int port, string ip)
        {
            Debug.LogError(GetType().Name + ": WebSocket hosts are not supported");
            return -1;
        }

        public abstract int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error);

        public virtual int ConnectToNetworkPeer(int hostId, string address, int port, int exceptionConnectionId, int relaySlotId, NetworkID network, SourceID source, NodeID node, out byte error)
        {
            return Connect(hostId, address, port, exceptionConnectionId, out error);
        }

        public virtual int ConnectToNetworkPeer(int hostId, string address, int port, int exceptionConnectionId, int relaySlotId, NetworkID network, SourceID source, NodeID node, int bytesPerSec, float bucketSizeFactor, out byte error)
        {
            return ConnectToNetworkPeer(hostId, address, port, exceptionConnectionId, relaySlotId, network, source, node, out error);
        }

        public virtual int ConnectEndPoint(int hostId, EndPoint endPoint, int exceptionConnectionId, out byte error)
        {
            IPEndPoint ip = endPoint as IPEndPoint;
            if (ip == null)
            {
                error = (byte)NetworkError.WrongOperation;
                return 0;
            }
            return Connect(hostId, ip.Address.ToString(), ip.Port, exceptionConnectionId, out error);
        }

        public virtual bool DoesEndPointUsePlatformProtocols(EndPoint endPoint) { return !(endPoint is IPEndPoint); }

        public abstract void Disconnect(int hostId, int connectionId, out byte error);
        public abstract bool Send(int hostId, int connectionId, int channelId, byte[] bytes, int numBytes, out byte error);
        public abstract NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error);

        /// <summary>
        /// A layer that does not override this always reports Nothing with no error, unlike Unity's
        /// NetworkTransport, which returns the relay events it has queued.
        /// </summary>
        public virtual NetworkEventType ReceiveRelayEventFromHost(int hostId, out byte error)
        {
            error = 0;
            return NetworkEventType.Nothing;
        }

        public abstract void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error);

        public virtual string GetConnectionInfo(int hostId, int connectionId, out int port, out ulong network, out ushort dstNode, out byte error)
        {
            string address;
            NetworkID netId;
            NodeID node;
            GetConnectionInfo(hostId, connectionId, out address, out port, out netId, out node, out error);
            network = (ulong)netId;
            dstNode = (ushort)node;
            return address;
        }

        public abstract int GetCurrentRtt(int hostId, int connectionId, out byte error);

        // direction 0 = outgoing, 1 = incoming; a transport layer may count messages and bytes per message type.
        public virtual void SetPacketStat(int direction, int packetStatId, int numMsgs, int numBytes)
        {
        }
    }

    public static class TransportAdapter
    {
        public static AbstractTransportLayer transportLayer = new UnityTransportLayer();
        public static GlobalConfig globalConfig;

        public static void Init() { transportLayer.Init(globalConfig); }

        public static void Init(GlobalConfig config)
        {
            globalConfig = config;
            transportLayer.Init(config);
        }

        public static int AddHost(HostTopology topology, int port) { return transportLayer.AddHost(topology, port); }
    }

    // UNet's own (native) transport library entry; the transport layers call Init on it, so it never calls back into them.
    public static class NetworkTransport
    {
        public static bool IsStarted { get; private set; }
        public static GlobalConfig globalConfig { get; private set; }

        public static void Init() { Init(new GlobalConfig()); }

        public static void Init(GlobalConfig config)
        {
            // Only the config is kept and IsStarted set; unlike Unity's native Init, no transport
            // is started here.
            globalConfig = config ?? new GlobalConfig();
            IsStarted = true;
        }
    }
}
