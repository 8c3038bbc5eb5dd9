using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The visual of a combat strike. Setup indexes the transforms under it by name, so a strike
/// blueprint can name the points its shots start from.
/// </summary>
public class AssetLinkerCombatStrike : AssetLinker
{
    [System.NonSerialized] public Dictionary<string, Transform> firingTransforms = new Dictionary<string, Transform>();

    /// <summary>
    /// The first transform with a given name wins.
    /// </summary>
    public void Setup()
    {
        firingTransforms.Clear();
        foreach (var child in GetComponentsInChildren<Transform>(true))
        {
            if (child == transform || firingTransforms.ContainsKey(child.name))
                continue;
            firingTransforms.Add(child.name, child);
        }
    }
}
