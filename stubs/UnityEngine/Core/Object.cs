// Stand-in for the engine's Object: names, ids, "== null" once destroyed, Instantiate as a clone, Destroy at the end of the frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextInstanceID;
        int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextInstanceID);
        string m_Name = "";
        internal bool m_Destroyed;
        // Set on the blank placeholders that stand in for the game's missing art.
        internal bool m_Placeholder;

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";

        internal static bool IsAlive(Object o) => !(o is null) && !o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xDead = !IsAlive(x), yDead = !IsAlive(y);
            if (xDead || yDead) return xDead && yDead;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            PlayerLoopRunner.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored here: Unity refuses to destroy an asset with
        /// DestroyImmediate unless it is true, while this stub destroys any live object it is
        /// given.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            obj.DestroyNow();
        }

        // Runs the object's end: messages, detaching, and marks it dead.
        internal virtual void DestroyNow() { m_Destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsAlive(go)) go.transform.root.gameObject.MarkDontDestroyOnLoad();
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in Enumerate(type, includeInactive)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Enumerate(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => new List<Object>(Enumerate(type, includeInactive)).ToArray();

        static IEnumerable<Object> Enumerate(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.AllSnapshot())
            {
                if (!IsAlive(go) || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray())
                    if (IsAlive(c) && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source is null)
            {
                Object copy = CloneLoose(original, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.SendCreationMessages();
                return copy;
            }

            Transform st = source.transform;
            GameObject root = GameObject.CloneShell(source, map);
            CopyComponents(source, map);
            Transform rt = root.transform;
            rt.CopyPoseFrom(st);
            if (position.HasValue)
            {
                rt.SetParentRaw(parent);
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent is null || !worldStays)
            {
                if (parent is null) { rt.localPosition = st.position; rt.localRotation = st.rotation; }
                rt.SetParentRaw(parent);
            }
            else
            {
                Vector3 p = st.position; Quaternion q = st.rotation;
                rt.SetParentRaw(parent);
                rt.position = p; rt.rotation = q;
            }
            root.name = source.name + "(Clone)";
            root.RegisterTree();
            if (root.activeInHierarchy) root.ActivationChanged(true);
            return (Object)map[original];
        }

        static void CopyComponents(GameObject source, Dictionary<object, object> map)
        {
            foreach (var c in source.m_Components)
                if (map.TryGetValue(c, out var d)) CopyComponent(c, (Component)d, map);
            foreach (Transform child in source.transform) CopyComponents(child.gameObject, map);
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Transform) return;
            if (IsEngineType(src.GetType())) { RemapEngineFields(dst, map); return; }
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            if (src is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            CopyFields(src, dst, map, 0, true);
            if (dst is ISerializationCallbackReceiver rd) rd.OnAfterDeserialize();
        }

        // An engine component copied memberwise points at the original's objects: those inside the copied hierarchy
        // (bones, linked components) are swapped for their copies.
        static void RemapEngineFields(Component dst, Dictionary<object, object> map)
        {
            for (Type t = dst.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(dst);
                    if (v is Object o && !(v is GameObject g && ReferenceEquals(g, dst.m_GameObject)) && map.TryGetValue(o, out var copy)) f.SetValue(dst, copy);
                    else if (v is Object[] arr && Array.Exists(arr, e => e is not null && map.ContainsKey(e)))
                    {
                        var n = (Object[])arr.Clone();
                        for (int i = 0; i < n.Length; i++) if (n[i] is not null && map.TryGetValue(n[i], out var c)) n[i] = (Object)c;
                        f.SetValue(dst, n);
                    }
                }
        }

        // A new component of the same type as src, fields not yet copied.
        internal static Component NewComponentLike(Component src)
        {
            Type t = src.GetType();
            if (IsEngineType(t))
            {
                var c = (Component)src.MemberwiseClone();
                c.ResetIdentity();
                return c;
            }
            return (Component)CreateInstance(t);
        }

        static Object CloneLoose(Object original, Dictionary<object, object> map)
        {
            Type t = original.GetType();
            if (IsEngineType(t))
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.ResetIdentity();
                copy.AfterLooseClone();
                return copy;
            }
            Object o = (Object)CreateInstance(t);
            map[original] = o;
            if (original is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            CopyFields(original, o, map, 0, true);
            if (o is ISerializationCallbackReceiver rd) rd.OnAfterDeserialize();
            return o;
        }

        // After a memberwise copy of an engine object: arrays are not shared with the original.
        internal virtual void AfterLooseClone()
        {
            for (Type t = GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType.IsArray && f.GetValue(this) is Array a) f.SetValue(this, a.Clone());
        }

        internal void ResetIdentity()
        {
            m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextInstanceID);
            m_Destroyed = false;
        }

        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        internal static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        static object CreateInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static readonly object Skip = new object();

        // Copies the fields the engine would serialize (public or [SerializeField], not [NonSerialized], not readonly),
        // declared by the game's own types; engine-side fields are the engine's business.
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth, bool objectRoot)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (objectRoot && IsEngineType(t)) break;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    object v = CopyValue(f.GetValue(src), map, depth + 1);
                    if (!ReferenceEquals(v, Skip)) f.SetValue(dst, v);
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null field of a [Serializable] class type stays null in the copy; Unity's
            // serializer does not keep null for such classes and gives the clone a new default
            // instance.
            if (value is null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = value.GetType();
            if (t.IsValueType || value is string) return value;
            // Through this map, two fields that share one plain serializable object still share
            // one copy; Unity's regular serialization (without [SerializeReference]) gives each
            // field its own separate copy.
            if (map.TryGetValue(value, out var done)) return done;
            if (depth > 10) return Skip;
            if (value is Array a)
            {
                if (a.Rank != 1) return Skip;
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[value] = copy;
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map, depth + 1);
                    copy.SetValue(ReferenceEquals(e, Skip) ? null : e, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(t);
                map[value] = list;
                foreach (var e in (System.Collections.IList)value)
                {
                    object c = CopyValue(e, map, depth + 1);
                    list.Add(ReferenceEquals(c, Skip) ? null : c);
                }
                return list;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return Skip;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType && !t.IsConstructedGenericType) return Skip;
            if (t.Assembly == typeof(object).Assembly) return Skip;
            object dst = CreateInstance(t);
            map[value] = dst;
            CopyFields(value, dst, map, depth, false);
            return dst;
        }
    }
}
