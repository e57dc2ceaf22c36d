/*
 * Drives the whole game through its scenes in simulated time and finds UI objects by name. The
 * tests cover logging in and out, changing the team, searching for a match and cancelling, timing
 * out into an AI match, spectating, and a full battle to its result screen and back home. Each
 * test starts from a reset engine, with player prefs and the store redirected under a per-test
 * temporary directory, and with the static user and sound state cleared. Start loads scene 0 and
 * waits for scene 1. Login adds typing a name and waiting for PlayButton. Run and Shows poll
 * conditions once per simulated frame.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // The game run as the start runs it (GameScenes builds the scenes, input goes through GameScenes), in simulated time.
    public class FlowTests : IDisposable
    {
        /// <summary>
        /// Holds the prefs and store subfolders for this test only; Dispose deletes it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "flow-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved because the search test points the config at an unused port; Dispose writes this
        /// value back.
        /// </summary>
        readonly string photonPort = PhotonUtils.getThunderConfig().localServerPort;

        public FlowTests()
        {
            EngineHost.Reset();
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_DIR", Path.Combine(dir, "prefs"));
            Environment.SetEnvironmentVariable("PLAYFAB_STORE_DIR", Path.Combine(dir, "store"));
            // These statics would otherwise carry a logged-in user and mute settings from one test
            // into the next.
            GameManager.user = GameManager.otherUser = null;
            SoundManager.musicMuted = SoundManager.effectsMuted = false;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            PhotonUtils.getThunderConfig().localServerPort = photonPort;
            // A directory that cannot be removed is left behind instead of failing the test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        // The backend answers on its own threads: each simulated frame leaves it a moment.
        static bool Run(Func<bool> done, float seconds) => EngineHost.RunUntil(() => { Thread.Sleep(2); return done(); }, seconds);

        /// <summary>
        /// Waits up to 30 simulated seconds by default for an object of that name to exist.
        /// </summary>
        static bool Shows(string name, float seconds = 30f) => Run(() => GameScenes.Find(name) != null, seconds);

        /// <summary>
        /// GameScenes.Find returns null for an absent object, and calling GetComponent on null
        /// throws, so this is used only after the object is known to be shown.
        /// </summary>
        static string TextOf(string name) => GameScenes.Find(name).GetComponent<Text>().text;

        /// <summary>
        /// Reboots the game: the engine is reset, the AI flag is cleared, the scenes are registered
        /// with the optional modes, scene 0 is loaded and the test waits up to 5 s for build index
        /// 1.
        /// </summary>
        internal static void Start(GameScenes.Modes modes = null)
        {
            EngineHost.Reset();
            // This static flag survives an engine reset, so it is cleared on every start.
            AiBehaviour.lastAIBehaviour = false;
            GameScenes.Register(modes);
            SceneManager.LoadScene(0);
            Run(() => SceneManager.GetActiveScene().buildIndex == 1, 5f);
        }

        static void Login(string name, GameScenes.Modes modes = null)
        {
            Start(modes);
            Assert.True(GameScenes.Type("UsernameInput", name));
            Assert.True(GameScenes.Press("LoginButton"));
            Assert.True(Shows("PlayButton"));
        }

        [Fact]
        public void LoginRegistersLogsInAgainAndLogsOut()
        {
            Start();
            // Typed spaces are dropped, so "a b" becomes "ab", and with "ab" the login button
            // stays disabled. "ab c" becomes "abc", which logs in.
            Assert.True(GameScenes.Type("UsernameInput", "a b"));
            Assert.Equal("ab", GameObject.Find("UsernameInput").GetComponent<InputField>().text);
            Assert.False(GameObject.Find("LoginButton").GetComponent<Button>().interactable);
            GameScenes.Type("UsernameInput", "ab c");
            Assert.True(GameScenes.Press("LoginButton"));
            Assert.True(Shows("PlayButton"));
            Assert.Equal("abc", TextOf("PlayerName"));
            // The default team shows Knight, Ranger and Mage in slots 0 to 2.
            Assert.Equal(new[] { "Knight", "Ranger", "Mage" }, Enumerable.Range(0, 3).Select(i => GameObject.Find("TeamCard" + i).transform.Find("Name").GetComponent<Text>().text));

            // A second boot with the saved name goes straight to the hub without typing.
            Start();
            Assert.True(Shows("PlayButton"));
            Assert.Equal("abc", TextOf("PlayerName"));
            Assert.True(GameScenes.Press("LogoutButton"));
            Assert.True(Shows("LoginButton"));
            // Logout leaves the username key stored but empty; only CleanDataButton removes it.
            Assert.Equal("", PlayerPrefs.GetString(GuiLoginManager.usernameData));
            Assert.True(GameScenes.Press("CleanDataButton"));
            Assert.False(PlayerPrefs.HasKey(GuiLoginManager.usernameData));

            // A name saved by an older version moves to the new keys at boot and logs in.
            PlayerPrefs.SetString(GuiLoginManager.usernameOldData, "abc");
            // The old-format password is the device's unique identifier.
            PlayerPrefs.SetString(GuiLoginManager.passwordOldData, SystemInfo.deviceUniqueIdentifier);
            PlayerPrefs.Save();
            Start();
            Assert.True(Shows("PlayButton"));
            Assert.False(PlayerPrefs.HasKey(GuiLoginManager.usernameOldData));
        }

        [Fact]
        public void TeamCardPutsAnotherHeroInItsSlotAndSaves()
        {
            Login("hubby");
            // The card counter of slot 1 reads 0 of 2 cards.
            Assert.Equal("0/2", GameObject.Find("TeamCard1").transform.Find("Cards").GetComponent<Text>().text);
            Assert.True(GameScenes.Press("TeamCard1"));
            Assert.True(Shows("HeroCard(Clone)#2"));
            // Choosing Mage for slot 1 moves Ranger into Mage's old slot 2: {1,2,3} becomes
            // {1,3,2}, and the change is already saved when the hub shows again.
            Assert.True(GameScenes.Press("HeroCard(Clone)#2"));
            Assert.True(Shows("PlayButton"));

            Assert.Equal("Mage", GameObject.Find("TeamCard1").transform.Find("Name").GetComponent<Text>().text);
            Assert.Equal("Ranger", GameObject.Find("TeamCard2").transform.Find("Name").GetComponent<Text>().text);
            Assert.Equal(new[] { 1, 3, 2 }, Player.GetLocalPlayer(GameManager.user.id, "hubby").preferences.selectCharacters);

            // A card without its optional parts hides for an empty slot.
            GuiHubCharacterSelect bare = new GameObject("Bare").AddComponent<GuiHubCharacterSelect>();
            bare.SetCharacter(null);
            // With a null character, the card deactivates its own GameObject.
            Assert.False(bare.gameObject.activeSelf);
        }

        [Fact]
        public void SearchCancelsThenTimesOutIntoAnAiMatchAndSpectates()
        {
            // No Photon server answers on this port: the search finds nobody.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            PhotonUtils.getThunderConfig().localServerPort = port.ToString();

            Login("seeker");
            // A 3-second matchmaking timeout keeps the search short in simulated time.
            GuiPersistentManager.matchmakerTimeOut = 3f;
            Assert.True(GameScenes.Press("PlayButton"));
            Assert.True(Shows("CancelButton"));
            // The opponent lost before any battle: the timed-out popup, whose OK goes back to the hub.
            NetworkingClientMessageController.Instance.RegisterClientHandlers();
            MatchmakingController.Instance.NotifyMatchDesync();
            Assert.True(GameScenes.Press("TimedOutButton"));
            Assert.True(Shows("PlayButton"));
            Assert.Null(GameScenes.Find("TimedOutButton"));
            // Pressing a button locks its group for a short time (see the last test), so the test
            // waits for PlayButton to become interactable before pressing it again.
            Run(() => GameObject.Find("PlayButton").GetComponent<Button>().interactable, 2f);
            Assert.True(GameScenes.Press("PlayButton"));
            Assert.True(Shows("CancelButton"));
            Assert.True(GameScenes.Press("CancelButton"));
            Assert.True(Shows("PlayButton"));
            Assert.Null(GameScenes.Find("CancelButton"));

            Run(() => GameObject.Find("PlayButton").GetComponent<Button>().interactable, 2f);
            Assert.True(GameScenes.Press("PlayButton"));
            // With no server, the third search times out into a match against a temporary AI,
            // which the next two assertions check.
            Assert.True(Run(() => BattleManager.Instance != null && BattleManager.Instance.battleState == BattleState.OnBattle, 20f));
            Assert.True(GameManager.Instance.IABehaviour && GameManager.Instance.tempIA);
            Assert.Equal(GameManager.otherUser.name, TextOf("OtherName"));

            // Spectate mode shows the spectated user as player one, and the battle plays on with
            // no input until some unit has lost health.
            Start(new GameScenes.Modes { spectateMode = true });
            Assert.True(Shows("PlayButton"));
            Assert.True(GameScenes.Press("PlayButton"));
            Assert.True(Run(() => BattleManager.Instance != null && BattleManager.Instance.battleState == BattleState.OnBattle, 20f));
            Assert.Equal(GameManager.spectateUser.id, BattleManager.Instance.playerOne.user.id);
            Assert.True(EngineHost.RunUntil(() => BattleManager.Instance.playerOne.characters.Concat(BattleManager.Instance.playerTwo.characters).Any(c => c.status.health < c.statusBasic.health), 30f));
        }

        [Fact]
        public void BattleAgainstTheAiWalksRestsThenWalkedTurnsPassByTimerAndByAutoBattleToGameOverAndHome()
        {
            // IABehaviour mode gives a battle against the AI without any search.
            Login("fighter", new GameScenes.Modes { IABehaviour = true });
            Assert.True(GameScenes.Press("PlayButton"));
            BattleManager battle = null;
            Assert.True(Run(() => (battle = BattleManager.Instance) != null && battle.battleState == BattleState.OnBattle, 10f));
            Assert.True(SoundManager.Instance.musicsSource.Single(s => s.name == "Battle").isPlaying);

            // The local unit's turn: a click on a walkable cell walks, Rest's button shows its area and a click on it casts it.
            CharacterBehaviour unit = Walk(battle);
            Assert.True(GameScenes.Press("PassTurn"));
            // Rest's area marks the unit's own cell with skill behaviour 2, and clicking that cell
            // casts it and ends the turn.
            Assert.Equal(2, unit.tablePart.skillBehaviour);
            Assert.True(GameScenes.ClickCell(unit.tablePart.id));
            Assert.True(EngineHost.RunUntil(() => battle.GetCurrentCharacter() != unit, 10f));
            Assert.True(SoundManager.Instance.buttonsSource[0].playCount > 0);

            // A local turn left idle after a walk is passed by the turn timer.
            CharacterBehaviour idle = Walk(battle);
            // The turn must still be running 5 s before maxTimeToPlay, and it must pass within the
            // following 10 s.
            Assert.False(EngineHost.RunUntil(() => battle.GetCurrentCharacter() != idle, BattleManager.maxTimeToPlay - 5f));
            Assert.True(EngineHost.RunUntil(() => battle.GetCurrentCharacter() != idle, 10f));

            // Auto battle turned on after a walk: the AI ends that turn, then plays on.
            CharacterBehaviour walked = Walk(battle);
            Assert.True(GameScenes.Press("AutoBattleToggle"));
            Assert.True(EngineHost.RunUntil(() => battle.GetCurrentCharacter() != walked, 10f));
            // Auto battle plays every remaining turn; up to 900 simulated seconds are allowed for
            // the game to end.
            Assert.True(EngineHost.RunUntil(() => GameScenes.Find("HomeButton") != null, 900f));
            bool won = TextOf("Result") == "VICTORY";
            Assert.Contains(TextOf("Result"), new[] { "VICTORY", "DEFEAT" });
            // VICTORY is shown exactly when every unit of player two is dead.
            Assert.Equal(won, battle.playerTwo.characters.All(c => c.state == CharacterState.Dead));

            Assert.True(GameScenes.Press("HomeButton"));
            Assert.True(Shows("PlayButton"));
            Player saved = Player.GetLocalPlayer(GameManager.user.id, "fighter");
            // Gold ends above the 500 start whether the game was won or lost, and the matching
            // counter is 1.
            Assert.True(saved.gold > 500);
            Assert.Equal(1, won ? saved.winCount : saved.loseCount);
            // The hub shows gold with "n0" group separators.
            Assert.Equal(saved.gold.ToString("n0"), TextOf("PlayerGold"));
        }

        // Waits for a local turn and walks that unit to a cell its walk reaches.
        static CharacterBehaviour Walk(BattleManager battle)
        {
            // PassTurn appears only on a local unit's turn; up to 60 s covers the opponent's
            // turns.
            Assert.True(EngineHost.RunUntil(() => GameScenes.Find("PassTurn") != null, 60f));
            CharacterBehaviour unit = battle.GetCurrentCharacter();
            // The first cell with basic behaviour 1 is the walk target.
            HexagonTablePart to = HexagonTableManager.Instance.parts.First(p => p.basicBehaviour == 1);
            Assert.True(GameScenes.ClickCell(to.id));
            // The walk is complete once the unit stands on the target cell and PassTurn shows
            // again.
            Assert.True(EngineHost.RunUntil(() => unit.tablePart == to && GameScenes.Find("PassTurn") != null, 10f));
            return unit;
        }

        [Fact]
        public void AButtonLocksItsGroupForItsTimer()
        {
            Login("locker");
            Button play = GameObject.Find("PlayButton").GetComponent<Button>();
            Assert.True(GameScenes.Press("TeamCard0"));
            Assert.False(play.interactable);
            // The group lock ends within 0.6 simulated seconds.
            EngineHost.Advance(0.6f);
            Assert.True(play.interactable);
        }
    }
}
