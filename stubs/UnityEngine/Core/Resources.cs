// Stand-in for the engine's Resources and TextAsset: a text asset is read from the data folder's Resources/; any other asset is a blank placeholder of its type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public override string ToString() => text;
    }

    public static class Resources
    {
        // Placeholders by type and path, kept under one inactive holder as the assets they stand for: their behaviours do not run, their clones do.
        static readonly Dictionary<(Type, string), Object> s_Loaded = new Dictionary<(Type, string), Object>();
        static GameObject s_Holder;

        /// <summary>Called with each placeholder prefab as it is made, so the host can give it what the scene's prefabs hold.</summary>
        public static Action<GameObject> placeholderPrefabMade;

        static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".json", ".yaml", ".xml", ".csv" };

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (s_Loaded.TryGetValue((type, path), out var loaded) && Object.IsAlive(loaded)) return loaded;
            Object asset = type == typeof(TextAsset) ? LoadText(path) : Placeholder(path, type);
            if (asset != null) s_Loaded[(type, path)] = asset;
            return asset;
        }

        // The file Resources/<path>.<ext> of the data folder, or nothing when there is none.
        static TextAsset LoadText(string path)
        {
            string basePath = Path.Combine(Application.dataPath, "Resources", path);
            foreach (string extension in s_TextExtensions)
                if (File.Exists(basePath + extension))
                    return new TextAsset(File.ReadAllBytes(basePath + extension)) { name = Path.GetFileName(path) };
            return null;
        }

        static Object Placeholder(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (!Object.IsAlive(s_Holder))
                {
                    s_Holder = new GameObject("Resources");
                    s_Holder.SetActive(false);
                    Object.DontDestroyOnLoad(s_Holder);
                }
                var go = new GameObject(name);
                go.transform.SetParent(s_Holder.transform, false);
                go.m_Placeholder = true;
                placeholderPrefabMade?.Invoke(go);
                return type == typeof(GameObject) ? go : (Object)(go.GetComponent(type) ?? go.AddComponent(type));
            }
            Object asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : New(type);
            if (asset != null) { asset.name = name; asset.m_Placeholder = true; }
            return asset;
        }

        // An engine asset made through its simplest constructor, each argument a blank of its own.
        static Object New(Type type)
        {
            foreach (var ctor in type.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                if (parameters.Any(p => p.ParameterType == type || !(p.ParameterType.IsValueType || p.ParameterType == typeof(string) || typeof(Object).IsAssignableFrom(p.ParameterType) && !p.ParameterType.IsAbstract)))
                    continue;
                object[] args = parameters.Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : p.ParameterType == typeof(string) ? "" : (object)New(p.ParameterType)).ToArray();
                return (Object)ctor.Invoke(args);
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
    }
}
