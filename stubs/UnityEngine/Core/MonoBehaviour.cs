// Stand-in for the engine's MonoBehaviour and ScriptableObject: messages sent by the stand-in's player loop, coroutines and Invoke run by it.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_Running;
        internal int m_ExecutionOrder;
        internal Action m_Update, m_LateUpdate, m_FixedUpdate;

        // Resolves the update messages once (the player loop calls them every frame).
        internal void BindUpdates()
        {
            m_Update = Bind("Update");
            m_LateUpdate = Bind("LateUpdate");
            m_FixedUpdate = Bind("FixedUpdate");
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(GetType(), typeof(DefaultExecutionOrder), true);
            m_ExecutionOrder = PlayerLoopRunner.executionOrder.TryGetValue(GetType(), out int set) ? set : order?.order ?? 0;
        }
        Action Bind(string message)
        {
            MethodInfo m = Messages.Find(GetType(), message)[0];
            if (m == null || m.ReturnType != typeof(void)) return null;
            return (Action)Delegate.CreateDelegate(typeof(Action), this, m);
        }

        internal void Message(string name) => Messages.Send(this, name, null);

        internal override void OnActivationChanged(bool active)
        {
            if (active)
            {
                if (!m_Awoken)
                {
                    m_Awoken = true;
                    Message("Awake");
                    if (!IsAlive(this) || !m_GameObject.activeInHierarchy) return;
                }
                if (m_Enabled && !m_Running) { m_Running = true; Message("OnEnable"); }
            }
            else
            {
                if (m_Running) { m_Running = false; Message("OnDisable"); }
                StopAllCoroutines();
            }
        }

        internal override void OnEnabledChanged()
        {
            if (!m_Awoken || !IsAlive(m_GameObject) || !m_GameObject.activeInHierarchy) return;
            if (m_Enabled && !m_Running) { m_Running = true; Message("OnEnable"); }
            else if (!m_Enabled && m_Running) { m_Running = false; Message("OnDisable"); }
        }

        internal override void BeforeDestroy()
        {
            if (m_Running) { m_Running = false; Message("OnDisable"); }
            if (m_Awoken) Message("OnDestroy");
            StopAllCoroutines();
            PlayerLoopRunner.CancelInvokes(this);
            PlayerLoopRunner.Unregister(this);
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsAlive(m_GameObject) || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            return PlayerLoopRunner.Start(this, routine);
        }
        /// <summary>
        /// This is internal in this stub, so game code cannot call it, whereas StopAllCoroutines is
        /// public on Unity's MonoBehaviour.
        /// </summary>
        internal void StopAllCoroutines() => PlayerLoopRunner.StopAll(this);

        // Calls the named method (no parameters) after time seconds of game time.
        public void Invoke(string methodName, float time) => PlayerLoopRunner.AddInvoke(this, methodName, time);
    }

    public partial class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in SafeTypes(asm))
                    if ((t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
                        return CreateInstance(t);
            Debug.LogError($"Instance of {className} couldn't be created because there is no script with that name.");
            return null;
        }
        static Type[] SafeTypes(System.Reflection.Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.SendCreationMessages();
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal void SendCreationMessages()
        {
            Call("Awake");
            Call("OnEnable");
        }
        void Call(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { Messages.Invoke(this, m, null); return; }
            }
        }
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Call("OnDisable");
            Call("OnDestroy");
            m_Destroyed = true;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
