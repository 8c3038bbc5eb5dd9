/*
 * Local position, rotation, scale and opacity of the parent element's shape for one combat UI
 * mode. Apply writes these values onto the shape and Save reads them back from it.
 */
using System;
using UnityEngine;

[Serializable]
public class GameCursorElementState {
    /// <summary>
    /// Not serialized, so it stays null until set at runtime; Apply and Save return early while it
    /// or its shape is null.
    /// </summary>
    [NonSerialized]
    public GameCursorElement parent;
    public PhantomBrigade.Input.Components.CombatUIModes mode;
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale = new Vector3(1f, 1f, 1f);
    public float opacity;

    /// <summary>
    /// Pushes this state onto the shape instantly, with no blending.
    /// </summary>
    private void Apply() {
        if (parent == null || parent.shape == null)
            return;
        // WithAlpha keeps the shape's RGB and replaces only alpha.
        parent.shape.Color = UtilityColor.WithAlpha(parent.shape.Color, opacity);
        var t = parent.shape.transform;
        t.localPosition = position;
        t.localRotation = rotation;
        t.localScale = scale;
    }

    /// <summary>
    /// Overwrites this state with the shape's current alpha and local pose.
    /// </summary>
    private void Save() {
        if (parent == null || parent.shape == null)
            return;
        opacity = parent.shape.Color.a;
        var t = parent.shape.transform;
        position = t.localPosition;
        rotation = t.localRotation;
        scale = t.localScale;
    }
}
