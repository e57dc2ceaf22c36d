using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Tests
{
    // The UNet-side networking tests: a loopback Photon server in-process, a clean engine and UNet state around each test.
    public abstract class UnetTestBase : IDisposable
    {
        /// <summary>
        /// Started on port 0 for each test, so its port changes and the config below is rewritten
        /// each time.
        /// </summary>
        protected readonly StubServer.PhotonServer photonServer = new StubServer.PhotonServer();

        protected UnetTestBase()
        {
            EngineHost.Reset();
            photonServer.Start(0);
            PhotonThunderConfig config = PhotonUtils.getThunderConfig();
            config.localServerIp = "127.0.0.1";
            config.localServerPort = photonServer.Port.ToString();
            config.connectionType = PhotonThunderConnectionType.RELAY;
        }

        public void Dispose()
        {
            // Static UNet clients and server are shut down before the engine is reset.
            NetworkClient.ShutdownAll();
            NetworkServer.Shutdown();
            EngineHost.Reset();
            // Tests replace this static layer with a PhotonTransportLayer, so it is put back here.
            TransportAdapter.transportLayer = new UnityTransportLayer();
            photonServer.Stop();
        }

        // Real-time frames until done, servicing the bare Photon clients each frame (matchmakers service their own).
        protected static bool Run(Func<bool> done, float seconds, params LoadBalancingClient[] bare)
        {
            return EngineHost.RunRealtime(() =>
            {
                // Each bare client is serviced once per frame before done is checked.
                foreach (LoadBalancingClient c in bare) c.Service();
                return done();
            }, seconds);
        }

        protected PhotonClient BareClient()
        {
            PhotonClient c = new PhotonClient("127.0.0.1", photonServer.Port.ToString());
            // A client that is not ready within 10 seconds fails the test here.
            Assert.True(Run(() => c.ready, 10, c));
            return c;
        }

        // A PhotonNetworkManager whose PhotonMatchmaker is connected and in the lobby.
        protected PhotonMatchmaker StartMatchmaker(out PhotonNetworkManager manager)
        {
            GameObject go = new GameObject("network");
            manager = go.AddComponent<PhotonNetworkManager>();
            // The new component gets one engine step before the matchmaker is started.
            EngineHost.Step(0.01f);
            manager.StartMatchMaker();
            PhotonMatchmaker mm = (PhotonMatchmaker)manager.matchMaker;
            // No bare clients are passed: the matchmaker services its own client until it reaches
            // JoinedLobby.
            Assert.True(Run(() => mm.client != null && mm.client.State == ClientState.JoinedLobby, 10));
            return mm;
        }

        // Plays a game host with a bare Photon client: a listed room in the matchmakers' lobby, relay answer to a joiner
        // (STUN_INFO "0|0") and, as PhotonTransportLayer's server, the greeting data that completes a client's connect.
        protected PhotonClient BareHost(string roomName, List<int> connectRequests)
        {
            PhotonClient host = BareClient();
            host.OpJoinLobby(new TypedLobby("ThunderLobby", LobbyType.Default));
            Assert.True(Run(() => host.State == ClientState.JoinedLobby, 10, host));
            RoomOptions options = new RoomOptions { MaxPlayers = 2, IsVisible = true, IsOpen = true };
            // DOMAIN_KEY, set to 0, is also listed for the lobby, so lobby room listings carry it.
            options.CustomRoomProperties = new Hashtable { { RoomKeys.DOMAIN_KEY, 0L } };
            options.CustomRoomPropertiesForLobby = new[] { RoomKeys.DOMAIN_KEY };
            host.OpCreateRoom(roomName, options, TypedLobby.Default);
            Assert.True(Run(() => host.CurrentRoom != null, 10, host));
            Hashtable props = host.CurrentRoom.CustomProperties;
            // Copies the properties, adds serverPlayerId as this client's actor number, and sends
            // them back.
            props["serverPlayerId"] = host.LocalPlayer.ID;
            host.CurrentRoom.SetCustomProperties(props);
            host.OnEventAction += e =>
            {
                // Events without an ActorNr get sender -1.
                int sender = e.Parameters.ContainsKey(ParameterCode.ActorNr) ? (int)e.Parameters[ParameterCode.ActorNr] : -1;
                RaiseEventOptions to = new RaiseEventOptions { TargetActors = new[] { sender } };
                // Only another actor's join is answered: event 101 with "0|0" goes to that actor
                // alone.
                if (e.Code == EventCode.Join && sender != host.LocalPlayer.ID) host.OpRaiseEvent(101, "0|0", true, to);
                // Event 153 is recorded as a connect request, and event 155 goes back to the
                // sender with MsgType.Connect in its fourth byte.
                if (e.Code == 153)
                {
                    connectRequests.Add(sender);
                    host.OpRaiseEvent(155, new byte[] { 0, 0, 0, (byte)MsgType.Connect, 0 }, true, to);
                }
            };
            return host;
        }
    }
}
