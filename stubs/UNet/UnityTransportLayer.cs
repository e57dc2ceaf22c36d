// Stand-in for the patched UNet's UnityTransportLayer: UNet's own transport, here a small UDP transport on sockets (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    // Datagram: [kind][channel][payload]. A connect request is repeated every ConnectTimeout ms up to MaxConnectionAttempt times;
    // connected peers ping each other every PingTimeout ms and are dropped after DisconnectTimeout ms of silence.
    public class UnityTransportLayer : AbstractTransportLayer
    {
        private const byte CONNECT = 1, ACCEPT = 2, DATA = 3, DISCONNECT = 4, PING = 5, PONG = 6;

        private class Peer
        {
            public int id;
            public IPEndPoint remote;
            public bool connected;
            public int attempts;
            public long lastSend, lastReceive;
            public int rtt;
        }

        private class Event
        {
            public NetworkEventType type;
            public int connectionId, channelId;
            public byte[] data;
            public NetworkError error;
        }

        private class Host
        {
            public int id;
            public Socket socket;
            public HostTopology topology;
            public int nextConnectionId = 1;
            public readonly Dictionary<int, Peer> peers = new Dictionary<int, Peer>();
            public readonly Queue<Event> events = new Queue<Event>();
        }

        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Dictionary<int, Host> hosts = new Dictionary<int, Host>();
        private readonly byte[] datagram = new byte[65536];
        private int nextHostId = 1;
        private bool started;

        public override bool IsStarted { get { return started; } }

        public override void Init(GlobalConfig config)
        {
            NetworkTransport.Init(config);
            started = true;
        }

        public override void Shutdown()
        {
            foreach (Host host in hosts.Values) host.socket.Close();
            hosts.Clear();
            started = false;
        }

        public override int AddHost(HostTopology topology, int port, string ip)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Blocking = false;
                socket.Bind(new IPEndPoint(string.IsNullOrEmpty(ip) ? IPAddress.Any : IPAddress.Parse(ip), port));
            }
            catch (Exception e)
            {
                socket.Close();
                Debug.LogError("UnityTransportLayer: cannot open UDP port " + port + ": " + e.Message);
                return -1;
            }
            Host host = new Host { id = nextHostId++, socket = socket, topology = topology ?? HostTopology.Default() };
            hosts[host.id] = host;
            return host.id;
        }

        public override bool RemoveHost(int hostId)
        {
            Host host;
            if (!hosts.TryGetValue(hostId, out host)) return false;
            foreach (Peer peer in host.peers.Values) SendRaw(host, peer, DISCONNECT, 0, null, 0);
            host.socket.Close();
            hosts.Remove(hostId);
            return true;
        }

        public override int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            Host host;
            error = (byte)NetworkError.Ok;
            if (!hosts.TryGetValue(hostId, out host))
            {
                error = (byte)NetworkError.WrongHost;
                return 0;
            }
            IPAddress ip;
            if (address == "localhost") ip = IPAddress.Loopback;
            else if (!IPAddress.TryParse(address, out ip))
            {
                error = (byte)NetworkError.WrongOperation;
                return 0;
            }
            Peer peer = new Peer { id = host.nextConnectionId++, remote = new IPEndPoint(ip, port), lastReceive = clock.ElapsedMilliseconds };
            host.peers[peer.id] = peer;
            peer.attempts = 1;
            SendRaw(host, peer, CONNECT, 0, null, 0);
            return peer.id;
        }

        public override void Disconnect(int hostId, int connectionId, out byte error)
        {
            Host host;
            Peer peer;
            if (!FindPeer(hostId, connectionId, out host, out peer, out error)) return;
            SendRaw(host, peer, DISCONNECT, 0, null, 0);
            host.peers.Remove(connectionId);
        }

        public override bool Send(int hostId, int connectionId, int channelId, byte[] bytes, int numBytes, out byte error)
        {
            Host host;
            Peer peer;
            if (!FindPeer(hostId, connectionId, out host, out peer, out error)) return false;
            if (!peer.connected)
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            // Every channel sends one unacknowledged datagram whatever its QosType, so there is no
            // retransmission, ordering or fragmentation, unlike Unity's reliable, sequenced and
            // fragmented channels; only the channel index is checked, against the default config's
            // ChannelCount.
            if (channelId < 0 || channelId >= Math.Max(1, host.topology.DefaultConfig.ChannelCount))
            {
                error = (byte)NetworkError.WrongChannel;
                return false;
            }
            // The only size limit is the 64 KiB datagram buffer less the two header bytes, not the
            // PacketSize and fragment limits that Unity applies per channel.
            if (numBytes > datagram.Length - 2)
            {
                error = (byte)NetworkError.MessageToLong;
                return false;
            }
            return SendRaw(host, peer, DATA, channelId, bytes, numBytes);
        }

        public override NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = channelId = receivedSize = 0;
            error = (byte)NetworkError.Ok;
            Host host;
            if (!hosts.TryGetValue(hostId, out host))
            {
                error = (byte)NetworkError.WrongHost;
                return NetworkEventType.Nothing;
            }
            // Incoming datagrams, connect retries, pings and timeouts are handled only inside this
            // call, unlike Unity's native transport, which runs on its own threads; a host that is
            // never polled neither answers peers nor times them out.
            Pump(host);
            if (host.events.Count == 0) return NetworkEventType.Nothing;

            Event e = host.events.Dequeue();
            connectionId = e.connectionId;
            channelId = e.channelId;
            error = (byte)e.error;
            if (e.data != null)
            {
                if (e.data.Length > bufferSize)
                {
                    error = (byte)NetworkError.MessageToLong;
                    return NetworkEventType.DataEvent;
                }
                Array.Copy(e.data, buffer, e.data.Length);
                receivedSize = e.data.Length;
            }
            return e.type;
        }

        public override void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
        {
            Host host;
            Peer peer;
            network = NetworkID.Invalid;
            dstNode = NodeID.Invalid;
            address = "";
            port = 0;
            if (!FindPeer(hostId, connectionId, out host, out peer, out error)) return;
            address = peer.remote.Address.ToString();
            port = peer.remote.Port;
        }

        public override int GetCurrentRtt(int hostId, int connectionId, out byte error)
        {
            Host host;
            Peer peer;
            return FindPeer(hostId, connectionId, out host, out peer, out error) ? peer.rtt : 0;
        }

        private bool FindPeer(int hostId, int connectionId, out Host host, out Peer peer, out byte error)
        {
            peer = null;
            error = (byte)NetworkError.Ok;
            if (!hosts.TryGetValue(hostId, out host)) error = (byte)NetworkError.WrongHost;
            else if (!host.peers.TryGetValue(connectionId, out peer)) error = (byte)NetworkError.WrongConnection;
            return peer != null;
        }

        private bool SendRaw(Host host, Peer peer, byte kind, int channelId, byte[] payload, int length)
        {
            byte[] packet = new byte[length + 2];
            packet[0] = kind;
            packet[1] = (byte)channelId;
            if (length > 0) Array.Copy(payload, 0, packet, 2, length);
            try
            {
                host.socket.SendTo(packet, peer.remote);
                peer.lastSend = clock.ElapsedMilliseconds;
                return true;
            }
            catch (SocketException e)
            {
                Debug.LogWarning("UnityTransportLayer: send to " + peer.remote + " failed: " + e.SocketErrorCode);
                return false;
            }
        }

        private void Pump(Host host)
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            for (int count = 0; count < 1000; count++)
            {
                int length;
                try
                {
                    if (host.socket.Available == 0) break;
                    length = host.socket.ReceiveFrom(datagram, ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                if (length >= 2) Handle(host, (IPEndPoint)from, length);
            }
            Tick(host);
        }

        private void Handle(Host host, IPEndPoint from, int length)
        {
            Peer peer = null;
            foreach (Peer p in host.peers.Values)
                if (p.remote.Equals(from)) { peer = p; break; }
            byte kind = datagram[0];
            long now = clock.ElapsedMilliseconds;

            if (kind == CONNECT)
            {
                if (peer == null)
                {
                    if (host.peers.Count >= host.topology.MaxDefaultConnections) return;
                    peer = new Peer { id = host.nextConnectionId++, remote = from, connected = true, lastReceive = now };
                    host.peers[peer.id] = peer;
                    host.events.Enqueue(new Event { type = NetworkEventType.ConnectEvent, connectionId = peer.id });
                }
                SendRaw(host, peer, ACCEPT, 0, null, 0);
                return;
            }
            if (peer == null) return;
            peer.lastReceive = now;
            switch (kind)
            {
                case ACCEPT:
                case DATA:
                    if (!peer.connected)
                    {
                        // a lost ACCEPT: the first data from the peer we are connecting to accepts the connection too
                        peer.connected = true;
                        host.events.Enqueue(new Event { type = NetworkEventType.ConnectEvent, connectionId = peer.id });
                    }
                    if (kind == ACCEPT) return;
                    byte[] data = new byte[length - 2];
                    Array.Copy(datagram, 2, data, 0, data.Length);
                    host.events.Enqueue(new Event { type = NetworkEventType.DataEvent, connectionId = peer.id, channelId = datagram[1], data = data });
                    break;
                case DISCONNECT:
                    host.peers.Remove(peer.id);
                    host.events.Enqueue(new Event { type = NetworkEventType.DisconnectEvent, connectionId = peer.id });
                    break;
                case PING:
                    byte[] stamp = new byte[length - 2];
                    Array.Copy(datagram, 2, stamp, 0, stamp.Length);
                    SendRaw(host, peer, PONG, 0, stamp, stamp.Length);
                    break;
                case PONG:
                    if (length >= 10) peer.rtt = (int)(now - BitConverter.ToInt64(datagram, 2));
                    break;
            }
        }

        private void Tick(Host host)
        {
            ConnectionConfig config = host.topology.DefaultConfig;
            long now = clock.ElapsedMilliseconds;
            List<Peer> dropped = null;
            foreach (Peer peer in host.peers.Values)
            {
                if (!peer.connected)
                {
                    if (now - peer.lastSend < config.ConnectTimeout) continue;
                    if (peer.attempts >= Math.Max(1, (int)config.MaxConnectionAttempt)) (dropped = dropped ?? new List<Peer>()).Add(peer);
                    else
                    {
                        peer.attempts++;
                        SendRaw(host, peer, CONNECT, 0, null, 0);
                    }
                }
                else if (now - peer.lastReceive > config.DisconnectTimeout) (dropped = dropped ?? new List<Peer>()).Add(peer);
                else if (now - peer.lastSend >= config.PingTimeout) SendRaw(host, peer, PING, 0, BitConverter.GetBytes(now), 8);
            }
            if (dropped == null) return;
            foreach (Peer peer in dropped)
            {
                host.peers.Remove(peer.id);
                host.events.Enqueue(new Event { type = NetworkEventType.DisconnectEvent, connectionId = peer.id, error = NetworkError.Timeout });
            }
        }
    }
}
