// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
        public int buildIndex { get; }
        public string name { get; }
        public bool isLoaded => buildIndex >= 0 && SceneManager.s_Loaded.Contains(buildIndex);
        public bool IsValid() => buildIndex >= 0;
        /// <summary>
        /// Scenes compare by build index in this stub, so two additive loads of the same build
        /// index count as the same scene; Unity compares by an internal handle, which differs for
        /// each loaded copy.
        /// </summary>
        public static bool operator ==(Scene a, Scene b) => a.buildIndex == b.buildIndex;
        public static bool operator !=(Scene a, Scene b) => a.buildIndex != b.buildIndex;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => buildIndex;
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, (string name, Action build)> s_Scenes = new Dictionary<int, (string, Action)>();
        internal static readonly HashSet<int> s_Loaded = new HashSet<int>();
        static Scene s_Active = new Scene(-1, "");
        static (int index, LoadSceneMode mode)? s_Pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Host side: how a scene of the build is made, in code.
        public static void AddScene(int buildIndex, string name, Action build) => s_Scenes[buildIndex] = (name, build);

        public static int sceneCountInBuildSettings => s_Scenes.Count;
        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// Only an exact name match is tried, and the first match the dictionary enumerates wins;
        /// Unity also accepts a scene path here.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            foreach (var kv in s_Scenes)
                if (kv.Value.name == sceneName) { LoadScene(kv.Key, mode); return; }
            EngineHost.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
        }

        // Called from a frame (game code) the load happens at the start of the next frame, as in Unity; from the host, at once.
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (!s_Scenes.ContainsKey(sceneBuildIndex))
            {
                EngineHost.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (EngineHost.s_InFrame) s_Pending = (sceneBuildIndex, mode);
            else Load(sceneBuildIndex, mode);
        }

        internal static void RunPending()
        {
            if (s_Pending == null) return;
            var p = s_Pending.Value;
            s_Pending = null;
            Load(p.index, p.mode);
        }

        static void Load(int index, LoadSceneMode mode)
        {
            var (name, build) = s_Scenes[index];
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in EngineHost.s_Objects.ToArray())
                    if (!go.m_Destroyed && go.transform.m_Parent is null && !go.m_DontDestroy) Life.DestroyNow(go);
                s_Loaded.Clear();
                Time.s_LevelLoadTime = Time.s_Time;
            }
            var scene = new Scene(index, name);
            s_Loaded.Add(index);
            if (mode == LoadSceneMode.Single) s_Active = scene;
            // As when Unity loads a scene: every object is made first, then Awake/OnEnable run.
            Life.s_Defer++;
            try { build?.Invoke(); }
            catch (Exception e) { EngineHost.LogException(e); }
            finally { Life.s_Defer--; }
            if (Life.s_Defer == 0) Life.RefreshAll();
            if (sceneLoaded != null)
                foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
                    try { h(scene, mode); } catch (Exception e) { EngineHost.LogException(e); }
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Loaded.Clear();
            s_Active = new Scene(-1, "");
            s_Pending = null;
            sceneLoaded = null;
        }
    }
}
