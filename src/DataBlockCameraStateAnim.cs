/*
 * Plain data for a camera animation: an active flag, a start time and duration, a position pair,
 * and rotation and zoom ranges.
 */
using UnityEngine;

public class DataBlockCameraStateAnim {
    public float durationDefault = 0f;
    public bool active = false;
    public double startTime = 0.0;
    public float duration = 0f;
    public Vector3 positionFrom = Vector3.zero, positionTo = Vector3.zero;
    public Vector2 rotationRangeX = Vector2.zero, rotationRangeY = Vector2.zero;
    public Vector2 zoomRange = Vector2.zero;
}
