/*
 * Places an arrow on the UI toward a world target and rotates it by the target's direction in
 * camera space. Move projects the target into the parent's space and clamps it to half the UI
 * camera's pixel size. It then sets the rotator's alpha so the arrow shows only near screen edges,
 * and pulls it inward by edgeBuffer before rounding. Position changes call
 * UIPhysicsService.RequestSync. DrawDebugLines draws the camera-to-target vector split along the
 * camera's axes.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class CIWorldArrow : MonoBehaviour
{
    public Camera worldCamera;
    public Transform target;
    public bool rotateToTarget = true;
    public bool moveOnUpdate = true;
    public bool moveOnLateUpdate = true;
    public UIRect rotator;
    public UIRect fader;
    public bool showDebugLines;
    /// <summary>
    /// Rewritten every Move and set when the target's viewport point lies outside 0 to 1 on x or y.
    /// </summary>
    public bool outOfScreen;
    [Range(0, 300)] public float edgeBuffer;
    [Range(0, 300)] public float alphaBuffer;
    public bool moveOnFixedUpdate;
    /// <summary>
    /// These four fields and targetAlpha hold the working values of the last Move.
    /// </summary>
    public float xRemainder;
    public float xFactor;
    public float yRemainder;
    public float yFactor;
    public float targetAlpha;

    private void Update() {
        if (moveOnUpdate) { Move(); }
    }
    private void LateUpdate() {
        if (moveOnLateUpdate) { Move(); }
    }
    private void FixedUpdate() {
        if (moveOnFixedUpdate) { Move(); }
    }

    private void Move() {
        Vector3 startPos = transform.localPosition;
        if (worldCamera == null && GameCameraSystem.GetCamera() != null) { worldCamera = GameCameraSystem.GetCamera(); }
        // Fetched on every call rather than kept in a field.
        Camera uiCamera = UILink.GetCamera();
        if (worldCamera == null || uiCamera == null || target == null || rotator == null) { return; }

        Vector3 objectPos = target.position;
        objectPos = worldCamera.WorldToViewportPoint(objectPos);
        if (objectPos.x > 1f || (objectPos.y > 1f) || (objectPos.x < 0f) || objectPos.y < 0f) { outOfScreen = true; } else { outOfScreen = false; }

        Vector3 tempV3;
        if (rotateToTarget) {
            Vector3 unitVector = worldCamera.transform.InverseTransformPoint(target.position).normalized;
            // Uses only the camera-local x and y, so a target behind the camera still sets the
            // angle. A target straight up gives Atan2(0,1)=0 and an angle of -90. A target
            // straight right gives Atan2(1,0)=90 and an angle of -180.
            float n = -Mathf.Atan2(unitVector.x, unitVector.y) * Mathf.Rad2Deg - 90;
            transform.eulerAngles = new Vector3(0f, 0f, n);
        }

        tempV3 = worldCamera.WorldToViewportPoint(target.position);
        tempV3 = uiCamera.ViewportToWorldPoint(tempV3);
        if (transform.parent != null) { tempV3 = transform.parent.InverseTransformPoint(tempV3); }
        // Half the pixel size on each axis, so the clamp treats the parent-local origin as the
        // screen centre.
        float screenWidth = uiCamera.pixelWidth / 2f;
        float screenHeight = uiCamera.pixelHeight / 2f;
        tempV3 = new Vector3(Mathf.Clamp(tempV3.x, -screenWidth, screenWidth), Mathf.Clamp(tempV3.y, -screenHeight, screenHeight), 0f);

        xRemainder = screenWidth - alphaBuffer;
        // Alpha ramps from 0 to 1 across the last alphaBuffer units before each edge. With a
        // half-width of 400, a buffer of 100 and x=350, the factor is (350-300)/100 = 0.5. A zero
        // buffer gives full alpha at the edge only.
        xFactor = alphaBuffer > 0f ? Mathf.Clamp01((Mathf.Max(0, Mathf.Abs(tempV3.x) - xRemainder)) / alphaBuffer) : (Mathf.Abs(tempV3.x) >= xRemainder ? 1f : 0f);
        yRemainder = screenHeight - alphaBuffer;
        yFactor = alphaBuffer > 0f ? Mathf.Clamp01((Mathf.Max(0, Mathf.Abs(tempV3.y) - yRemainder)) / alphaBuffer) : (Mathf.Abs(tempV3.y) >= yRemainder ? 1f : 0f);
        // Adds the two edge factors, so near a corner x 0.5 plus y 0.7 gives full alpha. A point
        // at the centre gives 0 and hides the arrow.
        targetAlpha = Mathf.Clamp01(xFactor + yFactor);
        if (rotator.alpha != targetAlpha) { rotator.alpha = targetAlpha; }

        // Runs after the alpha step, so fading uses the unbuffered position while the arrow itself
        // sits edgeBuffer inside the edge.
        tempV3 = new Vector3(Mathf.Clamp(tempV3.x, -screenWidth + edgeBuffer, screenWidth - edgeBuffer), Mathf.Clamp(tempV3.y, -screenHeight + edgeBuffer, screenHeight - edgeBuffer), 0f);

        tempV3 = new Vector3(Mathf.RoundToInt(tempV3.x), Mathf.RoundToInt(tempV3.y), 0f);
        if (transform.localPosition != tempV3) { transform.localPosition = tempV3; }

        if (startPos != transform.localPosition) {
            startPos = transform.localPosition;
            UIPhysicsService.RequestSync();
        }
    }

    /// <summary>
    /// Divides by the largest component above zero, so (2,4,1) becomes (0.5,1,0.25).
    /// </summary>
    public Vector3 Vector3Maximize(Vector3 vector) {
        Vector3 output = vector;
        float max = 0;
        max = vector.x > max ? vector.x : max;
        max = vector.y > max ? vector.y : max;
        max = vector.z > max ? vector.z : max;
        return output / max;
    }

    public void DrawDebugLines() {
        if (worldCamera == null || target == null) { return; }
        Vector3 forwardDirection = target.position - worldCamera.transform.position;

        Vector3 forward = worldCamera.transform.forward;
        Vector3 right = worldCamera.transform.right;
        Vector3 up = worldCamera.transform.up;

        // Each axis is scaled by the target vector's length along it. From the point reached along
        // forward, the green line then shows the up offset and the red line the right offset.
        forward *= Vector3.Dot(forward, forwardDirection);
        right *= Vector3.Dot(right, forwardDirection);
        up *= Vector3.Dot(up, forwardDirection);

        Debug.DrawRay(worldCamera.transform.position, forwardDirection, Color.magenta);
        Vector3 corner = worldCamera.transform.position + forward;
        Debug.DrawLine(worldCamera.transform.position, corner, Color.blue);

        Debug.DrawLine(corner, corner + up, Color.green);
        Debug.DrawLine(corner, corner + right, Color.red);
    }
}
