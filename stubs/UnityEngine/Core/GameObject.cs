// Stand-in for the engine's GameObject: holds its components and activity, finds them, sends them messages; draws nothing.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        // Every live GameObject (the scene's objects).
        internal static readonly HashSet<GameObject> s_All = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        internal static GameObject[] AllSnapshot()
        {
            var a = new GameObject[s_All.Count];
            s_All.CopyTo(a);
            return a;
        }

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Registered;
        internal Scene m_Scene;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            AttachTransform(rect ? new RectTransform() : new Transform());
            m_Scene = SceneManager.GetActiveScene();
            RegisterTree();
            if (components != null)
                foreach (var t in components)
                    if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        GameObject(bool shell) { }

        void AttachTransform(Transform t)
        {
            t.m_GameObject = this;
            m_Transform = t;
            m_Components.Insert(0, t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => m_Scene;
        /// <summary>
        /// Any string is accepted here, and null or empty becomes Untagged; in Unity, setting a tag
        /// not defined in the Tag Manager throws.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            if (before != activeInHierarchy) ActivationChanged(!before);
        }

        // Tells every component under this object, whose activity follows it, that it became active or inactive.
        internal void ActivationChanged(bool active)
        {
            foreach (var c in m_Components.ToArray())
            {
                if (m_Destroyed) return;
                if (IsAlive(c)) c.OnActivationChanged(active);
            }
            foreach (var child in m_Transform.m_Children.ToArray())
                if (IsAlive(child) && child.m_GameObject.m_ActiveSelf) child.m_GameObject.ActivationChanged(active);
        }

        internal void RegisterTree()
        {
            if (!m_Registered) { m_Registered = true; s_All.Add(this); }
            foreach (var child in m_Transform.m_Children) child.m_GameObject.RegisterTree();
        }

        internal void MarkDontDestroyOnLoad() => MarkScene(SceneManager.DontDestroyOnLoadScene);
        internal void MarkScene(Scene s)
        {
            m_Scene = s;
            foreach (var child in m_Transform.m_Children) child.m_GameObject.MarkScene(s);
        }

        // A copy of source and its children with new (field-less) components, not yet active or registered.
        internal static GameObject CloneShell(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(true);
            go.name = source.name;
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.layer = source.layer;
            go.isStatic = source.isStatic;
            go.m_Tag = source.m_Tag;
            go.m_Scene = SceneManager.GetActiveScene();
            map[source] = go;
            go.AttachTransform(source.m_Transform is RectTransform ? new RectTransform() : new Transform());
            map[source.m_Transform] = go.m_Transform;
            foreach (var c in source.m_Components)
            {
                if (c is Transform || !IsAlive(c)) continue;
                Component n = NewComponentLike(c);
                n.m_GameObject = go;
                go.m_Components.Add(n);
                map[c] = n;
                if (n is MonoBehaviour mb) PlayerLoopRunner.Register(mb);
            }
            foreach (var child in source.m_Transform.m_Children)
            {
                if (!IsAlive(child)) continue;
                GameObject cc = CloneShell(child.m_GameObject, map);
                cc.m_Transform.CopyPoseFrom(child);
                cc.m_Transform.SetParentRaw(go.m_Transform);
            }
            return go;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return null;
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform existing) return existing;
                var rt = new RectTransform();
                Transform old = m_Transform;
                m_Components.Remove(old);
                AttachTransform(rt);
                rt.TakeOver(old);
                return rt;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError($"AddComponent: '{componentType.Name}' is not a component type that can be added.");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) is null && !needed.IsAbstract) AddComponent(needed);
            // DisallowMultipleComponent is not checked here, so a second instance is added; Unity
            // refuses it.
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                PlayerLoopRunner.Register(mb);
                if (activeInHierarchy) mb.OnActivationChanged(true);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t && IsAlive(c)) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && IsAlive(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components) if (c is T t && IsAlive(c)) results.Add(t);
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component found = GetComponent(type);
            if (found is not null) return found;
            foreach (var child in m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                found = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (found is not null) return found;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (!includeInactive && !activeInHierarchy) return;
            CollectInChildren(includeInactive, results);
        }
        void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            foreach (var c in m_Components) if (c is T t && IsAlive(c)) results.Add(t);
            foreach (var child in m_Transform.m_Children)
                if (includeInactive || child.m_GameObject.m_ActiveSelf) child.m_GameObject.CollectInChildren(includeInactive, results);
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            GetComponentsInChildren(includeInactive, l);
            l.RemoveAll(c => !type.IsInstanceOfType(c));
            return l.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                Component found = t.m_GameObject.GetComponent(type);
                if (found is not null) return found;
            }
            return null;
        }
        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string rel = name.TrimStart('/');
            int slash = rel.IndexOf('/');
            string first = slash < 0 ? rel : rel.Substring(0, slash);
            foreach (var go in AllSnapshot())
            {
                if (!IsAlive(go) || !go.activeInHierarchy || go.name != first) continue;
                if (name.StartsWith("/") && go.m_Transform.parent != null) continue;
                if (slash < 0) return go;
                Transform t = go.m_Transform.Find(rel.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        /// <summary>
        /// Any tag string is searched for here, as in FindGameObjectsWithTag; Unity throws when the
        /// tag is not defined in the Tag Manager.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (var go in AllSnapshot()) if (IsAlive(go) && go.activeInHierarchy && go.m_Tag == tag) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var go in AllSnapshot()) if (IsAlive(go) && go.activeInHierarchy && go.m_Tag == tag) l.Add(go);
            return l.ToArray();
        }

        // ---- destroy ----
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) ActivationChanged(false);
            DestroyTree();
            m_Transform.SetParentRaw(null);
        }
        void DestroyTree()
        {
            foreach (var c in m_Components.ToArray())
                if (!(c is Transform) && IsAlive(c)) c.DestroyNow();
            foreach (var child in m_Transform.m_Children.ToArray()) child.m_GameObject.DestroyTree();
            m_Destroyed = true;
            m_Transform.m_Destroyed = true;
            s_All.Remove(this);
            m_Registered = false;
        }
    }

    // Finds and calls the engine's named messages on behaviours.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The methods named so on the type or its bases: [0] without parameters, [1] with one.
        internal static MethodInfo[] Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var found)) return found;
                MethodInfo none = null, one = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(Flags))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        if (n == 0 && none == null) none = m;
                        else if (n == 1 && one == null) one = m;
                    }
                found = new[] { none, one };
                s_Cache[(type, name)] = found;
                return found;
            }
        }

        internal static bool Has(MonoBehaviour mb, string name) => Find(mb.GetType(), name)[0] != null;

        // Calls the message; exceptions are logged, as the engine does. Returns whether a receiver was found.
        internal static bool Send(MonoBehaviour target, string name, object value)
        {
            var ms = Find(target.GetType(), name);
            MethodInfo m = ms[1] != null && (value != null || ms[0] == null) ? ms[1] : ms[0];
            if (m == null) return false;
            object result = Invoke(target, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            if (result is System.Collections.IEnumerator routine && IsAlive(target)) target.StartCoroutine(routine);
            return true;
        }

        static bool IsAlive(Object o) => o;

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (ArgumentException e) { Debug.LogException(e, target as Object); }
            return null;
        }
    }
}
