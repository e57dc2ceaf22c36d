/*
 * Connects PhotonClient to StubServer Photon servers started on free local ports. The first test
 * connects straight to a master server and joins the lobby. The second goes through a name server
 * that lists two regions, picks one by ping, and moves the client to that region's master. Run
 * calls client.Update on each real-time poll. Dispose stops every server a test started and clears
 * PHOTON_NAMESERVER.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    // PhotonClient to the local Photon server stand-in from the config, and the name-server path (regions, best ping, region master).
    public class PhotonClientTests : IDisposable
    {
        /// <summary>
        /// Every stub started by a test is kept here so Dispose can stop it.
        /// </summary>
        private readonly List<StubServer.PhotonServer> servers = new List<StubServer.PhotonServer>();

        public PhotonClientTests()
        {
            EngineHost.Reset();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Environment.SetEnvironmentVariable("PHOTON_NAMESERVER", null);
            foreach (StubServer.PhotonServer s in servers)
                s.Stop();
        }

        private StubServer.PhotonServer Server()
        {
            StubServer.PhotonServer s = new StubServer.PhotonServer();
            // Port 0 lets the OS choose a free port, which is read back later from Port.
            s.Start(0);
            servers.Add(s);
            return s;
        }

        private static bool Run(Func<bool> done, float seconds, PhotonClient client)
        {
            // Real time is used because the client talks over actual sockets.
            return EngineHost.RunRealtime(() => { client.Update(); return done(); }, seconds);
        }

        [Fact]
        public void LocalServerClientReachesTheMasterAndJoinsTheLobby()
        {
            PhotonClient client = new PhotonClient("127.0.0.1", Server().Port.ToString());

            Assert.True(Run(() => client.ready, 10, client));
            Assert.Equal(ClientState.ConnectedToMaster, client.State);
            Assert.Equal(ServerConnection.MasterServer, client.Server);
            // Reaching the master includes authentication, which leaves a token.
            Assert.False(string.IsNullOrEmpty(client.AuthValues.Token));
            client.OpJoinLobby(new TypedLobby("ThunderLobby", LobbyType.Default));
            Assert.True(Run(() => client.State == ClientState.JoinedLobby, 10, client));
        }

        [Fact]
        public void NameServerPathListsRegionsAndGoesToTheBestPingRegionsMaster()
        {
            StubServer.PhotonServer eu = Server(), us = Server();
            StubServer.PhotonServer nameServer = new StubServer.PhotonServer();
            // Regions are added before Start, so the name server lists eu and us from its first
            // connection.
            nameServer.AddRegion("eu", "127.0.0.1:" + eu.Port);
            nameServer.AddRegion("us", "127.0.0.1:" + us.Port);
            nameServer.Start(0);
            servers.Add(nameServer);
            Environment.SetEnvironmentVariable("PHOTON_NAMESERVER", "127.0.0.1:" + nameServer.Port);
            new GameObject("network").AddComponent<PhotonNetworkManager>();
            EngineHost.Step(0.01f); // its Start makes the PhotonPingManager
            PhotonThunderConfig config = PhotonUtils.getThunderConfig();
            // The config is shared, so its region is saved here and restored in finally.
            PhotonRegions.Regions regionBefore = config.currentRegion;
            // ASIA is neither listed region, so a later EU or US value shows the client chose from
            // the name server's list.
            config.currentRegion = PhotonRegions.Regions.ASIA;
            try
            {
                // The MASTER region with an app id sends the client through the name server.
                PhotonClient client = new PhotonClient("app", PhotonRegions.Regions.MASTER);

                Assert.True(Run(() => client.ready, 20, client));
                Assert.Equal(new[] { "eu", "us" }, client.AvailableRegions);
                Assert.Equal(new[] { "127.0.0.1:" + eu.Port, "127.0.0.1:" + us.Port }, client.AvailableRegionsServers);
                Assert.Equal(ServerConnection.MasterServer, client.Server);
                // Both regions answer pings on loopback alike: the one picked is where the client now is.
                Assert.Contains(config.currentRegion, new[] { PhotonRegions.Regions.EU, PhotonRegions.Regions.US });
                StubServer.PhotonServer picked = config.currentRegion == PhotonRegions.Regions.EU ? eu : us;
                StubServer.PhotonServer other = picked == eu ? us : eu;
                // Only the chosen region's server holds the client's connection.
                Assert.Equal(1, picked.PeerCount);
                Assert.Equal(0, other.PeerCount);
                // The client leaves the name server once it has moved on.
                Assert.True(EngineHost.RunRealtime(() => nameServer.PeerCount == 0, 5));
            }
            finally
            {
                config.currentRegion = regionBefore;
            }
        }
    }
}
