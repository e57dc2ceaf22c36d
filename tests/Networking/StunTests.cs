using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using stuncsharp;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    // STUN binding against the loopback STUN stand-in, and PunchManager ping/pong between loopback sockets.
    public class StunTests : IDisposable
    {
        private readonly StubServer.StunServer stunServer = new StubServer.StunServer();
        private readonly string stunBefore;

        public StunTests()
        {
            Environment.SetEnvironmentVariable("UNITY_NETWORK_IP", "127.0.0.1");
            stunServer.Start(0);
            PhotonThunderConfig config = PhotonUtils.getThunderConfig();
            Assert.NotNull(config); // without it StunManager would ask the public default server
            stunBefore = config.stunServer;
            config.stunServer = "127.0.0.1:" + stunServer.Port;
        }

        public void Dispose()
        {
            PhotonUtils.getThunderConfig().stunServer = stunBefore;
            stunServer.Stop();
        }

        [Fact]
        public void GetStunInfoAnswersThisMachinesEndpointAsTheServerSawIt()
        {
            IPEndPoint local = null, external = null;
            UdpClient socket = null;
            ManualResetEventSlim answered = new ManualResetEventSlim();
            // The callback may come from another thread, so the test blocks on an event for up to
            // 5 seconds.
            new StunManager().getStunInfo((i, e, c) => { local = i; external = e; socket = c; answered.Set(); });

            Assert.True(answered.Wait(5000));
            // With no NAT on loopback, the server sees this machine's own address and the same
            // endpoint the socket is bound to.
            Assert.Equal(Network.player.ipAddress, external.Address.ToString());
            Assert.Equal(local, external);
            // The socket handed back is the one bound to that endpoint, so the test owns it and
            // closes it.
            Assert.Equal(local, socket.Client.LocalEndPoint);
            socket.Close();
        }

        [Fact]
        public void HeaderDecodesTheBigEndianFieldsItEncodes()
        {
            byte[] id = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            // The header starts zeroed, so each asserted field must come from decode.
            StunMsgHeader read = new StunMsgHeader(0, 0, 0, new byte[12]);
            // Encodes type 0x0001, length 8, magic 0x2112a442 and a twelve-byte id; decode must
            // return each one unchanged.
            read.decode(new StunMsgHeader(0x0001, 8, 0x2112a442, id).encode());
            Assert.Equal(0x0001u, read.type);
            Assert.Equal(8u, read.length);
            Assert.Equal(0x2112a442u, read.magic);
            Assert.Equal(id, read.ts_id);
        }

        /// <summary>
        /// Loopback port 0 lets the OS choose a free port.
        /// </summary>
        private static UdpClient Bind()
        {
            return new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        }

        [Fact]
        public void TwoPunchManagersEndWithEachOthersEndpoint()
        {
            UdpClient a = Bind(), b = Bind();
            IPEndPoint aEnd = (IPEndPoint)a.Client.LocalEndPoint, bEnd = (IPEndPoint)b.Client.LocalEndPoint;
            PunchManager aPunch = new PunchManager(), bPunch = new PunchManager();
            // Each manager is given the other's endpoint as both addresses, plus the id its
            // callback must report: a expects 2 and b expects 1.
            aPunch.RegisterRemoteData(bEnd, bEnd, 2);
            bPunch.RegisterRemoteData(aEnd, aEnd, 1);
            IPEndPoint aSaw = null, bSaw = null;
            UdpClient aSocket = null;
            int aRemoteId = 0;
            aPunch.StartPunch(a, (s, r, id) => { aSocket = s; aSaw = r; aRemoteId = id; });
            bPunch.StartPunch(b, (s, r, id) => bSaw = r);

            Stopwatch clock = Stopwatch.StartNew();
            // Stops once both callbacks have run, or after 10 seconds.
            while ((aSaw == null || bSaw == null) && clock.Elapsed.TotalSeconds < 10)
            {
                aPunch.Service();
                bPunch.Service();
                Thread.Sleep(20);
            }
            Assert.Equal(bEnd, aSaw);
            Assert.Equal(aEnd, bSaw);
            // On success, the callback returns the same socket that StartPunch was given.
            Assert.Same(a, aSocket);
            Assert.Equal(2, aRemoteId);
            a.Close();
            b.Close();
        }

        [Fact]
        public void PunchWithASilentPeerEndsWithNullsAfterItsTimeout()
        {
            UdpClient a = Bind(), silent = Bind();
            // This socket is bound but never read from or sent on.
            IPEndPoint silentEnd = (IPEndPoint)silent.Client.LocalEndPoint;
            PunchManager punch = new PunchManager();
            punch.RegisterRemoteData(silentEnd, silentEnd, 7);
            bool ended = false;
            // Preset to non-null values, so the asserts show that the callback set them to null.
            UdpClient socket = a;
            IPEndPoint remote = silentEnd;
            int remoteId = 0;
            punch.StartPunch(a, (s, r, id) => { ended = true; socket = s; remote = r; remoteId = id; });

            Stopwatch clock = Stopwatch.StartNew();
            while (!ended && clock.Elapsed.TotalSeconds < 25)
            {
                punch.Service();
                Thread.Sleep(50);
            }
            Assert.True(ended);
            // The timeout must fall between 14 seconds and the loop's 25-second limit.
            Assert.True(clock.Elapsed.TotalSeconds > 14);
            Assert.Null(socket);
            Assert.Null(remote);
            // The registered id is passed through even when the punch fails.
            Assert.Equal(7, remoteId);
            silent.Close();
            a.Close(); // its receive is still pending: the socket's end stops it quietly
        }
    }
}
