// Host side of the headless stand-in for Unity's player loop: the frame loop that the start and the tests drive
// (not a Unity API; see README "Stand-ins").
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class InvokeTimer { public MonoBehaviour owner; public string method; public double due; }

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<InvokeTimer> s_Invokes = new List<InvokeTimer>();
        static readonly List<Coroutine> s_Routines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> s_Destroys = new List<(Object, double)>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        internal static bool s_InFrame;
        static bool s_PastEndOfFrame;

        internal static void LogException(Exception e) => Console.Error.WriteLine(e);
        internal static void LogError(string message) => Console.Error.WriteLine(message);

        public static void Post(Action action) { if (action != null) s_Posted.Enqueue(action); }

        public static void Step(float deltaTime)
        {
            s_InFrame = true;
            s_PastEndOfFrame = false;
            try
            {
                Time.frameCount++;
                Time.s_UnscaledDeltaTime = deltaTime;
                Time.s_DeltaTime = deltaTime * Time.timeScale;
                Time.s_UnscaledTime += deltaTime;
                Time.s_Time += Time.s_DeltaTime;

                for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out Action a); n--)
                    try { a(); } catch (Exception e) { LogException(e); }
                SceneManager.RunPending();
                RunStarts();

                // Fixed steps of fixedDeltaTime in scaled time; at most maximumDeltaTime's worth per frame, as in Unity.
                float fdt = Time.fixedDeltaTime;
                for (int n = fdt > 0f ? (int)Math.Ceiling(Time.maximumDeltaTime / fdt) : 0; fdt > 0f && Time.s_FixedTime + fdt <= Time.s_Time + 1e-7; n--)
                {
                    if (n == 0) { Time.s_FixedTime = Time.s_Time; break; }
                    Time.s_FixedTime += fdt;
                    Time.s_InFixed = true;
                    try
                    {
                        Message("FixedUpdate");
                        Resume(c => c.wait == Coroutine.Wait.Fixed);
                    }
                    finally { Time.s_InFixed = false; }
                }

                Message("Update");
                Resume(c => c.wait == Coroutine.Wait.Frame && c.frame <= Time.frameCount
                    || c.wait == Coroutine.Wait.Seconds && c.frame <= Time.frameCount && c.until <= Time.s_Time);
                RunInvokes();
                Message("LateUpdate");
                // Unity resumes WaitForEndOfFrame coroutines after the frame has been rendered;
                // nothing is drawn here, so they resume straight after LateUpdate.
                s_PastEndOfFrame = true;
                Resume(c => c.wait == Coroutine.Wait.EndOfFrame && c.frame <= Time.frameCount);

                // Delayed and same-frame destroys are carried out here, after the end-of-frame
                // coroutines have run, so such a coroutine still sees objects destroyed this
                // frame; in Unity the destruction happens before rendering, and therefore before
                // WaitForEndOfFrame resumes.
                foreach (var d in s_Destroys.ToArray())
                    if (d.due <= Time.s_Time) { s_Destroys.Remove(d); Life.DestroyNow(d.obj); }
            }
            finally { s_InFrame = false; }
        }

        public static void Advance(float seconds, float frame = 1f / 30f)
        {
            for (double done = 0; done < seconds - 1e-6;)
            {
                float dt = (float)Math.Min(frame, seconds - done);
                Step(dt);
                done += dt;
            }
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds, float frame = 1f / 30f)
        {
            for (double t = 0; !done() && t < maxSeconds; t += frame) Step(frame);
            return done();
        }

        public static bool RunRealtime(Func<bool> done, float maxSeconds = float.PositiveInfinity, float frame = 1f / 60f)
        {
            var clock = Stopwatch.StartNew();
            double last = -frame;
            while (!done() && clock.Elapsed.TotalSeconds < maxSeconds)
            {
                double now = clock.Elapsed.TotalSeconds;
                Step((float)Math.Min(Math.Max(now - last, 1e-4), Time.maximumDeltaTime));
                last = now;
                int sleep = (int)((now + frame - clock.Elapsed.TotalSeconds) * 1000);
                if (sleep > 0) Thread.Sleep(sleep);
            }
            return done();
        }

        public static void Reset()
        {
            Life.s_Defer = 0;
            s_InFrame = true; // a scene load asked for by an OnDestroy waits, and is dropped below
            for (int pass = 0; pass < 3 && s_Objects.Count > 0; pass++)
                foreach (GameObject go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.transform.m_Parent is null)
                        try { Life.DestroyNow(go); } catch (Exception e) { LogException(e); }
            s_InFrame = false;
            foreach (GameObject go in s_Objects) { go.m_Destroyed = true; foreach (Component c in go.m_Components) c.m_Destroyed = true; }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Invokes.Clear();
            s_Routines.Clear();
            s_Destroys.Clear();
            while (s_Posted.TryDequeue(out _)) { }
            SceneManager.Reset();
            Time.Reset();
        }

        internal static void QueueDestroy(Object obj, float t) => s_Destroys.Add((obj, Time.s_Time + Math.Max(t, 0f)));

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed)
                {
                    mb.m_Started = true;
                    Life.Call(mb, "Start");
                }
        }

        static void Message(string name)
        {
            RunStarts();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed) Life.Call(mb, name);
        }

        // Invoke timers
        internal static void AddInvoke(MonoBehaviour owner, string method, float time) =>
            s_Invokes.Add(new InvokeTimer { owner = owner, method = method, due = Time.s_Time + Math.Max(time, 0f) });

        static void RunInvokes()
        {
            foreach (InvokeTimer i in s_Invokes.OrderBy(i => i.due).ToArray())
            {
                if (i.due > Time.s_Time || !s_Invokes.Contains(i)) continue;
                s_Invokes.Remove(i);
                if (i.owner.m_Destroyed) continue;
                var m = Life.FindMethod(i.owner.GetType(), i.method, 0);
                if (m == null) LogError(string.Format("Trying to Invoke method: {0}.{1} couldn't be called.", i.owner.GetType().Name, i.method));
                else Life.Invoke(m, i.owner, null, false);
            }
        }

        // Coroutines
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || owner.m_GameObject is null || !owner.m_GameObject.activeInHierarchy)
            {
                LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", owner.name));
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            s_Routines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopRoutines(Predicate<Coroutine> which)
        {
            foreach (Coroutine c in s_Routines.ToArray())
                if (which(c)) { c.done = true; s_Routines.Remove(c); }
        }

        static void Resume(Func<Coroutine, bool> due)
        {
            foreach (Coroutine c in s_Routines.ToArray())
                if (!c.done && due(c)) Advance(c);
        }

        // Runs a coroutine to its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            if (c.done) return;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (c.done) return;
            if (!more)
            {
                c.done = true;
                s_Routines.Remove(c);
                if (c.waiters != null) foreach (Coroutine w in c.waiters) Advance(w);
                return;
            }
            object y = c.routine.Current;
            c.frame = Time.frameCount + 1;
            c.wait = Coroutine.Wait.Frame;
            switch (y)
            {
                case WaitForSeconds s:
                    c.wait = Coroutine.Wait.Seconds;
                    c.until = Time.s_Time + s.m_Seconds;
                    break;
                case WaitForEndOfFrame _:
                    c.wait = Coroutine.Wait.EndOfFrame;
                    if (s_InFrame && !s_PastEndOfFrame) c.frame = Time.frameCount;
                    break;
                case WaitForFixedUpdate _:
                    c.wait = Coroutine.Wait.Fixed;
                    break;
                case Coroutine child:
                    WaitFor(c, child);
                    break;
                case IEnumerator nested:
                    WaitFor(c, StartRoutine(c.owner, nested));
                    break;
            }
        }

        static void WaitFor(Coroutine c, Coroutine child)
        {
            if (child == null || child.done) return;
            c.wait = Coroutine.Wait.Child;
            (child.waiters ??= new List<Coroutine>()).Add(c);
        }
    }
}
