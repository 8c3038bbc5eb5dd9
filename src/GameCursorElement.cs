/*
 * One cursor shape that GameCursorSystem animates between combat UI modes. It holds fallback pose
 * and opacity, per-mode states, and a mode lookup built from those states in
 * GameCursorSystem.Awake. The hidden From and To fields hold the endpoints of the current
 * transition.
 */
using System;
using System.Collections.Generic;
using Shapes;
using UnityEngine;

[Serializable]
public class GameCursorElement {
    public ShapeRenderer shape;
    public Vector3 positionFallback;
    public Quaternion rotationFallback;
    public Vector3 scaleFallback = new Vector3(1f, 1f, 1f);
    public float opacityFallback;
    public List<GameCursorElementState> states;
    /// <summary>
    /// Built in GameCursorSystem.Awake; the first state listed for a mode wins.
    /// </summary>
    public Dictionary<PhantomBrigade.Input.Components.CombatUIModes, GameCursorElementState> statesLookup;

    /// <summary>
    /// Written by GameCursorSystem.OnUIModeChange and blended by AnimatePointer; From is the
    /// shape's pose when the change started.
    /// </summary>
    [HideInInspector] public Vector3 positionFrom;
    [HideInInspector] public Vector3 positionTo;
    [HideInInspector] public Quaternion rotationFrom;
    [HideInInspector] public Quaternion rotationTo;
    [HideInInspector] public Vector3 scaleFrom;
    [HideInInspector] public Vector3 scaleTo;
    [HideInInspector] public float opacityFrom;
    [HideInInspector] public float opacityTo;

    /// <summary>
    /// Records the shape's current alpha and local pose as the fallback used for modes with no
    /// state; does nothing without a shape.
    /// </summary>
    private void Save() {
        if (shape == null)
            return;
        opacityFallback = shape.Color.a;
        var t = shape.transform;
        positionFallback = t.localPosition;
        rotationFallback = t.localRotation;
        scaleFallback = t.localScale;
    }

    /// <summary>
    /// Links each state back to this element, which the state's Apply and Save need before they
    /// act.
    /// </summary>
    private void SetParent() {
        foreach (var state in states) {
            state.parent = this;
        }
    }
}
