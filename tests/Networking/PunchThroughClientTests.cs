/*
 * Runs the punch path over loopback UDP. A NATServer on its own UnityTransportLayer listens on a
 * free port, and a PhotonNetworkManager given a punched PhotonMatchInfo connects to it from a
 * second chosen port. Messages are handled through UNet's static NetworkServer, which must hold
 * the NATServer's connection. Traffic is checked in both directions, and the connection's peer
 * port must equal the punched client port.
 */
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Xunit;

namespace Tests
{
    // The punch path: a match joined with a punched address makes PhotonNetworkManager connect a UDP client from the
    // punched local port to the host's NATServer, which hands the connection to the game's NetworkServer.
    public class PunchThroughClientTests : UnetTestBase
    {
        /// <summary>
        /// Binding port 0 makes the OS choose a free port; the probe is released on dispose, so the
        /// port is only likely to stay free.
        /// </summary>
        private static int FreeUdpPort()
        {
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void PunchedMatchConnectsFromThePunchedPortToTheNatServer()
        {
            // Two separate probes, so the NAT server's port and the client's source port come out
            // as two different numbers.
            int natPort = FreeUdpPort(), clientPort = FreeUdpPort();
            UnityTransportLayer natLayer = new UnityTransportLayer();
            natLayer.Init();
            NATServer nat = new NATServer(natLayer);
            Assert.True(nat.Listen(natPort, null));
            PhotonTransportTests.Note atServer = null, atClient = null;
            // Registered on the static NetworkServer, not on nat: the message arrives here only if
            // NATServer hands its connection over.
            NetworkServer.RegisterHandler(1000, m => atServer = m.ReadMessage<PhotonTransportTests.Note>());

            // The client gets its own UnityTransportLayer, separate from the NAT server's.
            TransportAdapter.transportLayer = new UnityTransportLayer();
            TransportAdapter.Init();
            PhotonNetworkManager manager = new GameObject("network").AddComponent<PhotonNetworkManager>();
            PhotonMatchInfo punched = new PhotonMatchInfo();
            // setAddress takes host and port of the NATServer; setPort is the local port the
            // client must bind from.
            punched.setAddress("127.0.0.1:" + natPort);
            punched.setPort(clientPort);
            // A successful join with the punched info is what makes the manager create and connect
            // manager.client.
            manager.OnMatchJoined(true, "", punched);
            NetworkClient client = manager.client;
            client.RegisterHandler(MsgType.Connect, m => client.Send(1000, new PhotonTransportTests.Note { number = 7, text = "punched" }));
            client.RegisterHandler(1001, m => atClient = m.ReadMessage<PhotonTransportTests.Note>());

            // nat.Update is called each frame because the NAT server only processes traffic when
            // updated.
            Assert.True(EngineHost.RunRealtime(() => { nat.Update(); return atServer != null; }, 10));
            Assert.Equal("punched", atServer.text);
            NetworkConnection conn = Assert.Single(nat.connections);
            Assert.Contains(conn, NetworkServer.connections);
            string address;
            int port;
            NetworkID network;
            NodeID node;
            byte error;
            // The NAT layer reports the peer's port for this connection, which must be the punched
            // clientPort.
            natLayer.GetConnectionInfo(nat.serverHostId, conn.connectionId, out address, out port, out network, out node, out error);
            Assert.Equal(clientPort, port);

            // Sent through NetworkServer, it reaches the client only over the NAT server's
            // connection.
            NetworkServer.SendToAll(1001, new PhotonTransportTests.Note { number = 8, text = "back" });
            Assert.True(EngineHost.RunRealtime(() => { nat.Update(); return atClient != null; }, 10));
            Assert.Equal(8, atClient.number);
            nat.Stop();
        }
    }
}
