// Stand-in for NGUI's UICamera: the pointer state the UI reads (touch, hover, selection); reads no device, so nothing is hovered or pressed.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>-1 the left mouse button, -2 the right, -3 the middle; -100 when no touch is being handled.</summary>
    public static int currentTouchID = -100;

    /// <summary>The object under the pointer; none, as no pointer is read.</summary>
    public static GameObject hoveredObject;

    /// <summary>The object that has the keyboard focus.</summary>
    public static GameObject selectedObject;

    /// <summary>Where the last pointer ray hit, in world space.</summary>
    public static Vector3 lastWorldPosition = Vector3.zero;

    /// <summary>The last pointer position in screen pixels.</summary>
    public static Vector2 lastEventPosition = Vector2.zero;

    /// <summary>When set, the UI sends no events at all.</summary>
    public static bool ignoreAllEvents;

    public static bool isOverUI => hoveredObject != null;

    /// <summary>Sends an event to an object as the UI camera does: the named message, with its argument, to each of the object's behaviours.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || ignoreAllEvents)
            return;
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            if (mb != null && mb.isActiveAndEnabled)
                Messages.Send(mb, funcName, obj);
    }
}
