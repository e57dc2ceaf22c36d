// Stand-in for UNet's NetworkConnection: one peer over a transport layer, dispatching received messages to the registered handlers (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkConnection : IDisposable
    {
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        public float lastMessageTime;
        public NetworkError lastError;
        public AbstractTransportLayer transportLayer;

        private Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        public bool isConnected { get { return hostId != -1; } }

        public virtual void Initialize(AbstractTransportLayer transport, string networkAddress, int networkHostId, int networkConnectionId)
        {
            transportLayer = transport;
            address = networkAddress;
            hostId = networkHostId;
            connectionId = networkConnectionId;
        }

        public void SetHandlers(Dictionary<short, NetworkMessageDelegate> handlers) { this.handlers = handlers; }

        public bool Send(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, 0); }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            byte[] bytes = writer.ToArray();
            if (transportLayer != null) transportLayer.SetPacketStat(0, msgType, 1, bytes.Length);
            return SendBytes(bytes, bytes.Length, channelId);
        }

        public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
        {
            if (transportLayer == null || hostId == -1)
            {
                lastError = NetworkError.WrongConnection;
                return false;
            }
            byte error;
            bool sent = transportLayer.Send(hostId, connectionId, channelId, bytes, numBytes, out error);
            lastError = (NetworkError)error;
            return sent && error == 0;
        }

        public virtual void Disconnect()
        {
            isReady = false;
            if (transportLayer == null || hostId == -1) return;
            byte error;
            try
            {
                transportLayer.Disconnect(hostId, connectionId, out error);
            }
            catch (Exception e)
            {
                Debug.LogWarning("NetworkConnection: disconnect of " + this + " failed: " + e.Message);
            }
        }

        // A received buffer holds one or more [ushort size][short msgType][payload] messages.
        public virtual void TransportReceive(byte[] bytes, int numBytes, int channelId)
        {
            int offset = 0;
            while (offset + 4 <= numBytes)
            {
                int size = bytes[offset] | (bytes[offset + 1] << 8);
                short msgType = (short)(bytes[offset + 2] | (bytes[offset + 3] << 8));
                if (offset + 4 + size > numBytes)
                {
                    Debug.LogError("NetworkConnection: truncated message " + msgType + " from " + this);
                    return;
                }
                // UNet's NetworkConnection dispatches every message type read from the buffer,
                // Connect included; skipping Connect is this stub's own rule, paired with the
                // Connect greeting that its NetworkServerSimple sends.
                lastMessageTime = Time.time;
                if (transportLayer != null) transportLayer.SetPacketStat(1, msgType, 1, size + 4);
                // Connect is raised by the transport's connect event; a server's greeting carrying it is not dispatched again.
                if (msgType != MsgType.Connect) InvokeHandler(msgType, new NetworkReader(bytes, offset + 4, size), channelId);
                offset += 4 + size;
            }
        }

        public bool InvokeHandlerNoData(short msgType) { return InvokeHandler(msgType, new NetworkReader(new byte[0]), 0); }

        public bool InvokeError(int errorCode)
        {
            NetworkWriter writer = new NetworkWriter();
            new NetworkSystem.ErrorMessage { errorCode = errorCode }.Serialize(writer);
            return InvokeHandler(MsgType.Error, new NetworkReader(writer.ToArray()), 0);
        }

        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            NetworkMessageDelegate handler;
            if (!handlers.TryGetValue(msgType, out handler))
            {
                if (msgType > MsgType.Highest || msgType == MsgType.Error) Debug.LogWarning("NetworkConnection: no handler for message " + msgType + " from " + this);
                return false;
            }
            handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId });
            return true;
        }

        public virtual void Dispose()
        {
            hostId = -1;
            isReady = false;
        }

        /// <summary>
        /// UNet's ToString also appends the channel count after isReady.
        /// </summary>
        public override string ToString()
        {
            return string.Format("hostId: {0} connectionId: {1} isReady: {2}", hostId, connectionId, isReady);
        }
    }

    // The host's own client and the server talk through a pair of local connections; messages are queued and
    // delivered on the next network update, like the remote ones.
    internal class LocalConnection : NetworkConnection
    {
        public LocalConnection peer;
        public readonly Queue<byte[]> incoming = new Queue<byte[]>();

        public override bool SendBytes(byte[] bytes, int numBytes, int channelId)
        {
            if (peer == null)
            {
                lastError = NetworkError.WrongConnection;
                return false;
            }
            byte[] copy = new byte[numBytes];
            Array.Copy(bytes, copy, numBytes);
            peer.incoming.Enqueue(copy);
            return true;
        }

        public void DeliverIncoming()
        {
            while (incoming.Count > 0 && hostId != -1)
            {
                byte[] bytes = incoming.Dequeue();
                TransportReceive(bytes, bytes.Length, 0);
            }
        }

        public override void Disconnect()
        {
            isReady = false;
            if (peer != null) peer.peer = null;
            peer = null;
        }
    }
}
