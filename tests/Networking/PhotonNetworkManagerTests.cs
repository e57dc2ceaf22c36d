using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using Xunit;

namespace Tests
{
    // PhotonNetworkManager hosts when its match is created and starts a relay client when it joins one.
    // The transport is one per process, so the other side is a bare Photon client.
    public class PhotonNetworkManagerTests : UnetTestBase
    {
        [Fact]
        public void CreatedMatchStartsHostingOnThePhotonTransport()
        {
            PhotonNetworkManager manager;
            PhotonMatchmaker mm = StartMatchmaker(out manager);
            mm.CreateMatch("hosted", 2, true, "", "", "", 0, 0, manager.OnMatchCreate);
            Assert.True(Run(() => NetworkServer.active, 10));

            Assert.IsType<PhotonTransportLayer>(TransportAdapter.transportLayer);
            Assert.Equal(mm.client.LocalPlayer.ID, (int)mm.client.CurrentRoom.CustomProperties["serverPlayerId"]);
            Assert.NotNull(manager.client);

            // a player joining the room and connecting through the transport is accepted and greeted
            PhotonClient guest = BareClient();
            List<byte> received = new List<byte>();
            guest.OnEventAction += e => received.Add(e.Code);
            Assert.True(guest.OpJoinRoom("hosted"));
            Assert.True(Run(() => guest.CurrentRoom != null, 10, guest));
            guest.OpRaiseEvent(153, new byte[0], true, new RaiseEventOptions { TargetActors = new[] { mm.client.LocalPlayer.ID } });
            Assert.True(Run(() => received.Contains(155), 10, guest));
            Assert.Equal(2, NetworkServer.connections.Count);
        }

        [Fact]
        public void MatchJoinedByRelayStartsAClientConnectedToTheHost()
        {
            List<int> connectRequests = new List<int>();
            PhotonClient host = BareHost("relay", connectRequests);
            PhotonNetworkManager manager;
            PhotonMatchmaker mm = StartMatchmaker(out manager);
            List<MatchInfoSnapshot> found = null;
            Assert.True(Run(() =>
            {
                mm.ListMatches(0, 20, "relay", false, 0, 0, (ok, info, list) => found = list);
                return found.Count == 1;
            }, 10, host));

            mm.JoinMatch(found[0].networkId, "", "", "", 0, 0, manager.OnMatchJoined);
            Assert.True(Run(() => manager.client != null && manager.client.isConnected, 10, host));

            Assert.Equal(PhotonThunderConnectionType.RELAY, PhotonNetworkManager.currentConnectionType);
            Assert.True(manager.matchInfo.usingRelay);
            Assert.Equal(new[] { mm.client.LocalPlayer.ID }, connectRequests);

            host.OpLeaveRoom(); // a host that set no original master leaves: the client is disconnected and stopped
            Assert.True(Run(() => manager.client == null, 10, host));
        }
    }
}
