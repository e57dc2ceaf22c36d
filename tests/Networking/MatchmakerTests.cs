/*
 * Exercises PhotonMatchmaker, which answers Unet matchmaking calls, against the loopback Photon
 * server. It covers creating matches with a filterable "level" attribute, listing by name, filter
 * and page, joining, and host-only operations. It also checks that a matchmaker whose client is
 * not ready refuses calls. Each StartMatchmaker call gives another matchmaker, so one test acts as
 * several players. Create waits for its callback, while List reads its result right after
 * ListMatches returns, so that callback must run within the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Xunit;

namespace Tests
{
    // PhotonMatchmaker against the loopback Photon server.
    public class MatchmakerTests : UnetTestBase
    {
        /// <summary>
        /// Creates an advertised 2-player match that stores level as an attribute and names "level"
        /// in the key list, then waits up to 10 s for the callback.
        /// </summary>
        private static MatchInfo Create(PhotonMatchmaker mm, string name, long level)
        {
            MatchInfo created = null;
            mm.CreateMatch(name, 2, true, "", "", "", 0, 0, (ok, info, match) => { Assert.True(ok); created = match; },
                new Dictionary<string, long> { { "level", level } }, new List<string> { "level" });
            Assert.True(Run(() => created != null, 10));
            return created;
        }

        /// <summary>
        /// The optional filter maps attribute names to the values a match must have.
        /// </summary>
        private static List<MatchInfoSnapshot> List(PhotonMatchmaker mm, int page, int size, string name, Dictionary<string, long> filter = null)
        {
            List<MatchInfoSnapshot> result = null;
            mm.ListMatches(page, size, name, false, 0, 0, (ok, info, list) => { Assert.True(ok); result = list; }, filter);
            return result;
        }

        [Fact]
        public void CreateListWithFiltersAndPagingThenJoin()
        {
            PhotonNetworkManager manager;
            MatchInfo one = Create(StartMatchmaker(out manager), "alpha one", 3);
            Create(StartMatchmaker(out manager), "alpha two", 5);
            bool? createdAgain = null; // the server refuses a second room of the same name
            // The server refuses a second room with the same name, so the callback reports false.
            StartMatchmaker(out manager).CreateMatch("alpha one", 2, true, "", "", "", 0, 0, (ok, info, match) => createdAgain = ok);
            Assert.True(Run(() => createdAgain != null, 10));
            Assert.False(createdAgain.Value);
            // BareHost opens room "beta" from a plain Photon client and is passed to Run with the
            // conditions below.
            PhotonClient host = BareHost("beta", new List<int>());
            PhotonMatchmaker lister = StartMatchmaker(out manager);
            // The lobby must list both alpha rooms and beta before the filters are checked.
            Assert.True(Run(() => List(lister, 0, 20, "").Count == 3, 10, host));

            // The name filter ignores case: "ALPHA" matches both alpha rooms but not beta.
            Assert.Equal(new[] { "alpha one", "alpha two" }, List(lister, 0, 20, "ALPHA").Select(m => m.name).OrderBy(n => n));
            // The level filter keeps only the match created with level 3, which holds 1 of 2
            // players.
            MatchInfoSnapshot level3 = Assert.Single(List(lister, 0, 20, "", new Dictionary<string, long> { { "level", 3 } }));
            Assert.Equal("alpha one", level3.name);
            Assert.Equal(one.networkId, level3.networkId);
            Assert.Equal(3L, level3.matchAttributes["level"]);
            Assert.Equal(1, level3.currentSize);
            Assert.Equal(2, level3.maxSize);
            // With 3 rooms and page size 2, page 0 has 2 rooms, page 1 has 1 and page 2 has none.
            Assert.Equal(2, List(lister, 0, 2, "").Count);
            Assert.Single(List(lister, 1, 2, ""));
            Assert.Empty(List(lister, 2, 2, ""));

            MatchInfo joined = null;
            MatchInfoSnapshot beta = Assert.Single(List(lister, 0, 20, "beta"));
            lister.JoinMatch(beta.networkId, "", "", "", 0, 0, (ok, info, match) => { Assert.True(ok); joined = match; });
            Assert.True(Run(() => joined != null, 10, host));
            Assert.True(joined.usingRelay);
            Assert.Equal(beta.networkId, joined.networkId);
            // Joining beta uses the relay and brings the room to 2 players.
            Assert.Equal(2, lister.client.CurrentRoom.PlayerCount);
        }

        [Fact]
        public void OnlyTheHostOfTheRoomChangesItAndJoinNeedsAnOpenListedRoom()
        {
            PhotonNetworkManager manager;
            PhotonMatchmaker owner = StartMatchmaker(out manager);
            MatchInfo match = Create(owner, "owned", 1);
            PhotonMatchmaker other = StartMatchmaker(out manager);
            Assert.True(Run(() => List(other, 0, 20, "owned").Count == 1, 10));

            List<string> answers = new List<string>();
            NetworkMatch.BasicResponseDelegate record = (ok, info) => answers.Add(ok ? "ok" : info);
            owner.SetMatchAttributes((NetworkID)12345, false, 0, record);
            // The match id is right but request domain 7 does not match.
            owner.SetMatchAttributes(match.networkId, false, 7, record);
            other.SetMatchAttributes(match.networkId, false, 0, record);
            other.DestroyMatch(match.networkId, 0, record);
            other.DropConnection(match.networkId, NodeID.Invalid, 0, record);
            // The five refusals were recorded in call order without running frames.
            Assert.StartsWith("Given NetworkID doesn' match", answers[0]);
            Assert.StartsWith("The requestDomain doesn' match", answers[1]);
            Assert.Equal("Only the host player can set match attributes on a match", answers[2]);
            Assert.Equal("Only the host player can destroy a match", answers[3]);
            Assert.Equal("Only the host player can drop connections", answers[4]);

            answers.Clear();
            owner.SetMatchAttributes(match.networkId, false, 0, record);
            // Setting advertise to false removes the match from other players' lists, and true
            // lists it again.
            Assert.True(Run(() => List(other, 0, 20, "owned").Count == 0, 10));
            owner.SetMatchAttributes(match.networkId, true, 0, record);
            Assert.True(Run(() => List(other, 0, 20, "owned").Count == 1, 10));
            NetworkID listedId = List(other, 0, 20, "owned")[0].networkId;
            owner.DestroyMatch(match.networkId, 0, record);
            Assert.True(Run(() => List(other, 0, 20, "owned").Count == 0, 10));
            // DestroyMatch delists the room and closes it, but the owner stays inside.
            Assert.False(owner.client.CurrentRoom.IsOpen);
            string joinAnswer = null;
            // Joining a destroyed match returns null, and the callback gives the error checked
            // below.
            Assert.Null(other.JoinMatch(listedId, "", "", "", 0, 0, (ok, info, m) => joinAnswer = ok ? "ok" : info));
            // Dropping the host's own player id makes the host leave the room.
            owner.DropConnection(match.networkId, (NodeID)owner.client.LocalPlayer.ID, 0, record);
            Assert.True(Run(() => owner.client.CurrentRoom == null, 10));
            Assert.Equal(new[] { "ok", "ok", "ok", "ok" }, answers);
            Assert.Equal("No listed match has the given NetworkID.", joinAnswer);
            Assert.Null(other.client.CurrentRoom);
        }

        [Fact]
        public void AMatchmakerNotYetConnectedRefuses()
        {
            // The server's absence keeps the client from ever becoming ready.
            photonServer.Stop(); // no server: the client cannot become ready, however fast the frames
            GameObject go = new GameObject("network");
            PhotonNetworkManager manager = go.AddComponent<PhotonNetworkManager>();
            // A frame runs the manager's Start before StartMatchMaker is called.
            EngineHost.Step(0.01f);
            manager.StartMatchMaker();
            EngineHost.Step(0.01f);
            PhotonMatchmaker mm = (PhotonMatchmaker)manager.matchMaker;
            Assert.False(mm.client.ready);

            string answer = null;
            mm.DestroyMatch((NetworkID)1, 0, (ok, info) => answer = ok ? "ok" : info);
            // Destroy and join answer through their callback with an error.
            Assert.Equal("Not connected and/or ready to Photon.", answer);
            answer = null;
            mm.JoinMatch((NetworkID)1, "", "", "", 0, 0, (ok, info, m) => answer = ok ? "ok" : info);
            Assert.Equal("Not connected and/or ready to Photon.", answer);
            // List and create throw instead of answering.
            Assert.Throws<Exception>(() => mm.ListMatches(0, 20, "", false, 0, 0, (ok, info, list) => { }));
            Assert.Throws<Exception>(() => mm.CreateMatch("x", 2, true, "", "", "", 0, 0, (ok, info, m) => { }));
        }
    }
}
