using System;
using System.Net;
using System.Net.Sockets;
using ExitGames.Client.Photon.LoadBalancing;
using stuncsharp;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using Xunit;

namespace Tests
{
    // The relay setting: the negotiation between two StunClients on two Photon clients in one room of the loopback Photon server.
    public class StunClientTests : IDisposable
    {
        /// <summary>
        /// Filled by a completion callback; done marks that the callback ran, because the socket
        /// and endpoint in it may legitimately be null.
        /// </summary>
        private class Outcome
        {
            public bool done;
            public UdpClient socket;
            public IPEndPoint remote;
            public int remoteId;
        }

        private readonly StubServer.PhotonServer photonServer = new StubServer.PhotonServer();
        private readonly StubServer.StunServer stunServer = new StubServer.StunServer();
        /// <summary>
        /// The config's stunServer before the constructor replaced it; Dispose writes it back.
        /// </summary>
        private readonly string stunBefore;

        public StunClientTests()
        {
            // Process-wide, and Dispose does not reset it.
            Environment.SetEnvironmentVariable("UNITY_NETWORK_IP", "127.0.0.1");
            EngineHost.Reset();
            photonServer.Start(0);
            stunServer.Start(0);
            PhotonThunderConfig config = PhotonUtils.getThunderConfig();
            Assert.NotNull(config); // without it StunManager would ask the public default server
            stunBefore = config.stunServer;
            config.stunServer = "127.0.0.1:" + stunServer.Port;
        }

        public void Dispose()
        {
            PhotonUtils.getThunderConfig().stunServer = stunBefore;
            EngineHost.Reset();
            photonServer.Stop();
            stunServer.Stop();
        }

        /// <summary>
        /// Unlike UnetTestBase.Run, this services StunClients too; every object that is not a
        /// PhotonClient is cast to StunClient, so only those two types may be passed.
        /// </summary>
        private static bool Run(Func<bool> done, float seconds, params object[] serviced)
        {
            return EngineHost.RunRealtime(() =>
            {
                foreach (object o in serviced)
                {
                    if (o is PhotonClient)
                        ((PhotonClient)o).Update();
                    else
                        ((StunClient)o).Update();
                }
                return done();
            }, seconds);
        }

        // The host creates the room, then the other client joins it; each has its StunClient, set to relay, from the start.
        // Both end with the relay: the joiner with the host's id, the host with the joiner's.
        [Fact]
        public void WithRelayTheJoiningClientEndsWithNulls()
        {
            PhotonClient host = new PhotonClient("127.0.0.1", photonServer.Port.ToString());
            PhotonClient joiner = new PhotonClient("127.0.0.1", photonServer.Port.ToString());
            Outcome atHost = new Outcome(), atJoiner = new Outcome();
            StunClient hostStun = new StunClient(host, (s, r, id) => { atHost.done = true; atHost.remoteId = id; });
            StunClient joinerStun = new StunClient(joiner, (s, r, id) => { atJoiner.done = true; atJoiner.socket = s; atJoiner.remote = r; atJoiner.remoteId = id; });
            // Relay is set on both StunClients before either Photon client enters a room.
            hostStun.setRelay(true);
            joinerStun.setRelay(true);
            object[] serviced = { host, joiner, hostStun, joinerStun };
            // Both clients must be ready before the room operations start.
            Assert.True(Run(() => host.ready && joiner.ready, 10, serviced));

            host.OpCreateRoom("stun", new RoomOptions { MaxPlayers = 2 }, TypedLobby.Default);
            Assert.True(Run(() => host.CurrentRoom != null, 10, serviced));
            joiner.OpJoinRoom("stun");
            Assert.True(Run(() => joiner.CurrentRoom != null, 10, serviced));

            // Both callbacks must fire after the join, with all four objects serviced while
            // waiting.
            Assert.True(Run(() => atJoiner.done && atHost.done, 10, serviced));
            // In relay the joiner gets neither a socket nor an endpoint, only the host's actor id.
            Assert.Null(atJoiner.socket);
            Assert.Null(atJoiner.remote);
            Assert.Equal(host.LocalPlayer.ID, atJoiner.remoteId);
            Assert.Equal(joiner.LocalPlayer.ID, atHost.remoteId);
        }
    }

    // End to end: a host PhotonMatchmaker (StunAPI in punch mode) negotiates with a joining client's StunClient,
    // ends in its receiveChannel and offers the punched port (CONN_PUNCH) from the NATServer it starts there.
    public class PunchNegotiationTests : UnetTestBase
    {
        [Fact]
        public void HostMatchmakerEndsInReceiveChannelAndOffersThePunchedPort()
        {
            Environment.SetEnvironmentVariable("UNITY_NETWORK_IP", "127.0.0.1");
            StubServer.StunServer stunServer = new StubServer.StunServer();
            stunServer.Start(0);
            PhotonThunderConfig config = PhotonUtils.getThunderConfig();
            string stunBefore = config.stunServer;
            config.stunServer = "127.0.0.1:" + stunServer.Port;
            // Only stunServer needs restoring in finally: UnetTestBase's constructor sets
            // connectionType back to RELAY for the next test.
            config.connectionType = PhotonThunderConnectionType.PUNCH;
            try
            {
                PhotonNetworkManager manager;
                // The matchmaker services its own Photon client, so the following Run gets no bare
                // clients.
                PhotonMatchmaker host = StartMatchmaker(out manager);
                MatchInfo created = null;
                host.CreateMatch("punch", 2, true, "", "", "", 0, 0, (ok, info, match) => created = match);
                Assert.True(Run(() => created != null, 10));

                PhotonClient joiner = BareClient();
                UdpClient joinerSocket = null;
                IPEndPoint joinerSaw = null;
                StunClient joinerStun = new StunClient(joiner, (s, r, id) => { joinerSocket = s; joinerSaw = r; });
                int offeredPort = 0;
                // The CONN_PUNCH event carries the offered port as an int.
                joiner.OnEventAction += e => { if (e.Code == MessageCode.CONN_PUNCH) offeredPort = (int)e.Parameters[ParameterCode.CustomEventContent]; };
                joiner.OpJoinRoom("punch");

                // Run services only the joiner's Photon client, so the joiner's StunClient is
                // updated inside the condition.
                Assert.True(Run(() => { joinerStun.Update(); return offeredPort != 0 && joinerSaw != null; }, 15, joiner));
                // The endpoint the joiner's punch reached must use the port the host offered.
                Assert.Equal(offeredPort, joinerSaw.Port);
                // The callback hands the socket to the test, which closes it.
                joinerSocket.Close();
            }
            finally
            {
                config.stunServer = stunBefore;
                stunServer.Stop();
            }
        }
    }
}
