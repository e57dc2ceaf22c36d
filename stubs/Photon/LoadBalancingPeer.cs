// Stand-in for Photon's ExitGames.Client.Photon.LoadBalancing.LoadBalancingPeer: the connection to the (loopback) server.
// A socket thread reads the server's messages and queues them with the connection's status changes; LoadBalancingClient.Service dispatches them.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using PhotonStandIn;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingPeer
    {
        private class Connection
        {
            public TcpClient tcp;
            public NetworkStream stream;
            public volatile bool closed;
            public int reported;
        }

        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly ConcurrentQueue<object> incoming = new ConcurrentQueue<object>();
        private volatile Connection current;
        private long lastPing;

        /// <summary>The stand-in talks TCP to the loopback server whatever the protocol.</summary>
        internal LoadBalancingPeer(ConnectionProtocol protocol)
        {
        }

        /// <summary>Kept for the callers; the loopback TCP stream is checked by TCP itself.</summary>
        public bool CrcEnabled { get; set; }

        /// <summary>Milliseconds of the last ping to the server and back.</summary>
        public int RoundTripTime { get; private set; }

        internal bool IsConnected
        {
            get { Connection c = current; return c != null && c.stream != null && !c.closed; }
        }

        /// <summary>Starts connecting to "host:port" (defaultPort when the address has none); the outcome comes as a status.</summary>
        internal bool Connect(string address, int defaultPort)
        {
            Disconnect(false);
            string host = address;
            int port = defaultPort;
            int colon = address.LastIndexOf(':');
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out port))
                host = address.Substring(0, colon);
            else
                port = defaultPort;

            Connection conn = new Connection();
            current = conn;
            Thread t = new Thread(() => Run(conn, host, port));
            t.IsBackground = true;
            t.Name = "Photon peer " + address;
            t.Start();
            return true;
        }

        private void Run(Connection conn, string host, int port)
        {
            try
            {
                conn.tcp = new TcpClient();
                conn.tcp.NoDelay = true;
                conn.tcp.Connect(host, port);
                conn.stream = conn.tcp.GetStream();
            }
            catch (Exception)
            {
                if (!conn.closed && Interlocked.Exchange(ref conn.reported, 1) == 0)
                {
                    incoming.Enqueue(StatusCode.ExceptionOnConnect);
                    incoming.Enqueue(StatusCode.Disconnect);
                }
                return;
            }
            if (conn.closed)
            {
                conn.tcp.Close();
                return;
            }
            incoming.Enqueue(StatusCode.Connect);
            try
            {
                byte[] frame;
                while ((frame = WireMessage.ReadFrame(conn.stream)) != null)
                {
                    WireMessage m = WireMessage.FromBytes(frame);
                    if (m.Kind == WireMessage.Pong)
                        RoundTripTime = (int)(clock.ElapsedMilliseconds - m.Stamp);
                    else if (!conn.closed)
                        incoming.Enqueue(m);
                }
            }
            catch (Exception)
            {
            }
            if (!conn.closed && Interlocked.Exchange(ref conn.reported, 1) == 0)
            {
                incoming.Enqueue(StatusCode.DisconnectByServer);
                incoming.Enqueue(StatusCode.Disconnect);
            }
            conn.tcp.Close();
        }

        /// <summary>Closes the connection; when reported, a Disconnect status follows.</summary>
        internal void Disconnect(bool report)
        {
            Connection conn = current;
            current = null;
            if (conn == null)
                return;
            conn.closed = true;
            if (Interlocked.Exchange(ref conn.reported, 1) == 0 && report)
                incoming.Enqueue(StatusCode.Disconnect);
            if (conn.tcp != null)
                conn.tcp.Close();
        }

        internal void Enqueue(object item)
        {
            incoming.Enqueue(item);
        }

        internal bool TryDequeue(out object item)
        {
            return incoming.TryDequeue(out item);
        }

        /// <summary>Thread-safe: sends one message; false when not connected.</summary>
        internal bool Send(WireMessage message)
        {
            Connection conn = current;
            if (conn == null || conn.stream == null || conn.closed)
                return false;
            byte[] body = message.ToBytes();
            try
            {
                lock (conn)
                    WireMessage.WriteFrame(conn.stream, body);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Keeps the connection alive (a ping the server answers, which also measures RoundTripTime); never throws.</summary>
        public bool SendAcksOnly()
        {
            WireMessage ping = new WireMessage(WireMessage.Ping, 0);
            ping.Stamp = clock.ElapsedMilliseconds;
            return Send(ping);
        }

        internal void KeepAlive()
        {
            long now = clock.ElapsedMilliseconds;
            if (now - Interlocked.Read(ref lastPing) < 1000 || !IsConnected)
                return;
            Interlocked.Exchange(ref lastPing, now);
            SendAcksOnly();
        }
    }
}
