// Stand-in for the engine's player loop: the host calls Step once a frame; it advances Time, sends the messages, steps coroutines and Invoke calls, runs destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class PlayerLoopRunner
    {
        enum Phase { Fixed, Update, EndOfFrame }

        sealed class Pending { public Object target; public float time; }
        sealed class Invocation { public MonoBehaviour owner; public string method; public float due; }

        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static MonoBehaviour[] s_Snapshot = Array.Empty<MonoBehaviour>();
        static bool s_Dirty;
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static readonly Dictionary<Object, Pending> s_Destroys = new Dictionary<Object, Pending>(ReferenceEqualityComparer.Instance);
        static readonly Stopwatch s_FrameClock = new Stopwatch();

        // The project's script execution order, the engine's setting (not the scripts'): a type's order, set before its
        // behaviours are made; a type not listed keeps its DefaultExecutionOrder, else 0.
        public static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();

        // Set by Application.Quit; the host stops calling Step.
        public static bool quitRequested { get; internal set; }
        public static int exitCode { get; internal set; }

        // Runs one frame, its length measured on the real clock since the previous one. Returns false once Quit was called.
        public static bool Step()
        {
            float dt = s_FrameClock.IsRunning ? (float)s_FrameClock.Elapsed.TotalSeconds : 0f;
            s_FrameClock.Restart();
            return Step(dt);
        }

        // Runs one frame that lasted deltaTime seconds of real time. Returns false once Quit was called.
        public static bool Step(float deltaTime)
        {
            Time.BeginFrame(Math.Max(0f, deltaTime));
            while (Time.NextFixedStep())
            {
                Time.s_InFixedStep = true;
                try
                {
                    RunStarts();
                    foreach (var mb in Behaviours()) if (Runs(mb) && mb.m_Started) Call(mb, mb.m_FixedUpdate);
                    StepCoroutines(Phase.Fixed);
                }
                finally { Time.s_InFixedStep = false; }
            }
            RunStarts();
            foreach (var mb in Behaviours()) if (Runs(mb) && mb.m_Started) Call(mb, mb.m_Update);
            RunInvokes();
            StepCoroutines(Phase.Update);
            RunStarts();
            foreach (var mb in Behaviours()) if (Runs(mb) && mb.m_Started) Call(mb, mb.m_LateUpdate);
            StepCoroutines(Phase.EndOfFrame);
            RunDestroys();
            return !quitRequested;
        }

        static bool Runs(MonoBehaviour mb) => mb.m_Running && !mb.m_Destroyed;

        static void Call(MonoBehaviour mb, Action a)
        {
            if (a == null) return;
            try { a(); }
            catch (Exception e) { Debug.LogException(e, mb); }
        }

        static void RunStarts()
        {
            foreach (var mb in Behaviours())
            {
                if (mb.m_Started || !Runs(mb)) continue;
                mb.m_Started = true;
                mb.Message("Start");
            }
        }

        static MonoBehaviour[] Behaviours()
        {
            if (s_Dirty)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                var sorted = s_Behaviours.ToArray();
                var order = new Dictionary<MonoBehaviour, int>(sorted.Length);
                for (int i = 0; i < sorted.Length; i++) order[sorted[i]] = i;
                Array.Sort(sorted, (a, b) => a.m_ExecutionOrder != b.m_ExecutionOrder ? a.m_ExecutionOrder.CompareTo(b.m_ExecutionOrder) : order[a].CompareTo(order[b]));
                s_Snapshot = sorted;
                s_Dirty = false;
            }
            return s_Snapshot;
        }

        internal static void Register(MonoBehaviour mb)
        {
            mb.BindUpdates();
            s_Behaviours.Add(mb);
            s_Dirty = true;
        }
        internal static void Unregister(MonoBehaviour mb) { s_Dirty = true; }

        // Calls the static methods of the assembly marked [RuntimeInitializeOnLoadMethod] with this load type, as the
        // engine does at start-up (SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad,
        // then AfterSceneLoad once the first scene is in).
        public static void RunInitializeOnLoadMethods(System.Reflection.Assembly assembly, RuntimeInitializeLoadType loadType)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            foreach (var t in types)
                foreach (var m in t.GetMethods(flags))
                {
                    var a = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(m, typeof(RuntimeInitializeOnLoadMethodAttribute));
                    if (a == null || a.loadType != loadType || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                    Messages.Invoke(null, m, null);
                }
        }

        // Called by Application.Quit: behaviours hear OnApplicationQuit.
        internal static void SendQuit()
        {
            foreach (var mb in Behaviours()) if (!mb.m_Destroyed && mb.m_Awoken) Messages.Send(mb, "OnApplicationQuit", null);
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object target, float delay)
        {
            float due = Time.time + Math.Max(0f, delay);
            if (s_Destroys.TryGetValue(target, out var p)) p.time = Math.Min(p.time, due);
            else s_Destroys[target] = new Pending { target = target, time = due };
        }
        static void RunDestroys()
        {
            if (s_Destroys.Count == 0) return;
            var due = new List<Pending>();
            foreach (var p in s_Destroys.Values) if (p.time <= Time.time) due.Add(p);
            foreach (var p in due)
            {
                s_Destroys.Remove(p.target);
                if (!Object.IsAlive(p.target)) continue;
                try { p.target.DestroyNow(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time) =>
            s_Invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + Math.Max(0f, time) });
        internal static void CancelInvokes(MonoBehaviour owner) => s_Invokes.RemoveAll(i => ReferenceEquals(i.owner, owner));
        static void RunInvokes()
        {
            if (s_Invokes.Count == 0) return;
            foreach (var inv in s_Invokes.ToArray())
            {
                if (inv.due > Time.time || !inv.owner.gameObject.activeInHierarchy) continue;
                s_Invokes.Remove(inv);
                if (!Messages.Send(inv.owner, inv.method, null))
                    Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called.");
            }
        }

        // ---- coroutines ----
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_Coroutines.ToArray()) if (ReferenceEquals(c.m_Owner, owner)) Finish(c);
        }
        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            s_Coroutines.Remove(c);
        }

        static void StepCoroutines(Phase phase)
        {
            if (s_Coroutines.Count == 0) return;
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!Object.IsAlive(c.m_Owner)) { Finish(c); continue; }
                if (Ready(c, phase)) Advance(c);
            }
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.m_Waiting)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.Fixed && Time.s_FixedStepCount > c.m_YieldFixedStep;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= c.m_ResumeTime && Time.frameCount > c.m_YieldFrame;
                case Coroutine other: return phase == Phase.Update && other.m_Done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update && Time.frameCount > c.m_YieldFrame;
            }
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine c)
        {
            while (!c.m_Done && c.m_Stack.Count > 0)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(top is CustomYieldInstruction))
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                if (top is CustomYieldInstruction) y = null;
                c.m_Waiting = y;
                c.m_YieldFrame = Time.frameCount;
                c.m_YieldFixedStep = Time.s_FixedStepCount;
                if (y is WaitForSeconds ws) c.m_ResumeTime = Time.time + ws.m_Seconds;
                return;
            }
            if (!c.m_Done) Finish(c);
        }
    }
}
