/*
 * Keeps a UI element placed over a world-space target by projecting the target through the world
 * camera's viewport into the UI camera and writing rounded local coordinates. Move runs from
 * whichever of Update, LateUpdate and FixedUpdate are switched on, and it fetches missing cameras
 * from GameCameraSystem and UILink and keeps them in fields. When the target falls behind the
 * camera, an optional UIPanel is hidden by alpha or by disabling it, and the element is not moved.
 * With edgeUI on, the element is then clamped to stay borderSize pixels inside the screen edge.
 * Any change of local position calls UIPhysicsService.RequestSync.
 */
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;

[ExecuteInEditMode]
public class CIWorldAnchor : MonoBehaviour
{
    /// <summary>
    /// Shared by every anchor as the parent of self-managed targets; the first anchor that needs it
    /// creates it in play mode.
    /// </summary>
    public static Transform targetParent;
    public Camera worldCamera;
    public Camera uiCamera;
    /// <summary>
    /// When set, Awake in play mode creates an empty target and replaces any assigned one, so some
    /// other code must move that target.
    /// </summary>
    public bool targetSelfManaged;
    public Transform target;
    private UIRect uiRect;
    private bool uiRectUsed;
    public bool uiRectAlphaAnimated = true;
    public float uiRectAlphaTarget = 1f;
    public bool moveOnUpdate = true;
    public bool moveOnLateUpdate = true;
    public bool moveOnFixedUpdate = false;
    public bool log;

    [SerializeField]
    private bool edgeUI;
    [Space]
    public float borderSize = 50f;

    //working vars
    private Vector3 viewportPoint;
    private Vector3 worldPoint;
    private Vector3 inversePoint;
    private Vector3 finalPos;

    private void Awake() {
        // Runs before the play-mode check, so edit-mode previews also get the panel for hiding.
        uiRect = gameObject.GetComponent<UIPanel>();
        uiRectUsed = uiRect != null;
        if (!Application.isPlaying) { return; }
        if (targetSelfManaged) {
            if (targetParent == null) { targetParent = new GameObject("CIWorldAnchorTargets").transform; }
            target = (new GameObject("CIWorldAnchorTarget (" + transform.name + ")")).transform;
            target.parent = targetParent;
        }
    }
    private void Update() { if (moveOnUpdate) { Move(); } }
    private void LateUpdate() { if (moveOnLateUpdate) { Move(); } }
    private void FixedUpdate() { if (moveOnFixedUpdate) { Move(); } }

    private void Move() {
        if (log) { UnityEngine.Debug.Log("Trying to move anchor " + gameObject.name); }
        // Captured before the early returns, so the closing check compares against the position
        // this call started from.
        Vector3 startPos = transform.localPosition;
        if (target == null) { return; }
        if (worldCamera == null && GameCameraSystem.GetCamera() != null) { worldCamera = GameCameraSystem.GetCamera(); }
        if (uiCamera == null && UILink.GetCamera() != null) { uiCamera = UILink.GetCamera(); }
        if (worldCamera == null || uiCamera == null) { return; }
        Vector3 toObject = (target.position - worldCamera.transform.position).normalized;
        // A dot product above 0.1 counts as in front of the camera, within about 84 degrees of its
        // forward axis. Anything wider takes the hiding branch.
        if (Vector3.Dot(worldCamera.transform.forward, toObject) > 0.1f) {
            if (uiRectUsed) {
                if (uiRectAlphaAnimated && uiRect.alpha != uiRectAlphaTarget) {
                    // Fades in by one unscaled time step per call, while fading out is instant.
                    // With both Update and LateUpdate on, the step is applied twice per frame.
                    uiRect.alpha = Mathf.MoveTowards(uiRect.alpha, uiRectAlphaTarget, TimeCustom.unscaledDeltaTime);
                }
                if (!uiRectAlphaAnimated && !uiRect.enabled) { uiRect.enabled = true; }
            }
            viewportPoint = worldCamera.WorldToViewportPoint(target.position);
            worldPoint = uiCamera.ViewportToWorldPoint(viewportPoint);
            inversePoint = transform.parent != null ? transform.parent.InverseTransformPoint(worldPoint) : worldPoint;
            // Rounds to whole local units, and z is forced to 0 so the element stays on the UI
            // plane.
            finalPos = new Vector3(Mathf.RoundToInt(inversePoint.x), Mathf.RoundToInt(inversePoint.y), 0f);
            transform.localPosition = finalPos;
        } else if (uiRectUsed) {
            if (uiRectAlphaAnimated && uiRect.alpha != 0f) {
                uiRect.alpha = 0f;
            }
            if (!uiRectAlphaAnimated && uiRect.enabled) { uiRect.enabled = false; }
        }
        // Runs in both branches, including when the target is behind the camera.
        if (edgeUI) { MoveToScreenEdge(); }
        // Only a real change requests a sync, so an anchor that stays still does not request one
        // every frame.
        if (startPos != transform.localPosition) {
            startPos = transform.localPosition;
            UIPhysicsService.RequestSync();
        }
    }

    private void MoveToScreenEdge() {
        Vector2Int screenSize = UIHelper.GetUIResolution(CIViewLoader.ins.root, true);
        Vector3 screenPoint = worldCamera.WorldToScreenPoint(target.position);
        // A point strictly inside the border keeps its normal projection. With borderSize 50 and a
        // width of 1920, only x from 51 to 1869 passes, and x=20 is pulled to 50.
        if (screenPoint.x > borderSize && screenPoint.x < screenSize.x - borderSize && screenPoint.y > borderSize && screenPoint.y < screenSize.y - borderSize) { return; }
        Vector3 finalScreenPoint = screenPoint;
        if (finalScreenPoint.x <= borderSize) { finalScreenPoint.x = borderSize; }
        if (finalScreenPoint.x >= screenSize.x - borderSize) { finalScreenPoint.x = screenSize.x - borderSize; }
        if (finalScreenPoint.y <= borderSize) { finalScreenPoint.y = borderSize; }
        if (finalScreenPoint.y >= screenSize.y - borderSize) { finalScreenPoint.y = screenSize.y - borderSize; }
        worldPoint = uiCamera.ScreenToWorldPoint(finalScreenPoint);
        inversePoint = transform.parent != null ? transform.parent.InverseTransformPoint(worldPoint) : worldPoint;
        finalPos = new Vector3(Mathf.RoundToInt(inversePoint.x), Mathf.RoundToInt(inversePoint.y), 0f);
        transform.localPosition = finalPos;
    }
}
