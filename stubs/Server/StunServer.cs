// Stand-in for a public STUN server (RFC 5389 binding) on loopback UDP: a binding request is answered with a binding
// success response whose first attribute is an XOR-MAPPED-ADDRESS holding the address and port the request came from.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StubServer
{
    public class StunServer
    {
        private const ushort BindingRequest = 0x0001, BindingSuccess = 0x0101, XorMappedAddress = 0x0020;
        private const uint MagicCookie = 0x2112A442;

        private UdpClient udp;

        /// <summary>Where to write what happens; null: silent.</summary>
        public TextWriter Log;

        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (0: a free port, see Port).</summary>
        public void Start(int port)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            Thread t = new Thread(Loop) { IsBackground = true, Name = "StunServer " + Port };
            t.Start();
        }

        public void Stop()
        {
            if (udp != null)
                udp.Close();
        }

        private void Loop()
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue; // an ICMP error for an earlier answer
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                byte[] answer = Answer(request, from);
                if (answer == null)
                    continue;
                if (Log != null)
                    Log.WriteLine("[stun:" + Port + "] binding request from " + from);
                try
                {
                    udp.Send(answer, answer.Length, from);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>The binding success response to a binding request, or null when the datagram is not one.</summary>
        public static byte[] Answer(byte[] request, IPEndPoint from)
        {
            if (request.Length < 20 || ReadU16(request, 0) != BindingRequest || ReadU32(request, 4) != MagicCookie
                || from.AddressFamily != AddressFamily.InterNetwork)
                return null;
            byte[] r = new byte[32];
            WriteU16(r, 0, BindingSuccess);
            WriteU16(r, 2, 12);
            WriteU32(r, 4, MagicCookie);
            Buffer.BlockCopy(request, 8, r, 8, 12);
            WriteU16(r, 20, XorMappedAddress);
            WriteU16(r, 22, 8);
            r[24] = 0;
            r[25] = 0x01; // IPv4
            WriteU16(r, 26, (ushort)(from.Port ^ (MagicCookie >> 16)));
            byte[] ip = from.Address.GetAddressBytes();
            WriteU32(r, 28, (uint)(ip[0] << 24 | ip[1] << 16 | ip[2] << 8 | ip[3]) ^ MagicCookie);
            return r;
        }

        private static ushort ReadU16(byte[] b, int i) { return (ushort)(b[i] << 8 | b[i + 1]); }

        private static uint ReadU32(byte[] b, int i) { return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]); }

        private static void WriteU16(byte[] b, int i, ushort v) { b[i] = (byte)(v >> 8); b[i + 1] = (byte)v; }

        private static void WriteU32(byte[] b, int i, uint v) { WriteU16(b, i, (ushort)(v >> 16)); WriteU16(b, i + 2, (ushort)v); }
    }
}
