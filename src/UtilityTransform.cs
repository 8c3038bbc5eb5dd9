using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Transform helpers: single-axis local moves, resets and lookups by name.
/// </summary>
public static class UtilityTransform
{
    public static void SetPositionLocalX(this Transform transform, float x)
    {
        Vector3 position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }

    public static void SetPositionLocalY(this Transform transform, float y)
    {
        Vector3 position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }

    /// <summary>
    /// Puts the transform at its parent's origin with no rotation and unit scale.
    /// </summary>
    public static void SetLocalTransformationToZero(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// "parent/name", or just the name for a root object.
    /// </summary>
    public static string GetNameWithParent(this Transform transform)
    {
        if (transform == null)
            return "null";
        Transform parent = transform.parent;
        return parent != null ? parent.name + "/" + transform.name : transform.name;
    }

    /// <summary>
    /// The names from the root down to the component's object, e.g. "UI Root/Panel/Label".
    /// </summary>
    public static string GetTransformPath(this Component component)
    {
        if (component == null)
            return "null";
        Transform transform = component.transform;
        string path = transform.name;
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            path = parent.name + "/" + path;
        return path;
    }

    /// <summary>
    /// Every transform below this one, at any depth, with the given name.
    /// </summary>
    public static List<Transform> FindChildrenDeep(this Transform transform, string name)
    {
        var results = new List<Transform>();
        CollectChildren(transform, name, results);
        return results;
    }

    private static void CollectChildren(Transform transform, string name, List<Transform> results)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.name == name)
                results.Add(child);
            CollectChildren(child, name, results);
        }
    }
}
