// Stand-in for NGUI's NGUITools: the object helpers the game calls (children, widgets, colliders, lookups up the hierarchy).
using UnityEngine;

public static class NGUITools
{
    /// <summary>When set, the UI keeps to a 16:9 area on wider screens.</summary>
    public static bool screenSizeConstraint;

    private const float ConstrainedAspect = 16f / 9f;

    /// <summary>With the constraint on, a screen wider than 16:9 is narrowed to 16:9 at the same height.</summary>
    public static Vector2 ConstrainScreenSize(Vector2 size)
    {
        if (!screenSizeConstraint || size.y <= 0f)
            return size;
        float maxWidth = size.y * ConstrainedAspect;
        return size.x > maxWidth ? new Vector2(maxWidth, size.y) : size;
    }

    /// <summary>The component on this object or the nearest one above it.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
            return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
                return comp;
        }
        return null;
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        return trans != null ? FindInParents<T>(trans.gameObject) : null;
    }

    /// <summary>A new empty child at the parent's origin, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        var go = new GameObject();
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>A new child holding a widget of type T; depth int.MaxValue puts it above every widget under the parent.</summary>
    public static T AddWidget<T>(GameObject go, int depth = int.MaxValue) where T : UIWidget
    {
        if (depth == int.MaxValue)
            depth = CalculateNextDepth(go);
        GameObject child = AddChild(go);
        child.name = typeof(T).Name;
        T widget = child.AddComponent<T>();
        widget.depth = depth;
        return widget;
    }

    public static int CalculateNextDepth(GameObject go)
    {
        if (go == null)
            return 0;
        int depth = -1;
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widgets.Length; i++)
            depth = Mathf.Max(depth, widgets[i].depth);
        return depth + 1;
    }

    /// <summary>Adds a box collider sized to the widget on this object, or updates the one there.</summary>
    public static void AddWidgetCollider(GameObject go)
    {
        if (go == null)
            return;
        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box == null)
        {
            if (go.GetComponent<Collider>() != null)
                return;
            box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
        }
        UIWidget widget = go.GetComponent<UIWidget>();
        if (widget != null)
            widget.ResizeCollider();
    }

    public static void DestroyChildren(this Transform t)
    {
        if (t == null)
            return;
        for (int i = t.childCount - 1; i >= 0; i--)
            Object.Destroy(t.GetChild(i).gameObject);
    }
}
