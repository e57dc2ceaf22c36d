// Stand-in for Unity's UnityEngine.Application (headless engine; see README "Stand-ins").
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public static bool runInBackground { get; set; }
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static event Action quitting;

        // The player's version: the version of the program that hosts the game.
        public static string version
        {
            get
            {
                Version v = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version;
                return v == null ? "1.0" : v.Build > 0 ? v.ToString(3) : v.ToString(2);
            }
        }

        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "persistentdata");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void Quit()
        {
            foreach (MonoBehaviour mb in EngineHost.s_Behaviours.ToArray())
                if (!mb.m_Destroyed) Life.Call(mb, "OnApplicationQuit");
            try { quitting?.Invoke(); } catch (Exception e) { EngineHost.LogException(e); }
        }
    }
}
