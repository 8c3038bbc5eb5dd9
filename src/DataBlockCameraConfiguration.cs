/*
 * Serializable camera tuning values: zoom speed and distance limits, movement speed, rotation
 * scale and pitch clamp at minimum and maximum zoom, height offsets and external target smoothing
 * time.
 */
using System;
using UnityEngine;

[Serializable]
public class DataBlockCameraConfiguration {
    public float zoomSpeed = 0f;
    public float zoomDistanceMin = 0f, zoomDistanceMax = 0f;
    public float movementSpeedAtMinZoom = 0f, movementSpeedAtMaxZoom = 0f;
    public float rotationScaleAtMinZoom = 0f, rotationScaleAtMaxZoom = 0f;
    public float rotationXClampMinAtMinZoom = 10f, rotationXClampMinAtMaxZoom = 20f, rotationXClampMax = 89f;
    public float lookOffsetHeight = 6f, cameraHeightOffset = 6f;
    public float externalTargetSmoothTime = 1f;
}
