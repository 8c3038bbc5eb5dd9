using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers for destroying child objects and components.
/// </summary>
public static class UtilityGameObjects
{
    /// <summary>
    /// Destroys every child of the transform. Immediate removal detaches and destroys them now,
    /// so the holder is empty for code that fills it in the same frame; otherwise they go at the
    /// end of the frame.
    /// </summary>
    public static void ClearChildren(this Transform transform, bool immediate = true)
    {
        if (transform == null)
            return;

        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = transform.GetChild(i).gameObject;
            if (immediate)
            {
                child.transform.SetParent(null, false);
                Object.DestroyImmediate(child);
            }
            else
            {
                Object.Destroy(child);
            }
        }
    }

    public static void ClearChildren(this GameObject gameObject, bool immediate = true)
    {
        if (gameObject != null)
            ClearChildren(gameObject.transform, immediate);
    }

    public static void DestroyComponent(Component component)
    {
        if (component != null)
            Object.Destroy(component);
    }

    /// <summary>
    /// Destroys the listed components that belong to the given object, leaving any others.
    /// </summary>
    public static void DestroyAllComponents(GameObject gameObject, List<Component> components)
    {
        if (gameObject == null || components == null)
            return;

        foreach (var component in components)
        {
            if (component != null && component.gameObject == gameObject)
                Object.Destroy(component);
        }
    }
}
