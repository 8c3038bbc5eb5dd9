// Stand-in for the engine's Shader, Material and MaterialPropertyBlock: keep colours, floats, vectors, matrices and textures by property; render nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal static readonly PropertyValues globals = new PropertyValues();

        /// <summary>Each property name gets its own number, the same for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        /// <summary>No shader is compiled here: a shader is a named handle, one per name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any name that is not null gives a shader here, made on first request and kept for
            // later calls; the engine returns null for a name it has no shader for.
            if (!found.TryGetValue(name, out var shader) || shader == null)
                found[name] = shader = new Shader { name = name };
            return shader;
        }

        public static void SetGlobalFloat(string name, float value) => globals.floats[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int id, float value) => globals.floats[id] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals.vectors[PropertyToID(name)] = value;
        public static void SetGlobalVector(int id, Vector4 value) => globals.vectors[id] = value;
        public static void SetGlobalColor(string name, Color value) => globals.vectors[PropertyToID(name)] = value;
        public static void SetGlobalColor(int id, Color value) => globals.vectors[id] = value;
    }

    /// <summary>
    /// Property values kept by number: what a material or a property block holds. A colour and a
    /// vector share one slot, as they do in a shader, so colours are kept as vectors.
    /// </summary>
    internal sealed class PropertyValues
    {
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        public readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();

        public bool Has(int id) => floats.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id) || matrices.ContainsKey(id) || vectorArrays.ContainsKey(id);

        public void Clear()
        {
            floats.Clear(); vectors.Clear(); textures.Clear(); matrices.Clear(); vectorArrays.Clear();
        }

        public void CopyFrom(PropertyValues other)
        {
            foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in other.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in other.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in other.matrices) matrices[kv.Key] = kv.Value;
            foreach (var kv in other.vectorArrays) vectorArrays[kv.Key] = (Vector4[])kv.Value.Clone();
        }

        public float GetFloat(int id) => floats.TryGetValue(id, out var f) ? f : 0f;
        public Vector4 GetVector(int id) => vectors.TryGetValue(id, out var v) ? v : default;
        public Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
    }

    public class Material : Object
    {
        private Owned<PropertyValues> own;
        internal PropertyValues values => Owned<PropertyValues>.Get(this, ref own, () => new PropertyValues(), v => { var c = new PropertyValues(); c.CopyFrom(v); return c; });

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values.CopyFrom(source.values);
        }

        public Shader shader { get; set; }

        /// <summary>The texture kept under the engine's main texture property.</summary>
        public Texture mainTexture { get => GetTexture(MainTex); set => SetTexture(MainTex, value); }
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");

        /// <summary>No shader source is read here, so a property counts as present once it has been set.</summary>
        public bool HasProperty(string name) => values.Has(Shader.PropertyToID(name));
        public bool HasProperty(int id) => values.Has(id);

        public void SetFloat(string name, float value) => values.floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => values.floats[id] = value;
        public void SetColor(string name, Color value) => values.vectors[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values.vectors[id] = value;
        public void SetVector(string name, Vector4 value) => values.vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int id, Vector4 value) => values.vectors[id] = value;
        public void SetTexture(string name, Texture value) => values.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => values.textures[id] = value;
        public void SetMatrix(string name, Matrix4x4 value) => values.matrices[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int id, Matrix4x4 value) => values.matrices[id] = value;

        public float GetFloat(string name) => values.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => values.GetFloat(id);
        public Color GetColor(string name) => values.GetVector(Shader.PropertyToID(name));
        public Color GetColor(int id) => values.GetVector(id);
        public Vector4 GetVector(string name) => values.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => values.GetVector(id);
        public Texture GetTexture(string name) => values.GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => values.GetTexture(id);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyValues values = new PropertyValues();

        public void Clear() => values.Clear();

        public void SetFloat(string name, float value) => values.floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => values.floats[id] = value;
        public void SetColor(string name, Color value) => values.vectors[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values.vectors[id] = value;
        public void SetVector(string name, Vector4 value) => values.vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int id, Vector4 value) => values.vectors[id] = value;
        public void SetTexture(string name, Texture value) => values.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => values.textures[id] = value;
        public void SetMatrix(string name, Matrix4x4 value) => values.matrices[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int id, Matrix4x4 value) => values.matrices[id] = value;
        /// <summary>
        /// The whole array is replaced, so its length follows each call; in the engine the first
        /// array set under a property fixes that length, a longer one is cut to it and a shorter
        /// one leaves the old values beyond its end.
        /// </summary>
        public void SetVectorArray(string name, Vector4[] value) => values.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])value.Clone();
        public void SetVectorArray(int id, Vector4[] value) => values.vectorArrays[id] = (Vector4[])value.Clone();
        public void SetVectorArray(int id, List<Vector4> value) => values.vectorArrays[id] = value.ToArray();

        public float GetFloat(string name) => values.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => values.GetFloat(id);
        public Color GetColor(string name) => values.GetVector(Shader.PropertyToID(name));
        public Color GetColor(int id) => values.GetVector(id);
        public Vector4 GetVector(string name) => values.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => values.GetVector(id);
        public Texture GetTexture(string name) => values.GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => values.GetTexture(id);
    }
}
