// The start of the game: does Unity's part (GameScenes builds the scenes), loads the boot scene and runs the frame loop
// in real time, taking the player's input from standard input, one action a line:
//   type <object> <text>     text typed into an input field
//   press <object>           a click on a button or toggle (a name may end in #n: the n-th object of that name)
//   down / up <object>       the pointer pressed / released on it apart (a skill held down shows its description)
//   cell <id>                the mouse enters a board cell and clicks it
//   wait <seconds>           the game runs on
//   until <object|text> [s]  the game runs on until that control or text shows (at most 60 s by default)
//   screen / board           prints what the screen shows / the board
// Arguments: the scene's mode flags MonoPlayer, IABehaviour, spectateMode, autoBattle; networking settings
// photon=<host:port> (loopback Photon server), connection=<RELAY|PUNCH_RELAY|...>, stun=<host:port>; timeScale=<x>.
// Prefs and the PlayFab store: env UNITY_PLAYERPREFS_DIR and PLAYFAB_STORE_DIR.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        GameScenes.Register(new GameScenes.Modes
        {
            MonoPlayer = args.Contains("MonoPlayer"),
            IABehaviour = args.Contains("IABehaviour"),
            spectateMode = args.Contains("spectateMode"),
            autoBattle = args.Contains("autoBattle")
        });
        // Networking settings for this run (the shipped file stays as it is) and the speed of game time.
        PhotonThunderConfig config = PhotonUtils.getThunderConfig();
        string photon = Arg(args, "photon"), connection = Arg(args, "connection"), stun = Arg(args, "stun"), scale = Arg(args, "timeScale");
        if (photon != null)
        {
            string[] hostPort = photon.Split(':');
            config.useLocalServer = true;
            config.localServerIp = hostPort[0];
            if (hostPort.Length > 1) config.localServerPort = hostPort[1];
        }
        if (connection != null) config.connectionType = (PhotonThunderConnectionType)Enum.Parse(typeof(PhotonThunderConnectionType), connection);
        if (stun != null) config.stunServer = stun;
        if (scale != null) Time.timeScale = Seconds(scale);

        BlockingCollection<string> input = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            input.CompleteAdding();
        }) { IsBackground = true }.Start();

        SceneManager.LoadScene(0);
        EngineHost.RunRealtime(() => SceneManager.GetActiveScene().buildIndex > 0, 5f);
        while (true)
        {
            string line = null;
            EngineHost.RunRealtime(() => line != null || input.TryTake(out line) || input.IsCompleted);
            if (line == null) break;
            try { Run(line.Trim()); }
            catch (Exception e) { Console.Error.WriteLine(e); }
            EngineHost.RunRealtime(() => false, 0.05f);
        }
        Console.Out.Flush();
        Environment.Exit(0);
    }

    static void Run(string line)
    {
        if (line == "" || line.StartsWith("#")) return;
        Console.WriteLine("> " + line);
        string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        string arg = w.Length > 1 ? w[1] : "";
        bool ok = true;
        switch (w[0])
        {
            case "type":
                ok = GameScenes.Type(arg, w.Length > 2 ? w[2] : "");
                break;
            case "press":
                ok = GameScenes.Press(arg);
                break;
            case "down":
                ok = GameScenes.PointerDown(arg);
                break;
            case "up":
                ok = GameScenes.PointerUp(arg);
                break;
            case "cell":
                ok = GameScenes.ClickCell(int.Parse(arg));
                break;
            case "wait":
                EngineHost.RunRealtime(() => false, Seconds(arg));
                break;
            case "until":
                ok = EngineHost.RunRealtime(() => Shown(arg), Seconds(w.Length > 2 ? w[2] : "60"));
                break;
            case "screen":
                GameScenes.Screen().ForEach(s => Console.WriteLine("  " + s));
                break;
            case "board":
                GameScenes.Board().ForEach(s => Console.WriteLine("  " + s));
                break;
            default:
                ok = false;
                break;
        }
        if (!ok) Console.WriteLine("  (nothing happened: " + line + ")");
    }

    // The object's name or text is among what the screen shows.
    static bool Shown(string name) => GameScenes.Screen().Any(s => s.StartsWith("[" + name) || s == name);

    static string Arg(string[] args, string key) => args.Where(a => a.StartsWith(key + "=")).Select(a => a.Substring(key.Length + 1)).FirstOrDefault();

    static float Seconds(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
