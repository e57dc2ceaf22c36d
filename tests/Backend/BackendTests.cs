/*
 * Tests ConnectionController and AiManager against a file-based PlayFab store. Each test gets a
 * reset engine, two new temporary folders named in the PLAYFAB_STORE_DIR and UNITY_PLAYERPREFS_DIR
 * variables, and a GameManager with a fresh user. Replies arrive asynchronously, so Run alternates
 * engine steps with short sleeps until a condition holds, and Register and Login wrap the direct
 * calls in that loop. The tests cover login and registration, ranking updates and the leaderboard,
 * queued match results, ping parsing under another culture, and AI profiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

namespace Tests
{
    // ConnectionController and AiManager on the PlayFab stand-in's store in a fresh folder.
    public class BackendTests : IDisposable
    {
        /// <summary>
        /// The folders in the order of their variables: folders[0] is the store and folders[1] the
        /// prefs. Dispose deletes whichever of them were created.
        /// </summary>
        readonly List<string> folders = new List<string>();
        /// <summary>
        /// Read from the loaded game data, so the rank checks follow the data instead of a fixed
        /// number.
        /// </summary>
        readonly int startRank;

        public BackendTests()
        {
            // Resetting first leaves nothing from an earlier test in the static world.
            EngineHost.Reset();
            foreach (string variable in new[] { "PLAYFAB_STORE_DIR", "UNITY_PLAYERPREFS_DIR" })
            {
                // A GUID in "N" format gives 32 hex digits, so no two tests share a store.
                folders.Add(Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N")));
                Environment.SetEnvironmentVariable(variable, folders[folders.Count - 1]);
            }
            new GameObject("GameManager").AddComponent<GameManager>();
            GameManager.user = new Player();
            startRank = GameManager.Instance.data.rank.startRank;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            foreach (string folder in folders)
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }

        // Steps the engine while the store's answers arrive from their background tasks.
        static bool Run(Func<bool> done)
        {
            // Up to 1000 rounds, each stepping the engine for up to 1/30 s and then sleeping 5 ms.
            // The final check is returned, so a caller's Assert fails instead of hanging.
            for (int i = 0; i < 1000 && !done(); i++)
            {
                EngineHost.RunUntil(done, 1f / 30f);
                Thread.Sleep(5);
            }
            return done();
        }

        static string Register(string name)
        {
            string id = null;
            // An error fails the test at once, and success keeps the new account's id.
            ConnectionController.RegisterDirect(name, r => id = r.PlayFabId, e => Assert.Fail(e.ToString()));
            Assert.True(Run(() => id != null));
            return id;
        }

        static PlayFabError Login(string name)
        {
            bool ok = false;
            PlayFabError error = null;
            // Returns null on success or the store's error, so callers can assert either.
            ConnectionController.LoginDirect(name, r => ok = true, e => error = e);
            Assert.True(Run(() => ok || error != null));
            return error;
        }

        [Fact]
        public void LoginRegistersUploadsAndSendsQueuedResults()
        {
            // Logging in before registering fails with AccountNotFound.
            Assert.Equal(PlayFabErrorCode.AccountNotFound, Login("alice").Error);
            string bob = Register("bob");
            string alice = Register("alice");

            Assert.Null(Login("alice"));
            Assert.Equal(alice, ConnectionController.playFabId);
            // A new account starts at the data's start rank.
            Assert.Equal(startRank, GameManager.user.rankValue);
            Assert.Equal("alice", GameManager.user.name);

            bool sent = false;
            // Result 1 counts as a win for the first player, alice over bob. The new rank only
            // shows after the next login.
            ConnectionController.UpdateRanking(alice, bob, 1, false, () => sent = true);
            Assert.True(Run(() => sent));
            Assert.Null(Login("alice"));
            int afterWin = GameManager.user.rankValue;
            Assert.True(afterWin > startRank);
            // The top of the board is position 0.
            Assert.Equal(0, GameManager.user.rankPosition);
            Assert.Equal(1, GameManager.user.winCount);

            // A battle left by closing the game keeps its loss for the next login; one that fails to send stays kept.
            ConnectionController.RegisterMissingMatch(alice, bob, 2, false);
            // The store is pointed at a path below its own file, and the match is then asserted to
            // be still queued, so a failed send keeps it.
            Environment.SetEnvironmentVariable("PLAYFAB_STORE_DIR", Path.Combine(folders[0], "store.json", "offline"));
            bool tried = false;
            ConnectionController.UpdateUnregisterMatchs(() => tried = true);
            Assert.True(Run(() => tried));
            Environment.SetEnvironmentVariable("PLAYFAB_STORE_DIR", folders[0]);
            Assert.Single(UnregisterMatch.GetUnregisterMatchs());
            // This login sends the queued loss and empties the saved list; only the login after it
            // shows the lower rank.
            Assert.Null(Login("alice"));
            Assert.Equal(string.Empty, PlayerPrefs.GetString("MissingMatchs", string.Empty));
            Assert.Null(Login("alice"));
            Assert.True(GameManager.user.rankValue < afterWin);
        }

        [Fact]
        public void GetRankingListsPlayersByRank()
        {
            string alice = Register("alice");
            string bob = Register("bob");
            bool sent = false;
            // Bob wins here, so the board must list him first at position 0 and alice at 1.
            ConnectionController.UpdateRanking(bob, alice, 1, false, () => sent = true);
            Assert.True(Run(() => sent));

            List<PlayerLeaderboardEntry> board = null;
            ConnectionController.GetRanking("Rank", r => board = r, e => Assert.Fail(e.ToString()));
            Assert.True(Run(() => board != null));
            Assert.Equal(new[] { bob, alice }, board.Select(e => e.PlayFabId));
            Assert.Equal(new[] { 0, 1 }, board.Select(e => e.Position));
        }

        [Fact]
        public void PingAnswerIsReadAlikeInEveryCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE, double.Parse("5.5") reads 55, so a parse that follows the culture would
            // set the wrong ping date.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ExecuteCloudScriptResult answer = new ExecuteCloudScriptResult { FunctionResult = "{\"ping\":\"5.5\",\"value\":\"0\"}" };
                // PingResult is private and static, so reflection calls it with a ready-made
                // answer.
                typeof(ConnectionController).GetMethod("PingResult", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { answer });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // 5.5 s since the last ping, less the ping delay.
            Assert.InRange((DateTime.Now - ConnectionController.lastPingDate).TotalSeconds, 5.5 - ConnectionController.pingDelay - 1, 5.5 - ConnectionController.pingDelay + 1);
        }

        [Fact]
        public void AiProfilesWithoutTheirSegmentAreAskedForOnce()
        {
            Directory.CreateDirectory(folders[0]);
            // The store holds only one segment, so the AI segment is missing.
            File.WriteAllText(Path.Combine(folders[0], "store.json"), "{\"Segments\":[{\"Id\":\"1\",\"Name\":\"All Players\"}]}");
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured so the request messages can be counted.
            Console.SetOut(log);
            try
            {
                AiManager.Initialize();
                // Runs 2 s of engine time with a 5 ms real sleep per step; the condition is always
                // false, so it never stops early.
                EngineHost.RunUntil(() => { Thread.Sleep(5); return false; }, 2f);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Only one request in those 2 s: the missing segment is not asked for again, and the
            // manager stays uninitialized.
            Assert.Single(Regex.Matches(log.ToString(), "Request AI profiles from segment"));
            Assert.False(AiManager.Initiliazed);
        }

        [Fact]
        public void AiProfilesAreGeneratedLoadedAndDeleted()
        {
            // Loads the AI segment again until it holds the count (the accounts are made in the background).
            Func<int, bool> loads = count =>
            {
                // Up to 50 reloads, each waiting for Initiliazed, until the count matches.
                for (int i = 0; i < 50; i++)
                {
                    AiManager.Initialize();
                    Assert.True(Run(() => AiManager.Initiliazed));
                    if (AiManager.aiProfiles.Count == count)
                        return true;
                }
                return false;
            };
            Register("human");

            AiManager.GenerateAIProfiles(3);
            Assert.True(loads(3));
            Assert.All(AiManager.aiProfiles, p => Assert.EndsWith(AiManager.profileNameSuffix, p.DisplayName));
            // GetIAProfile(true) picks one of the loaded profiles.
            Assert.Contains(AiManager.GetIAProfile(true), AiManager.aiProfiles);

            AiManager.DeleteAllAIProfiles();
            Assert.True(loads(0));
            // The user's rank is reset so the fallback's range below is known.
            GameManager.user.rankValue = startRank;
            var fallback = AiManager.GetIAProfile(true);
            // With no profiles left, the fallback has an empty PlayerId and a rank within 120 of
            // the user's.
            Assert.Equal(string.Empty, fallback.PlayerId);
            Assert.InRange(fallback.Statistics["Rank"], startRank - 120, startRank + 120);
        }
    }
}
