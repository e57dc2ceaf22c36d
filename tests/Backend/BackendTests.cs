using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

namespace Tests
{
    // J10 and J11 through ConnectionController and AiManager on the PlayFab stand-in's store in a fresh folder.
    public class BackendTests : IDisposable
    {
        readonly List<string> folders = new List<string>();
        readonly int startRank;

        public BackendTests()
        {
            EngineHost.Reset();
            foreach (string variable in new[] { "PLAYFAB_STORE_DIR", "UNITY_PLAYERPREFS_DIR" })
            {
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
            ConnectionController.RegisterDirect(name, r => id = r.PlayFabId, e => Assert.Fail(e.ToString()));
            Assert.True(Run(() => id != null));
            return id;
        }

        static PlayFabError Login(string name)
        {
            bool ok = false;
            PlayFabError error = null;
            ConnectionController.LoginDirect(name, r => ok = true, e => error = e);
            Assert.True(Run(() => ok || error != null));
            return error;
        }

        [Fact]
        public void LoginRegistersUploadsAndSendsQueuedResults()
        {
            Assert.Equal(PlayFabErrorCode.AccountNotFound, Login("alice").Error);
            string bob = Register("bob");
            string alice = Register("alice");

            Assert.Null(Login("alice"));
            Assert.Equal(alice, ConnectionController.playFabId);
            Assert.Equal(startRank, GameManager.user.rankValue);
            Assert.Equal("alice", GameManager.user.name);

            bool sent = false;
            ConnectionController.UpdateRanking(alice, bob, 1, false, () => sent = true);
            Assert.True(Run(() => sent));
            Assert.Null(Login("alice"));
            int afterWin = GameManager.user.rankValue;
            Assert.True(afterWin > startRank);
            Assert.Equal(0, GameManager.user.rankPosition);

            // A battle left by closing the game keeps its loss for the next login.
            ConnectionController.RegisterMissingMatch(alice, bob, 2, false);
            Assert.NotEqual(string.Empty, PlayerPrefs.GetString("MissingMatchs", string.Empty));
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
            ConnectionController.UpdateRanking(bob, alice, 1, false, () => sent = true);
            Assert.True(Run(() => sent));

            List<PlayerLeaderboardEntry> board = null;
            ConnectionController.GetRanking("Rank", r => board = r, e => Assert.Fail(e.ToString()));
            Assert.True(Run(() => board != null));
            Assert.Equal(new[] { bob, alice }, board.Select(e => e.PlayFabId));
            Assert.Equal(new[] { 0, 1 }, board.Select(e => e.Position));
        }

        [Fact]
        public void AiProfilesAreGeneratedLoadedAndDeleted()
        {
            // Loads the AI segment again until it holds the count (the accounts are made in the background).
            Func<int, bool> loads = count =>
            {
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
            Assert.Contains(AiManager.GetIAProfile(true), AiManager.aiProfiles);

            AiManager.DeleteAllAIProfiles();
            Assert.True(loads(0));
            GameManager.user.rankValue = startRank;
            var fallback = AiManager.GetIAProfile(true);
            Assert.Equal(string.Empty, fallback.PlayerId);
            Assert.InRange(fallback.Statistics["Rank"], startRank - 120, startRank + 120);
        }
    }
}
