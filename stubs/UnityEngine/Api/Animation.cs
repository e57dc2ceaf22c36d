// Stand-in for Unity's UnityEngine.Animator, RuntimeAnimatorController and AnimationClip (headless engine; see README "Stand-ins").
// The Animator records its parameters, triggers and played states; it plays nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip() { }
        public AnimationClip(string clipName) { name = clipName; }
    }

    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] clips = new AnimationClip[0];
        public RuntimeAnimatorController() { }
        // Host API: a controller whose clips carry these names.
        public RuntimeAnimatorController(params string[] clipNames) { clips = Array.ConvertAll(clipNames, n => new AnimationClip(n)); }
        public AnimationClip[] animationClips { get => clips; set => clips = value ?? new AnimationClip[0]; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // Host API: every trigger set and state played, in order.
        public readonly List<string> history = new List<string>();
        // Host API: the last state passed to Play.
        public string currentState { get; private set; }

        public void SetTrigger(string name) { triggers.Add(name); history.Add(name); }
        public void ResetTrigger(string name) => triggers.Remove(name);
        // Host API: a trigger stays set until ResetTrigger, since no transition consumes it here.
        public bool IsTriggerSet(string name) => triggers.Contains(name);

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b ? b : triggers.Contains(name);
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;

        public void Play(string stateName) { currentState = stateName; history.Add(stateName); }
    }
}
