/*
 * Checks that UNet's NetworkServerSimple and NetworkClient exchange messages over
 * PhotonTransportLayer when both ends are Photon clients in one room. Each test builds a
 * two-player room with RoomOfTwo and puts a listening server on one client's layer. It then waits
 * until the room properties carry "serverPlayerId" as the other client sees them, and only then
 * connects. The client side is reached through the static TransportAdapter.transportLayer, which
 * is set before the NetworkClient is made. Run services both Photon clients every frame while
 * handlers record connect, replies, errors and disconnects.
 */
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    // UNet traffic carried by PhotonTransportLayer between two Photon clients in one room.
    public class PhotonTransportTests : UnetTestBase
    {
        /// <summary>
        /// Payload with one number and one text; PunchThroughClientTests reuses it.
        /// </summary>
        public class Note : MessageBase
        {
            public int number;
            public string text;
        }

        // Two bare clients in one room: the first made it, the second joined it.
        void RoomOfTwo(string name, out PhotonClient first, out PhotonClient second)
        {
            // BareClient only returns once a client is ready, so both can issue room operations at
            // once.
            PhotonClient maker = BareClient(), joiner = BareClient();
            maker.OpCreateRoom(name, new RoomOptions { MaxPlayers = 2 }, TypedLobby.Default);
            // The join waits until the creator is in the room, so the named room exists when the
            // joiner asks for it.
            Assert.True(Run(() => maker.CurrentRoom != null, 10, maker, joiner));
            joiner.OpJoinRoom(name);
            Assert.True(Run(() => joiner.CurrentRoom != null, 10, maker, joiner));
            first = maker;
            second = joiner;
        }

        [Fact]
        public void HostAndClientExchangeMessagesAndHostLeavingDisconnectsTheClient()
        {
            PhotonClient hostPhoton, clientPhoton;
            RoomOfTwo("transport", out hostPhoton, out clientPhoton);

            // The server's layer wraps the room's creator; port 7777 is the same port the client
            // passes to Connect below.
            NetworkServerSimple host = new NetworkServerSimple { transportLayer = new PhotonTransportLayer(hostPhoton) };
            Assert.True(host.Listen(7777, null));
            // The client connects only after serverPlayerId shows in its own copy of the room
            // properties.
            Assert.True(Run(() => clientPhoton.CurrentRoom.CustomProperties.ContainsKey("serverPlayerId"), 10, hostPhoton, clientPhoton));
            Note atHost = null, atClient = null;
            // Type 1000 is answered on the same connection with type 1001 and the number plus one:
            // 41 arrives, 42 goes back.
            host.RegisterHandler(1000, m =>
            {
                atHost = m.ReadMessage<Note>();
                m.conn.Send(1001, new Note { number = atHost.number + 1, text = "pong" });
            });

            // Set before the NetworkClient is created and connected, so that client runs over the
            // joiner's Photon layer.
            TransportAdapter.transportLayer = new PhotonTransportLayer(clientPhoton);
            NetworkClient client = new NetworkClient();
            bool disconnected = false;
            // The ping is sent from the Connect handler, so it leaves only once the connection is
            // up.
            client.RegisterHandler(MsgType.Connect, m => client.Send(1000, new Note { number = 41, text = "ping" }));
            client.RegisterHandler(1001, m => atClient = m.ReadMessage<Note>());
            client.RegisterHandler(MsgType.Disconnect, m => disconnected = true);
            client.Connect("127.0.0.1", 7777);

            // host.Update runs inside the wait because the server handles incoming data only when
            // updated; Run itself services only the Photon clients.
            Assert.True(Run(() => { host.Update(); return atClient != null; }, 10, hostPhoton, clientPhoton));
            Assert.Equal("ping", atHost.text);
            Assert.Equal(42, atClient.number);
            Assert.Equal("pong", atClient.text);
            Assert.Single(host.connections);
            // On the host, the connection id is the client's Photon actor number.
            Assert.Equal(clientPhoton.LocalPlayer.ID, host.connections[0].connectionId);

            // The host leaving the room must reach the client as a Disconnect message.
            hostPhoton.OpLeaveRoom();
            Assert.True(Run(() => disconnected, 10, hostPhoton, clientPhoton));
            Assert.False(client.isConnected);
        }

        [Fact]
        public void ConnectWithoutARegisteredServerFails()
        {
            PhotonClient clientPhoton, stoppedPhoton;
            // The roles are swapped here: the creator acts as the client, and the joiner runs the
            // server that gets stopped.
            RoomOfTwo("empty", out clientPhoton, out stoppedPhoton);
            // a server that stopped is no longer registered in the room
            NetworkServerSimple stopped = new NetworkServerSimple { transportLayer = new PhotonTransportLayer(stoppedPhoton) };
            Assert.True(stopped.Listen(7777, null));
            Assert.True(Run(() => clientPhoton.CurrentRoom.CustomProperties.ContainsKey("serverPlayerId"), 10, clientPhoton, stoppedPhoton));
            // After Stop, serverPlayerId must disappear from the room, and the next line waits for
            // that.
            stopped.Stop();
            Assert.True(Run(() => !clientPhoton.CurrentRoom.CustomProperties.ContainsKey("serverPlayerId"), 10, clientPhoton, stoppedPhoton));

            TransportAdapter.transportLayer = new PhotonTransportLayer(clientPhoton);
            NetworkClient client = new NetworkClient();
            int error = -1;
            // Stores the errorCode; -1 means no error has arrived yet.
            client.RegisterHandler(MsgType.Error, m => error = m.ReadMessage<UnityEngine.Networking.NetworkSystem.ErrorMessage>().errorCode);
            client.Connect("127.0.0.1", 7777);

            Assert.True(Run(() => error != -1, 5, clientPhoton));
            // With no server registered in the room, the connect ends with WrongHost and no
            // connection.
            Assert.Equal((int)NetworkError.WrongHost, error);
            Assert.False(client.isConnected);
        }

        [Fact]
        public void ServerLeavingBeforeAnyConnectLeavesNothingToReceive()
        {
            PhotonClient hostPhoton, clientPhoton;
            RoomOfTwo("early", out hostPhoton, out clientPhoton);
            // This server is never updated; it exists only so that its client can leave.
            Assert.True(new NetworkServerSimple { transportLayer = new PhotonTransportLayer(hostPhoton) }.Listen(7777, null));
            PhotonTransportLayer layer = new PhotonTransportLayer(clientPhoton);
            // The layer is used directly, without a NetworkClient, so raw events can be read from
            // it.
            int clientHost = layer.AddHost(null);

            hostPhoton.OpLeaveRoom();
            // A player count of 1 shows that the host's leave has reached the client's room.
            Assert.True(Run(() => clientPhoton.CurrentRoom.PlayerCount == 1, 10, hostPhoton, clientPhoton));
            int connectionId, channelId, size;
            byte error;
            // No connect was ever made, so the departed server produces Nothing rather than a
            // disconnect event.
            Assert.Equal(NetworkEventType.Nothing, layer.ReceiveFromHost(clientHost, out connectionId, out channelId, new byte[16], 16, out size, out error));
        }
    }
}
