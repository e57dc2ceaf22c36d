// Stand-in for Unity's script life cycle: messages by name, Awake/OnEnable/OnDisable/OnDestroy, destruction (headless engine; see README "Stand-ins").
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Life
    {
        // While > 0 (a scene being built, a clone being made) Awake/OnEnable wait until the objects are complete.
        internal static int s_Defer;
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        // A method of a script by name, any visibility, the most derived first; argc -1: any count.
        internal static MethodInfo FindMethod(Type type, string name, int argc) => s_Methods.GetOrAdd((type, name, argc), k =>
        {
            for (Type t = k.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == k.Item2 && !m.IsGenericMethodDefinition && (k.Item3 < 0 || m.GetParameters().Length == k.Item3)) return m;
            return null;
        });

        internal static object Invoke(MethodInfo m, object target, object arg, bool withArg)
        {
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new[] { withArg ? arg : DefaultOf(m.GetParameters()[0].ParameterType) };
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e) { EngineHost.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { EngineHost.LogException(e); }
            return null;
        }
        static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        // A life-cycle message; Start (or any message) written as a coroutine runs as one.
        internal static void Call(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, 0);
            if (m == null) return;
            object r = Invoke(m, mb, null, false);
            if (r is IEnumerator e && !mb.m_Destroyed) mb.StartCoroutine(e);
        }

        // SendMessage to the scripts of one active object: the method with the argument's arity first.
        internal static bool Send(GameObject go, string method, object value)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is not MonoBehaviour mb || mb.m_Destroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), method, value == null ? 0 : 1) ?? FindMethod(mb.GetType(), method, value == null ? 1 : 0);
                if (m == null) continue;
                any = true;
                object r = Invoke(m, mb, value, value != null);
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            return any;
        }

        // Bring a script's Awake/OnEnable/OnDisable up to date with its object's state.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (s_Defer > 0 || mb.m_Destroyed || mb.m_Dying || mb.m_GameObject is null) return;
            bool active = mb.m_GameObject.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
                if (mb.m_Destroyed) return;
                active = mb.m_GameObject.activeInHierarchy;
            }
            bool want = active && mb.m_Awoken && mb.m_Enabled;
            if (want != mb.m_OnEnabled)
            {
                mb.m_OnEnabled = want;
                Call(mb, want ? "OnEnable" : "OnDisable");
            }
            if (!mb.m_GameObject.activeInHierarchy) EngineHost.StopRoutines(c => c.owner == (object)mb);
        }

        internal static void RefreshTree(GameObject root)
        {
            if (s_Defer > 0) return;
            foreach (GameObject go in root.Tree(true).ToArray())
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb) Refresh(mb);
        }

        internal static void RefreshAll()
        {
            foreach (MonoBehaviour mb in EngineHost.s_Behaviours.ToArray()) Refresh(mb);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                GameObject[] tree = go.Tree(true).ToArray();
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components) if (c is MonoBehaviour mb) mb.m_Dying = true;
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, "OnDisable"); }
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken) { mb.m_Awoken = false; Call(mb, "OnDestroy"); }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.m_Components) Forget(c);
                    g.m_Destroyed = true;
                    EngineHost.s_Objects.Remove(g);
                }
            }
            else if (obj is Transform)
                EngineHost.LogError("Destroying the transform component is not allowed. Destroy the GameObject instead.");
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    mb.m_Dying = true;
                    if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, "OnDisable"); }
                    if (mb.m_Awoken) { mb.m_Awoken = false; Call(mb, "OnDestroy"); }
                }
                comp.m_GameObject?.m_Components.Remove(comp);
                Forget(comp);
            }
            else obj.m_Destroyed = true;
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb)
            {
                EngineHost.s_Behaviours.Remove(mb);
                EngineHost.s_Invokes.RemoveAll(i => i.owner == (object)mb);
                EngineHost.StopRoutines(r => r.owner == (object)mb);
            }
        }
    }
}
