using System;
using UnityEngine;

[Serializable]
public class DataBlockCameraState {
    public float zoomTargetExternal = 0f;
    /// <summary>
    /// zoomTargetExternal is kept apart from zoomTarget so that a request from outside can be
    /// stored without overwriting the working target.
    /// </summary>
    public float zoomTarget = 0f, zoomCurrent = 0f, zoomDistance = 0f;
    public float cameraRotationXTarget = 0f, cameraRotationX = 0f;
    public float cameraRotationYTarget = 0f, cameraRotationY = 0f;
    // Actual transform coordinates that don't have offsets and such
    public Vector3 cameraPosition = Vector3.zero;
    // Target after sensor checks and such
    public Vector3 cameraPositionTarget = Vector3.zero;
    // Target before sensor checks and such
    public Vector3 cameraPositionTargetExternal = Vector3.zero;
}
