/*
 * Serializable flags inverting pitch, yaw and zoom input, kept separately for mouse and gamepad.
 */
using System;
using UnityEngine;

[Serializable]
public class DataBlockCameraControls {
    public bool pitchInversionMouse = false, yawInversionMouse = false, zoomInversionMouse = false;
    public bool pitchInversionGamepad = false, yawInversionGamepad = false, zoomInversionGamepad = false;
}
