/*
 * Turns the mouse pointer into hover and press events for interaction volumes by raycasting from a
 * UI camera on each physics step. The hit object can be lifted to the object of its owning
 * rigidbody. It is remembered across steps, so hover-off and hover-on fire only when the target
 * changes. Press and release events go to the remembered volume, and only while input is active
 * and not blocked.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIEventSystemSimple : MonoBehaviour
{
    public Camera uiCamera;
    public LayerMask eventReceiverMask = (LayerMask)~0;
    public bool eventsGoToRigidbodies = true;
    public RaycastHit lastHit;
    public bool lastHitPresent;
    public Vector3 lastHitPosition;
    public GameObject lastHitObject;
    public CIHelperInteractionVolume lastHitVolume;

    void Start()
    {
    }

    void FixedUpdate()
    {
        if (uiCamera == null || !uiCamera.enabled || !uiCamera.gameObject.activeInHierarchy || uiCamera.targetDisplay != 0)
            return;

        var positionMouse = uiCamera.ScreenToViewportPoint(Input.mousePosition);
        if (float.IsNaN(positionMouse.x) || float.IsNaN(positionMouse.y))
            return;

        // A pointer outside the camera's viewport returns before any state is cleared, so a
        // hovered volume keeps its hover.
        if (positionMouse.x < 0f || positionMouse.x > 1f || positionMouse.y < 0f || positionMouse.y > 1f)
            return;

        Ray ray = uiCamera.ScreenPointToRay(Input.mousePosition);
        // Only layers that the camera renders and that are also in the receiver mask are tested.
        // For example, culling layers 5 and 8 with a receiver mask of 8 leaves just layer 8.
        int mask = uiCamera.cullingMask & eventReceiverMask.value;
        float depth = uiCamera.farClipPlane - uiCamera.nearClipPlane;

        if (Physics.Raycast(ray, out lastHit, depth, mask, QueryTriggerInteraction.Ignore))
        {
            lastHitPresent = true;
            lastHitPosition = lastHit.point;

            GameObject go = lastHit.collider.gameObject;
            if (eventsGoToRigidbodies)
            {
                var rigidbody = go.GetComponentInParent<Rigidbody>();
                if (rigidbody != null)
                    go = rigidbody.gameObject;
            }

            if (lastHitObject != go)
            {
                if (lastHitVolume != null)
                    lastHitVolume.OnHoverEvent(false);

                lastHitObject = go;
                // The volume is looked up on the redirected object itself, not on its parents.
                // With redirection on, the volume has to sit on the rigidbody's object to receive
                // events.
                lastHitVolume = go.GetComponent<CIHelperInteractionVolume>();

                if (lastHitVolume != null)
                    lastHitVolume.OnHoverEvent(true);
            }
        }
        else
        {
            lastHitPresent = false;

            if (lastHitObject != null)
                lastHitObject = null;

            if (lastHitVolume != null)
            {
                lastHitVolume.OnHoverEvent(false);
                lastHitVolume = null;
            }
        }

        if (lastHitVolume == null)
            return;

        if (!InputHelper.inputActive || InputHelper.player == null)
            return;

        var contexts = Contexts.sharedInstance;
        if (contexts.game.isInputBlocked)
            return;

        Player player = InputHelper.player;

        // If a press and a release are both seen in the same step, only the press is sent.
        if (player.GetButtonDown(InputAction.MousePrimary))
        {
            lastHitVolume.OnPressEvent(true, lastHitPosition);
            return;
        }

        if (player.GetButtonUp(InputAction.MousePrimary))
        {
            lastHitVolume.OnPressEvent(false, lastHitPosition);
            return;
        }
    }
}
