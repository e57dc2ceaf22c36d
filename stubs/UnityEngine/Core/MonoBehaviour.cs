// Stand-in for Unity's UnityEngine.MonoBehaviour (headless engine; see README "Stand-ins").
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnabled, m_Dying;

        public static void print(object message) => Debug.Log(message);

        // Invoke timers (scaled time; they keep running while the object is disabled or inactive)
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time);
        public void CancelInvoke() => EngineHost.s_Invokes.RemoveAll(i => i.owner == (object)this);
        public void CancelInvoke(string methodName) => EngineHost.s_Invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);

        // Coroutines
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartRoutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineHost.StopRoutines(c => c == routine); }
        public void StopAllCoroutines() => EngineHost.StopRoutines(c => c.owner == (object)this);
    }
}
