using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines and delayed calls from anywhere, static code included, on one hidden host
/// object that lives across scene loads. Delay waits real (unscaled) seconds, DelayScaled waits
/// game seconds, so it stretches with the time scale and stops while the game is paused;
/// DelayFrames waits whole frames. Every call returns the coroutine, which Stop cancels.
/// </summary>
public static class Co
{
    private sealed class Host : MonoBehaviour { }

    /// <summary>
    /// Set by Stop; the running wrapper checks it before every step.
    /// </summary>
    private sealed class Handle
    {
        public bool stopped;
    }

    private static Host host;
    private static readonly Dictionary<Coroutine, Handle> handles = new Dictionary<Coroutine, Handle>();

    private static Host GetHost()
    {
        if (host == null)
        {
            var holder = new GameObject("CoroutineHost");
            holder.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(holder);
            host = holder.AddComponent<Host>();
        }
        return host;
    }

    public static Coroutine Run(IEnumerator routine)
    {
        if (routine == null)
            return null;

        var handle = new Handle();
        var coroutine = GetHost().StartCoroutine(Wrap(routine, handle));
        if (coroutine != null && !handle.stopped)
            handles[coroutine] = handle;
        return coroutine;
    }

    public static void Stop(Coroutine coroutine)
    {
        if (coroutine == null)
            return;
        if (handles.TryGetValue(coroutine, out var handle))
        {
            handle.stopped = true;
            handles.Remove(coroutine);
        }
    }

    /// <summary>
    /// Stops the coroutine and clears the field that held it.
    /// </summary>
    public static void StopAndClear(ref Coroutine coroutine)
    {
        Stop(coroutine);
        coroutine = null;
    }

    public static Coroutine Delay(float seconds, Action action)
    {
        return Run(DelayIE(new WaitForSecondsRealtime(seconds), action));
    }

    public static Coroutine DelayScaled(float seconds, Action action)
    {
        return Run(DelayIE(new WaitForSeconds(seconds), action));
    }

    /// <summary>
    /// Passes argument to the callback once the game seconds have passed.
    /// </summary>
    public static Coroutine DelayScaled(float seconds, Action<object> action, object argument)
    {
        if (action == null)
            return null;
        return Run(DelayIE(new WaitForSeconds(seconds), () => action(argument)));
    }

    public static Coroutine DelayFrames(int frames, Action action)
    {
        return Run(DelayFramesIE(frames, action));
    }

    private static IEnumerator DelayIE(object wait, Action action)
    {
        yield return wait;
        action?.Invoke();
    }

    private static IEnumerator DelayFramesIE(int frames, Action action)
    {
        for (int i = 0; i < frames; i++)
            yield return null;
        action?.Invoke();
    }

    /// <summary>
    /// Steps the routine and the routines it yields itself, so a stop takes effect on the next
    /// step even inside a nested routine.
    /// </summary>
    private static IEnumerator Wrap(IEnumerator routine, Handle handle)
    {
        var stack = new Stack<IEnumerator>();
        stack.Push(routine);
        try
        {
            while (stack.Count > 0 && !handle.stopped)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }

                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                yield return current;
            }
        }
        finally
        {
            handle.stopped = true;
            RemoveHandle(handle);
        }
    }

    private static void RemoveHandle(Handle handle)
    {
        foreach (var pair in handles)
        {
            if (pair.Value == handle)
            {
                handles.Remove(pair.Key);
                return;
            }
        }
    }
}
