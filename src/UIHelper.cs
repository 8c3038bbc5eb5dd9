/*
 * Static helpers for NGUI-based UI code: hierarchy paths, pointer and widget positions in UI
 * space, prefab instantiation and pooling, and rebinding a UICallback to a single delegate. The
 * pointer conversion caches its result per frame and per root in static fields. That remembered
 * root also supplies the pixel-size adjustment for the widget hit test, which falls back to 1 if
 * GetMousePosition was never called. Pooling is a three-step cycle: prepare, take instances, then
 * hide the leftovers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using PhantomBrigade.Game.Systems;
using UnityEngine;
using Debug = UnityEngine.Debug;
using PhantomBrigade.Mods;
using Sirenix.OdinInspector;

public static class UIHelper
{
    static Vector3 lastPointerPosition;
    static UIRoot lastPointerRoot;
    static int lastPointerFrame;

    static StringBuilder sb = new StringBuilder();
    static List<string> path = new List<string>();

    /// <summary>
    /// Builds a slash-separated path from the nearest ancestor carrying a CIView (or the scene root
    /// if none has one) down to the object. For Root/View/Panel/Button with the CIView on View, the
    /// walk collects Panel, then View, stops, and yields View/Panel/Button.
    /// </summary>
    public static string GetPathToWidget(GameObject go)
    {
        if (go == null)
            return string.Empty;

        var transform = go.transform;
        sb.Clear();
        path.Clear();

        while (transform.parent != null)
        {
            transform = transform.parent;
            path.Add(transform.name);

            if (transform.GetComponent<CIView>() != null)
                break;
        }

        for (int i = path.Count - 1; i >= 0; i--)
        {
            sb.Append(path[i]);
            sb.Append("/");
        }

        sb.Append(go.name);
        return sb.ToString();
    }

    /// <summary>
    /// Width comes from the root's active height times the game camera's aspect. A 1280x720 camera
    /// with active height 1080 gives an aspect of 1.777… and a width of 1920. A missing root or
    /// camera falls back to 1920x1080 with a warning.
    /// </summary>
    public static Vector2Int GetUIResolution(this UIRoot root, bool constrained = true)
    {
        if (root == null)
        {
            Debug.LogWarning("Failed to calculate UI resolution due to null root");
            return new Vector2Int(1920, 1080);
        }

        var camera = GameCameraSystem.GetCamera();
        if (camera == null)
        {
            Debug.LogWarning("Failed to calculate UI resolution due to null game camera");
            return new Vector2Int(1920, 1080);
        }

        int pixelWidth = camera.pixelWidth;
        int pixelHeight = camera.pixelHeight;
        float cameraAspect = (float)pixelWidth / pixelHeight;
        int resolutionHeight = root.activeHeight;
        int resolutionWidth = (Mathf.RoundToInt(cameraAspect * resolutionHeight));
        Vector2 resolution = new Vector2(resolutionWidth, resolutionHeight);

        if (constrained)
            resolution = NGUITools.ConstrainScreenSize(resolution);

        return new Vector2Int(Mathf.RoundToInt(resolution.x), Mathf.RoundToInt(resolution.y));
    }


    /// <summary>
    /// Repeated calls in one frame with the same root return the cached value. A different root
    /// forces a recompute and also replaces the root that IsPositionOverWidget uses.
    /// </summary>
    public static Vector3 GetMousePosition(UIRoot root)
    {
        if (lastPointerRoot != root || Time.frameCount != lastPointerFrame)
        {
            lastPointerRoot = root;
            lastPointerFrame = Time.frameCount;
            lastPointerPosition = GetScreenToUISpace(Input.mousePosition, root.transform, UILink.GetCamera());
        }

        return lastPointerPosition;
    }

    public static bool IsPositionOverWidget(Vector3 positionInUI, UIWidget widget, Camera camera)
    {
        Vector3 cornerBottomLeft;
        Vector3 cornerTopRight;
        return IsPositionOverWidget(positionInUI, widget, camera, out cornerBottomLeft, out cornerTopRight);
    }

    /// <summary>
    /// The widget's bottom-left and top-right corners are projected to screen pixels and scaled by
    /// the pixel-size adjustment. They are then shifted by half the camera size so the origin is
    /// the screen centre, and the point is tested inclusively against the box. With a 1920x1080
    /// camera and an adjustment of 1, pixel (960, 540) becomes (0, 0).
    /// </summary>
    public static bool IsPositionOverWidget(Vector3 positionInUI, UIWidget widget, Camera camera, out Vector3 cornerBottomLeft, out Vector3 cornerTopRight)
    {
        float pixelSizeAdjustment = lastPointerRoot != null ? lastPointerRoot.GetPixelSizeAdjustment(camera.pixelHeight) : 1f;
        Vector3 cameraOffsetMultiplier = pixelSizeAdjustment * new Vector3(-camera.pixelWidth / 2f, -camera.pixelHeight / 2f, 0f);
        cornerBottomLeft = pixelSizeAdjustment * UILink.GetCamera().WorldToScreenPoint(widget.worldCorners[0]) + cameraOffsetMultiplier;
        cornerTopRight = pixelSizeAdjustment * UILink.GetCamera().WorldToScreenPoint(widget.worldCorners[2]) + cameraOffsetMultiplier;

        return positionInUI.x >= cornerBottomLeft.x && positionInUI.y >= cornerBottomLeft.y && positionInUI.x <= cornerTopRight.x && positionInUI.y <= cornerTopRight.y;
    }

    public static void SetRGBColor(this UIWidget widget, Color color)
    {
        widget.color = new Color(color.r, color.g, color.b, widget.color.a);
    }

    public static Vector3 GetScreenToUISpace(Vector3 pos, Transform localSpace, Camera cameraNGUI)
    {
        // Clamping to 0..1 pins an off-screen pointer to the nearest edge. For example, (960, 540)
        // on a 1920x1080 camera becomes (0.5, 0.5). The z value passes through as the distance
        // from the camera.
        pos.x = Mathf.Clamp01(pos.x / cameraNGUI.pixelWidth);
        pos.y = Mathf.Clamp01(pos.y / cameraNGUI.pixelHeight);
        Vector3 world = cameraNGUI.ViewportToWorldPoint(pos);
        Vector3 ui = localSpace.InverseTransformPoint(world);
        return ui;
    }

    /// <summary>
    /// Instantiates under parent, resets the local transform, activates the object and refreshes
    /// fonts on every label, including inactive ones. It returns the T found on the new root. Layer
    /// 5 is set on the root only, because GameObject.layer does not propagate to children. A null
    /// prefab logs a warning and returns null.
    /// </summary>
    public static T CreateUIObject<T>(this T prefab, Transform parent) where T : MonoBehaviour
    {
        MonoBehaviour template = prefab as MonoBehaviour;

        if (template != null)
        {
            var go = UnityEngine.Object.Instantiate(template.gameObject, parent);
            go.layer = 5;
            go.transform.parent = parent;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            
            var labels = go.GetComponentsInChildren<UILabel>(true);

            if (labels != null)
            {
                foreach (var label in labels)
                    UIFontHelper.RefreshFontOnLabel(label);
            }

            return go.GetComponent<T>();
        }

        Debug.LogWarning("Failed to instantiate a prefab of type " + typeof(T) + ", reference is null");
        return default(T);
    }

    /// <summary>
    /// Records the pool size at the start of the pass, so instances added during the pass are not
    /// treated as reusable.
    /// </summary>
    public static void PrepareForPoolIteration<T>(ref List<T> pool, out int poolSizeLast, out int poolInstanceIndex, out int poolInstancesUsed) where T : MonoBehaviour
    {
        if (pool == null)
            pool = new List<T>();

        poolSizeLast = pool.Count;
        poolInstanceIndex = 0;
        poolInstancesUsed = 0;
    }

    /// <summary>
    /// Existing entries are reused in order up to poolSizeLast, and after that new instances are
    /// created and appended; instanceIndex advances only on reuse. With 5 pooled and 7 requested,
    /// entries 0 to 4 are reactivated, two are appended, and instancesUsed ends at 7.
    /// </summary>
    public static T GetInstanceFromPool<T>(List<T> pool, T prefab, Transform holder, int poolSizeLast, ref int instanceIndex, ref int instancesUsed) where T : MonoBehaviour
    {
        T instance = null;

        if (instanceIndex < poolSizeLast)
        {
            instance = pool[instanceIndex];
            instance.gameObject.SetActive(true);
            instanceIndex++;
        }
        else
        {
            instance = CreateUIObject(prefab, holder);
            instance.gameObject.SetActive(true);
            pool.Add(instance);
        }

        instancesUsed++;
        return instance;
    }

    /// <summary>
    /// With 5 pooled and 3 used, entries 3 and 4 are deactivated.
    /// </summary>
    public static void HideUnusedPoolInstances<T>(List<T> pool, int poolInstancesUsed) where T : MonoBehaviour
    {
        for (int i = pool.Count - 1; i >= poolInstancesUsed; i--)
            pool[i].gameObject.SetActive(false);
    }

    /// <summary>
    /// Binds a parameterless action, then clears every other delegate field so only this one
    /// remains.
    /// </summary>
    public static void ReplaceCallback(ref UICallback callback, Action action)
    {
        if (callback == null)
            callback = new UICallback(action);
        else
            callback.action = action;

        callback.actionBool = null;
        callback.actionInt = null;
        callback.actionFloat = null;
        callback.actionObject = null;
        callback.actionObjectPair = null;
    }

    /// <summary>
    /// A new callback is built when none exists or when it holds a different int delegate;
    /// otherwise only the argument is updated in place. ReplaceCallbackObject and
    /// ReplaceCallbackObjects follow the same rule. In every case the other delegate fields are
    /// then cleared.
    /// </summary>
    public static void ReplaceCallbackInt(ref UICallback callback, Action<int> action, int argument)
    {
        if (callback == null || callback.actionInt != action)
            callback = new UICallback(action, argument);
        else
        {
            callback.actionInt = action;
            callback.argumentInt = argument;
        }

        callback.action = null;
        callback.actionBool = null;
        callback.actionFloat = null;
        callback.actionObject = null;
        callback.actionObjectPair = null;
    }

    public static void ReplaceCallbackObject(ref UICallback callback, Action<object> action, object argument)
    {
        if (callback == null || callback.actionObject != action)
            callback = new UICallback(action, argument);
        else
        {
            callback.actionObject = action;
            callback.argumentObject = argument;
        }

        callback.action = null;
        callback.actionBool = null;
        callback.actionInt = null;
        callback.actionFloat = null;
        callback.actionObjectPair = null;
    }

    public static void ReplaceCallbackObjects(ref UICallback callback, Action<object, object> action, object argument1, object argument2)
    {
        if (callback == null || callback.actionObjectPair != action)
            callback = new UICallback(action, argument1, argument2);
        else
        {
            callback.actionObjectPair = action;
            callback.argumentObject = argument1;
            callback.argumentObjectSecondary = argument2;
        }

        callback.action = null;
        callback.actionBool = null;
        callback.actionInt = null;
        callback.actionFloat = null;
        callback.actionObject = null;
    }
}
