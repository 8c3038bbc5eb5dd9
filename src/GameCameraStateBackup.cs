/*
 * Plain snapshot of camera position, pitch, yaw, zoom factor, zoom limit and field of view.
 */
using UnityEngine;

public class GameCameraStateBackup {
    public Vector3 position = new Vector3();
    public float pitch = 0f;
    public float yaw = 0f;
    public float zoomFactor = 0f;
    public float zoomLimit = 0f;
    public float fov = 0f;
}
