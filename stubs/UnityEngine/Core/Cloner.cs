// Stand-in for Unity's serializer as used by Instantiate and AddComponent: copies serialized fields and fills
// null lists, arrays and [Serializable] class fields (headless engine; see README "Stand-ins").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable SYSLIB0050 // Unity's [Serializable]/[NonSerialized] rules are read from the type metadata

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Type[] s_Stop = { typeof(Transform), typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object), typeof(object) };

        static bool IsStub(Type t) => t.Assembly == typeof(Object).Assembly;

        /// <summary>
        /// Any attribute type named SerializeField counts here, whatever its namespace, while Unity
        /// recognises only UnityEngine.SerializeField.
        /// </summary>
        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized &&
            (f.IsPublic || f.CustomAttributes.Any(a => a.AttributeType.Name == "SerializeField"));

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && (t.Attributes & TypeAttributes.Serializable) != 0 && !(t.Namespace ?? "").StartsWith("System");

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializable(Type t, bool element = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Namespace == "UnityEngine" || (t.Attributes & TypeAttributes.Serializable) != 0 && !(t.Namespace ?? "").StartsWith("System");
            if (!element && t.IsArray && t.GetArrayRank() == 1) return IsSerializable(t.GetElementType(), true);
            if (!element && IsList(t)) return IsSerializable(t.GetGenericArguments()[0], true);
            return IsSerializableClass(t);
        }

        static IEnumerable<FieldInfo> FieldsOf(Type type)
        {
            for (Type t = type; t != null && !s_Stop.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields)) yield return f;
        }

        // Unity's serialized fields of game types; every field of a stand-in type (its state is what Unity would serialize).
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                bool all = IsStub(f.DeclaringType);
                if (!all && (!IsSerialized(f) || !IsSerializable(f.FieldType))) continue;
                if (f.IsInitOnly && !all) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth, all));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool all)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (t.IsValueType || v is string || v is Delegate) return v;
            if (depth > 10) return all ? v : null;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1, all), i);
                return r;
            }
            if (IsList(t))
            {
                var src = (IList)v;
                var r = (IList)Activator.CreateInstance(t);
                foreach (object e in src) r.Add(CopyValue(e, map, depth + 1, all));
                return r;
            }
            if (IsSerializableClass(t))
            {
                object r;
                try { r = Activator.CreateInstance(t, true); } catch (MissingMethodException) { return all ? v : null; }
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            // A stand-in's own collections (e.g. recorded parameters) are copied, not shared.
            if (all && v is IEnumerable)
                foreach (ConstructorInfo c in t.GetConstructors())
                {
                    ParameterInfo[] ps = c.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsInterface && ps[0].ParameterType.IsAssignableFrom(t)) return c.Invoke(new[] { v });
                }
            return v;
        }

        // Unity's serializer gives null serialized lists, arrays and [Serializable] class fields an empty instance.
        internal static void FillDefaults(object o, int depth = 0)
        {
            foreach (FieldInfo f in FieldsOf(o.GetType()))
            {
                if (!IsSerialized(f)) continue;
                Type t = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    if (t.IsArray && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true)) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t) && IsSerializable(t.GetGenericArguments()[0], true)) v = Activator.CreateInstance(t);
                    else if (IsSerializableClass(t) && depth < 7 && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        v = Activator.CreateInstance(t, true);
                    else continue;
                    f.SetValue(o, v);
                }
                if (IsSerializableClass(t) && depth < 7) FillDefaults(v, depth + 1);
            }
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                FillDefaults(copy);
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            Life.s_Defer++;
            try
            {
                root = CloneTree(src, map);
                root.m_Name = src.m_Name + "(Clone)";
                foreach (var kv in map.ToArray())
                {
                    if (kv.Key is not Component c) continue;
                    CopyFields(c, kv.Value, map, 0);
                    if (c is Behaviour b) ((Behaviour)kv.Value).m_Enabled = b.m_Enabled;
                    if (c is not Transform) FillDefaults(kv.Value);
                }
                Transform rt = root.transform;
                if (parent is null) { rt.m_LocalPosition = src.transform.position; rt.m_LocalRotation = src.transform.rotation; }
                else rt.SetParent(parent, false);
            }
            finally { Life.s_Defer--; }
            Life.RefreshTree(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_Name, src.transform is RectTransform)
            {
                m_Active = src.m_Active, tag = src.tag, layer = src.layer, hideFlags = src.hideFlags
            };
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            foreach (Component c in src.m_Components.Skip(1))
            {
                if (c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform ch in st.m_Children)
            {
                GameObject cc = CloneTree(ch.m_GameObject, map);
                cc.transform.m_Parent = t;
                t.m_Children.Add(cc.transform);
            }
            return go;
        }
    }
}
