using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PhantomBrigade;
using QFSW.QC;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The boot scene as the engine loads it: its objects, each serialized engine-object reference filled with a
    /// fresh object of its type under its owner, lists and arrays empty.
    /// </summary>
    public static class Scene
    {
        // How far references are followed from a scene object: its fields, their objects' fields, and so on.
        private const int depthLimit = 3;

        private static readonly Assembly game = typeof(Heartbeat).Assembly;

        /// <summary>The view types the loader's one group instantiates: every non-abstract CIView.</summary>
        public static IEnumerable<Type> ViewTypes() => GameTypes().Where(t => t.IsSubclassOf(typeof(CIView)) && !t.IsAbstract && !t.ContainsGenericParameters);

        /// <summary>
        /// The other scene objects: behaviours the code reaches through a static <c>ins</c> of their own type and
        /// does not add itself.
        /// </summary>
        public static IEnumerable<Type> SingletonTypes()
        {
            var added = new HashSet<Type>();
            foreach (Type t in GameTypes())
                if (t.IsSubclassOf(typeof(MonoBehaviour)) && !t.IsAbstract && !t.ContainsGenericParameters && !t.IsSubclassOf(typeof(CIView)) && t != typeof(CIViewLoader)
                    && t.GetField("ins", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.FieldType == t)
                    added.Add(t);
            return added.OrderBy(t => t.FullName);
        }

        private static IEnumerable<Type> GameTypes()
        {
            try { return game.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>
        /// Builds the scene's objects inactive, fills their references, then activates them in order, so each
        /// wakes with its references in place: the entry point, the console, the other scene objects, the UI.
        /// </summary>
        public static GameObject Load()
        {
            var heartbeat = new GameObject("Heartbeat");
            heartbeat.SetActive(false);
            heartbeat.AddComponent<Heartbeat>();
            heartbeat.AddComponent<HeartbeatLateUpdate>();

            var console = new GameObject("Quantum Console");
            console.SetActive(false);
            Fill(console.AddComponent<QuantumConsole>(), 0);

            var roots = new List<GameObject> { heartbeat, console };
            foreach (Type type in SingletonTypes())
            {
                var go = new GameObject(type.Name);
                go.SetActive(false);
                Fill(go.AddComponent(type), 0);
                roots.Add(go);
            }

            // The view prefabs are assets: kept under an inactive holder, so only the loader's copies run.
            var prefabHolder = new GameObject("Prefabs");
            prefabHolder.SetActive(false);
            Object.DontDestroyOnLoad(prefabHolder);
            var prefabs = new List<CIView>();
            foreach (Type type in ViewTypes())
            {
                var go = new GameObject(type.Name);
                go.transform.SetParent(prefabHolder.transform, false);
                var view = (CIView)go.AddComponent(type);
                Fill(view, 0);
                prefabs.Add(view);
            }

            var ui = new GameObject("UI Root");
            ui.SetActive(false);
            var loader = ui.AddComponent<CIViewLoader>();
            Fill(loader, 0);
            loader.groups = new List<CIViewLoader.ViewGroup> { new CIViewLoader.ViewGroup { name = "Views", parent = ui.transform, prefabs = prefabs } };
            roots.Add(ui);

            foreach (GameObject root in roots)
                root.SetActive(true);
            return heartbeat;
        }

        private static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        /// <summary>Fills the serialized references of a component, as the scene holds them.</summary>
        public static void Fill(Component owner, int depth) => Fill(owner, owner.transform, depth);

        private static void Fill(object owner, Transform under, int depth)
        {
            for (Type t = owner.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        continue;
                    object value = field.GetValue(owner);
                    object filled = Fresh(field.FieldType, field.Name, value, under, depth);
                    if (!ReferenceEquals(filled, value))
                        field.SetValue(owner, filled);
                }
        }

        private static object Fresh(Type type, string name, object value, Transform under, int depth)
        {
            if (type.IsArray)
                return value ?? Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return value ?? Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value is Object existing && existing != null || type.IsAbstract || depth >= depthLimit)
                    return value;
                if (type == typeof(GameObject))
                    return Child(name, under);
                if (type == typeof(Transform))
                    return Child(name, under).transform;
                if (typeof(Component).IsAssignableFrom(type))
                {
                    GameObject go = Child(name, under);
                    Component component = go.GetComponent(type) ?? go.AddComponent(type);
                    if (component != null)
                        Fill(component, depth + 1);
                    return component;
                }
                // An asset: the engine's blank placeholder of its type.
                Object asset = Resources.Load(name, type);
                if (asset is ScriptableObject)
                    Fill(asset, under, depth + 1);
                return asset;
            }
            // A serializable class is always there in a scene object, with its own references filled.
            if (type.IsClass && type != typeof(string) && !type.IsAbstract && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(IEnumerable).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly && depth < depthLimit)
            {
                if (value == null)
                {
                    if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                        return null;
                    value = Activator.CreateInstance(type, true);
                }
                Fill(value, under, depth + 1);
            }
            return value;
        }

        private static GameObject Child(string name, Transform under)
        {
            var go = new GameObject(name);
            if (under != null)
                go.transform.SetParent(under, false);
            return go;
        }
    }
}
