// Stand-in for Unity's UnityEngine.PlayerPrefs (headless engine; see README "Stand-ins").
// Kept in <dir>/playerprefs.json, dir = env UNITY_PLAYERPREFS_DIR (default <temp>/playerprefs).
// The file is re-read when that variable changes; Set* stay in memory until Save (or process exit).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Every call locks one gate and goes through Current, which reloads the store when the folder
    /// changes and so drops sets not yet saved for the old folder. A key lives in one table only,
    /// so setting it as another type replaces it. Save writes a temp file, then moves it over the
    /// old one.
    /// </summary>
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object gate = new object();
        static Store store;
        static string loadedDir;
        static bool dirty;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { lock (gate) { if (dirty) Write(); } };
        }

        // Host API: the folder in use now.
        public static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "playerprefs") : dir;
            }
        }

        static Store Current()
        {
            string dir = Folder;
            if (store == null || dir != loadedDir)
            {
                loadedDir = dir;
                dirty = false;
                string file = Path.Combine(dir, "playerprefs.json");
                store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
            }
            return store;
        }

        static void Write()
        {
            Directory.CreateDirectory(loadedDir);
            string file = Path.Combine(loadedDir, "playerprefs.json");
            File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(store, Formatting.Indented));
            File.Move(file + ".tmp", file, true);
            dirty = false;
        }

        static void Remove(Store s, string key) { s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); }

        static void Set<T>(Func<Store, Dictionary<string, T>> table, string key, T value)
        {
            lock (gate) { Store s = Current(); Remove(s, key); table(s)[key] = value; dirty = true; }
        }

        static T Get<T>(Func<Store, Dictionary<string, T>> table, string key, T defaultValue)
        {
            lock (gate) return table(Current()).TryGetValue(key, out T v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(s => s.ints, key, value);
        public static void SetFloat(string key, float value) => Set(s => s.floats, key, value);
        public static void SetString(string key, string value) => Set(s => s.strings, key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(s => s.ints, key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(s => s.floats, key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(s => s.strings, key, defaultValue);

        public static bool HasKey(string key)
        {
            lock (gate) { Store s = Current(); return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); }
        }

        public static void DeleteKey(string key) { lock (gate) { Remove(Current(), key); dirty = true; } }
        public static void DeleteAll() { lock (gate) { Current(); store = new Store(); dirty = true; } }
        public static void Save() { lock (gate) { Current(); Write(); } }
    }
}
