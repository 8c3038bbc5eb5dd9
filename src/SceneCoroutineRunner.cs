using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coroutines kept under a key, e.g. a game state's entry or exit sequence, so a new one under
/// the same key replaces the one still running.
/// </summary>
public static class SceneCoroutineRunner
{
    private static readonly Dictionary<string, Coroutine> coroutines = new Dictionary<string, Coroutine>();

    public static Coroutine StartCoroutine(string key, IEnumerator routine)
    {
        ClearExistingCoroutine(key);
        Coroutine coroutine = Co.Run(routine);
        if (coroutine != null && key != null)
            coroutines[key] = coroutine;
        return coroutine;
    }

    /// <summary>
    /// Stops the coroutine under the key, if any.
    /// </summary>
    public static void ClearExistingCoroutine(string key)
    {
        if (key == null || !coroutines.TryGetValue(key, out var coroutine))
            return;
        coroutines.Remove(key);
        Co.Stop(coroutine);
    }
}
