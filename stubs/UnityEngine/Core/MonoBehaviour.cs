// Stand-in for Unity's UnityEngine.MonoBehaviour (headless engine; see README "Stand-ins").
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnabled, m_Dying;

        public static void print(object message) => Debug.Log(message);

        // Invoke timers (scaled time; they keep running while the object is disabled or inactive)
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new ArgumentException("Invoke repeat rate has to be larger than 0.00001F");
            EngineHost.AddInvoke(this, methodName, time, repeatRate);
        }
        public void CancelInvoke() => EngineHost.s_Invokes.RemoveAll(i => i.owner == (object)this);
        public void CancelInvoke(string methodName) => EngineHost.s_Invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        public bool IsInvoking() => EngineHost.s_Invokes.Any(i => i.owner == (object)this);
        public bool IsInvoking(string methodName) => EngineHost.s_Invokes.Any(i => i.owner == (object)this && i.method == methodName);

        // Coroutines
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Life.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Life.FindMethod(GetType(), methodName, value == null ? 1 : 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                EngineHost.LogError(string.Format("Coroutine '{0}' couldn't be started!", methodName));
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return EngineHost.StartRoutine(this, routine, methodName);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineHost.StopRoutines(c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) EngineHost.StopRoutines(c => c.owner == (object)this && c.routine == routine); }
        public void StopCoroutine(string methodName) => EngineHost.StopRoutines(c => c.owner == (object)this && c.methodName == methodName);
        public void StopAllCoroutines() => EngineHost.StopRoutines(c => c.owner == (object)this);
    }
}
