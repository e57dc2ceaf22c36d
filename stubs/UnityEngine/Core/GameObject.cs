// Stand-in for Unity's UnityEngine.GameObject and SendMessageOptions (headless engine; see README "Stand-ins").
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal bool m_DontDestroy;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components != null && components.Contains(typeof(RectTransform)))
        {
            if (components == null) return;
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            m_Name = name ?? "";
            Transform tr = rect ? new RectTransform() : new Transform();
            tr.m_GameObject = this;
            m_Components.Add(tr);
            EngineHost.s_Objects.Add(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// A null tag becomes "Untagged", and any other string is stored as it is here; Unity
        /// throws when a tag is set that is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and reports other values as an
        /// error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// This is a plain string comparison, so a tag that was never defined simply gives false
        /// here; Unity reports such a tag as an error.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_Active;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = transform; t is not null; t = t.m_Parent) if (!t.m_GameObject.m_Active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Life.RefreshTree(this);
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in EngineHost.s_Objects.ToArray())
                {
                    if (root.m_Destroyed || root.transform.m_Parent is not null || root.m_Name != parts[0]) continue;
                    Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                    if (t is not null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineHost.s_Objects.FirstOrDefault(g => !g.m_Destroyed && g.m_Name == name && g.activeInHierarchy);
        }

        // Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                EngineHost.LogError(string.Format("AddComponent failed: '{0}' is not a component that can be added to '{1}'.", type, m_Name));
                return null;
            }
            if (type == typeof(RectTransform)) return transform as RectTransform ?? ReplaceTransform();
            // Only RequireComponent is read here. DisallowMultipleComponent is not checked, so a
            // second copy of such a component is added; Unity refuses to add it.
            foreach (object attr in type.GetCustomAttributes(true))
            {
                if (attr.GetType().Name != "RequireComponent") continue;
                foreach (var f in attr.GetType().GetFields().Where(f => f.FieldType == typeof(Type)))
                {
                    Type need = (Type)f.GetValue(attr);
                    if (need != null && !need.IsAbstract && GetComponent(need) is null) AddComponent(need);
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Cloner.FillDefaults(c);
            if (c is MonoBehaviour mb) Life.Refresh(mb);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.s_Behaviours.Add(mb);
        }

        RectTransform ReplaceTransform()
        {
            Transform old = transform;
            RectTransform r = new RectTransform { m_GameObject = this };
            r.m_LocalPosition = old.m_LocalPosition; r.m_LocalRotation = old.m_LocalRotation; r.m_LocalScale = old.m_LocalScale;
            r.m_Parent = old.m_Parent;
            if (old.m_Parent is not null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = r;
            r.m_Children.AddRange(old.m_Children);
            foreach (Transform ch in r.m_Children) ch.m_Parent = r;
            old.m_Children.Clear();
            old.m_Destroyed = true;
            m_Components[0] = r;
            return r;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c is not null);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        // Self and descendants, depth first; inactive ones (and their children) skipped unless asked for.
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform ch in transform.m_Children.ToArray())
                foreach (GameObject g in ch.m_GameObject.Tree(includeInactive)) yield return g;
        }

        // Messages
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Life.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
                EngineHost.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
        }
    }
}
