// Stand-in for Unity's UnityEngine.Animator, RuntimeAnimatorController and AnimationClip (headless engine; see README "Stand-ins").
// The Animator records its parameters and triggers; it plays nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; } = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // Host API: every trigger set, in order.
        public readonly List<string> history = new List<string>();

        public void SetTrigger(string name) { triggers.Add(name); history.Add(name); }

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b ? b : triggers.Contains(name);
    }
}
