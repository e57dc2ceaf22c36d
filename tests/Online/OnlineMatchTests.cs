using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    // Two starts (the built example, each its own process and prefs, one PlayFab store) meet through the loopback Photon
    // and STUN servers run here on free ports; each plays its side alone (autoBattle) at a raised time scale.
    public class OnlineMatchTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid().ToString("N"));
        readonly StubServer.PhotonServer photon = new StubServer.PhotonServer();
        readonly StubServer.StunServer stun = new StubServer.StunServer();
        readonly List<Game> games = new List<Game>();

        public OnlineMatchTests()
        {
            photon.Start(0);
            stun.Start(0);
        }

        public void Dispose()
        {
            games.ForEach(g => g.Dispose());
            photon.Stop();
            stun.Stop();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        sealed class Game : IDisposable
        {
            readonly Process process;
            readonly List<string> lines = new List<string>();

            public Game(string name, string dir, params string[] args)
            {
                ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
                info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
                foreach (string a in args) info.ArgumentList.Add(a);
                info.Environment["UNITY_PLAYERPREFS_DIR"] = Path.Combine(dir, name);
                info.Environment["PLAYFAB_STORE_DIR"] = Path.Combine(dir, "store");
                info.Environment["UNITY_NETWORK_IP"] = "127.0.0.1";
                process = Process.Start(info);
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                Send("type UsernameInput " + name, "press LoginButton", "until PlayButton 30", "screen");
            }

            public void Send(params string[] actions)
            {
                foreach (string a in actions) process.StandardInput.WriteLine(a);
                process.StandardInput.Flush();
            }

            public bool Has(string text) { lock (lines) return lines.Any(l => l.Contains(text)); }

            public bool WaitFor(string text, float seconds)
            {
                Stopwatch clock = Stopwatch.StartNew();
                while (!Has(text) && clock.Elapsed.TotalSeconds < seconds && !process.HasExited) Thread.Sleep(100);
                return Has(text);
            }

            public void Kill() { if (!process.HasExited) process.Kill(true); process.WaitForExit(5000); }

            public void Dispose() { Kill(); process.Dispose(); }
        }

        // The host presses play once both are logged in, the second once the host's match is listed. The host's search ends
        // with an AI opponent after 20 s of game time, up to 9 of them gone by then and up to 9 more for the second's search
        // and join: where a slow machine misses it, both start again. The punch takes real time, so it runs unscaled.
        (Game host, Game client) Meet(string connection, int timeScale = 3)
        {
            string[] args = { "autoBattle", "timeScale=" + timeScale, "connection=" + connection, "photon=127.0.0.1:" + photon.Port, "stun=127.0.0.1:" + stun.Port };
            for (int attempt = 1; ; attempt++)
            {
                Game host = new Game("alice", dir, args), client = new Game("bob", dir, args);
                games.Add(host);
                games.Add(client);
                Assert.True(host.WaitFor("[PlayButton", 30) && client.WaitFor("[PlayButton", 30));
                host.Send("press PlayButton");
                Assert.True(host.WaitFor("Match successful created", 20));
                client.Send("press PlayButton");
                if (client.WaitFor("Player connected as client!", 20) && host.WaitFor("BeginDisconnectMonitoring", 20) && client.WaitFor("BeginDisconnectMonitoring", 20))
                    return (host, client);
                Assert.True(attempt < 3, "the two starts did not meet");
                games.ForEach(g => g.Dispose());
                games.Clear();
            }
        }

        [Fact]
        public void RelayMatchPlaysToGameOverOnBothSides()
        {
            (Game host, Game client) = Meet("RELAY");
            Assert.True(client.Has("relay:True"));

            foreach (Game g in games)
            {
                Assert.True(g.WaitFor("End game from total Time", 60));
                g.Send("until HomeButton 10", "screen");
                Assert.True(g.WaitFor("  HOME", 10));
                Assert.True(g.WaitFor("Rank of ", 10)); // the result booked by the PlayFab stand-in
            }
            Assert.NotEqual(host.Has("  VICTORY"), client.Has("  VICTORY"));
        }

        [Fact]
        public void PunchConnectsOverThePunchedPort()
        {
            (Game host, Game client) = Meet("PUNCH_RELAY", 1);
            Assert.True(host.Has("NATServer created. Listening on port"));
            Assert.True(client.Has("Client ready on port") && client.Has("relay:False"));
        }

        [Fact]
        public void VanishedOpponentEndsTheMatchAndIsCounted()
        {
            (Game host, Game client) = Meet("RELAY");
            Assert.True(host.WaitFor("Character [1]", 20)); // the first turn handed over
            client.Kill();

            Assert.True(host.WaitFor("End game from total Time", 40));
            host.Send("until HomeButton 10", "screen");
            Assert.True(host.WaitFor("  VICTORY", 10));
            Assert.True(host.WaitFor("Rank of ", 10));
        }
    }
}
