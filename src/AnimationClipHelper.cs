using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the transforms under a unit by their path from its root, so animation clips can be
/// bound to them after the unit's visuals are rebuilt.
/// </summary>
public class AnimationClipHelper : MonoBehaviour
{
    [System.NonSerialized] public Dictionary<string, Transform> transformsByPath = new Dictionary<string, Transform>();

    public void FindAllTransforms()
    {
        transformsByPath.Clear();
        AddRecursive(transform, string.Empty);
    }

    private void AddRecursive(Transform parent, string path)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i);
            string childPath = path.Length == 0 ? child.name : path + "/" + child.name;
            if (!transformsByPath.ContainsKey(childPath))
                transformsByPath.Add(childPath, child);
            AddRecursive(child, childPath);
        }
    }
}
