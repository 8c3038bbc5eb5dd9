/*
 * Serializable settings for a camera height check: a sensor toggle, offsets, smoothing time,
 * downward check distance, offset timing and the layer masks it uses.
 */
using System;
using UnityEngine;

[Serializable]
public class DataBlockHeightCheck {
    public bool useCameraHeightSensor = false;
    public float heightCheckOffset = 0f;
    public float heightCheckSmoothingTime = 0.2f, heightCheckDownDistance = 3f;
    public float maxOffset = 4.5f, offsetTime = 0.2f;
    public bool useOffsetTimer = false;
    public bool useHardExclusionMask = false;
    public LayerMask hardExclusionMask;
    public LayerMask cameraSensorMask;
}
