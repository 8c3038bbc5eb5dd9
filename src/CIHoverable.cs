/*
 * Drives a hover factor from 0 to 1 for a UI element and pushes it to that element's animated
 * elements and panels. Update takes the hover state from the override, from a live check, or as
 * false, moves a timer in unscaled time toward animationTime or back to zero, and eases it with a
 * quarter sine. Values are pushed only when the factor changes. GetHoverStatus tests the widget
 * either by mouse position over its rectangle or through the UI camera's hovered object, and
 * records the widget corners as it goes.
 */
using UnityEngine;

/// <summary>
/// Base UI element that detects hover status and updates animated visuals with hooks in other components: 
/// colliders or widgets are detected as hoverable, elements and panels are animated based on hover status.
/// </summary>
public class CIHoverable : CIBase
{
    /// <summary>
    /// When this is false and no override is set, Update treats the element as not hovered;
    /// CIInputHelper then calls GetHoverStatus on it directly.
    /// </summary>
    public bool statusUpdated = true;
    public bool statusOverride = false;
    public bool statusOverrideValue = false;

    public float animationTime = 0.5f;

    public bool isHoveredOver;

    /// <summary>
    /// Values are in NGUI pixels: position is [0, Screen.width] x [0, Screen.height]
    /// </summary>
    public Vector3 positionInUI;
    public Vector3 cornerBottomLeft;
    public Vector3 cornerTopRight;

    /// <summary>
    /// -1 can never equal an eased factor in 0 to 1, so the first Update always pushes values.
    /// </summary>
    private float factorLast = -1f;
    private float timeHovered = 0f;
    private float factor;

    private void Start()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            elements[i].Update(0f, 0f, true);
        }
    }

    private void Update()
    {
        if (statusOverride)
        {
            isHoveredOver = statusOverrideValue;
        }
        else if (statusUpdated)
        {
            isHoveredOver = GetHoverStatus();
        }
        else
        {
            isHoveredOver = false;
        }

        // The timer runs on unscaled time, so hover animation keeps going when Time.timeScale is
        // zero or slowed.
        if (!isHoveredOver && timeHovered > 0f)
        {
            timeHovered = Mathf.Max(0f, timeHovered - Time.unscaledDeltaTime);
        }
        else if (isHoveredOver && timeHovered < animationTime)
        {
            timeHovered = Mathf.Min(animationTime, timeHovered + Time.unscaledDeltaTime);
        }

        // For example, with animationTime 0.5 and 0.25 s of hover the ratio is 0.5, and sin(0.5 ·
        // π/2) gives a factor of about 0.707.
        factor = EaseOutSine(0f, 1f, Mathf.Clamp01(timeHovered / animationTime));

        if (UtilityMath.RoughlyEqual(factor, factorLast))
        {
            return;
        }

        factorLast = factor;
        for (int i = 0; i < elements.Count; i++)
        {
            elements[i].Update(factor);
        }
        for (int i = 0; i < panels.Count; i++)
        {
            panels[i].Update(factor);
        }
    }

    public void ForceRefresh()
    {
        Update();
    }

    public bool GetHoverStatus()
    {
        if (widget == null || !widget.isVisible || !widget.isActiveAndEnabled) return false;

        Camera cameraUI = UILink.GetCamera();
        // Without a collider, hover is computed from the mouse position against the widget's
        // rectangle, which also fills both corner values.
        if (col == null && cameraUI != null)
        {
            positionInUI = UIHelper.GetMousePosition(root);
            return UIHelper.IsPositionOverWidget(positionInUI, widget, cameraUI, out cornerBottomLeft, out cornerTopRight);
        }

        // With a collider, NGUI's hovered object decides, and the corners are only refreshed while
        // the element is hovered.
        bool isHovered = (UICamera.hoveredObject == gameObject);
        if (isHovered)
        {
            positionInUI = UIHelper.GetMousePosition(root);
            float pixelSizeAdjustment = root.GetPixelSizeAdjustment(cameraUI.pixelHeight);
            // Moves the origin to the camera centre: on a 1920 by 1080 camera with adjustment 1
            // the offset is (-960, -540), so the middle of the screen maps to zero.
            Vector3 centreOffset = pixelSizeAdjustment * new Vector3(-cameraUI.pixelWidth / 2f, -cameraUI.pixelHeight / 2f, 0f);
            cornerBottomLeft = pixelSizeAdjustment * cameraUI.WorldToScreenPoint(widget.worldCorners[0]) + centreOffset;
            cornerTopRight = pixelSizeAdjustment * cameraUI.WorldToScreenPoint(widget.worldCorners[2]) + centreOffset;
        }

        return isHovered;
    }

    /// <summary>
    /// Sets the override so later Updates keep this value, and jumps straight to the end factor
    /// without animating. Clearing statusOverride returns the element to live detection.
    /// </summary>
    public void ForceValueInstantly(bool value)
    {
        statusOverride = true;
        statusOverrideValue = value;
        isHoveredOver = value;
        timeHovered = value ? animationTime : 0f;

        factor = factorLast = (value ? 1f : 0f);
        factorLast = factor;
        for (int i = 0; i < elements.Count; i++)
        {
            elements[i].Update(factor);
        }
        for (int i = 0; i < panels.Count; i++)
        {
            panels[i].Update(factor);
        }
    }

    private static float EaseInSine(float start, float end, float val)
    {
        end -= start;
        return -end * Mathf.Cos(val / 1f * 1.5707964f) + end + start;
    }

    /// <summary>
    /// Quarter-sine ease: val 0 gives start and val 1 gives end, rising fastest at the beginning.
    /// </summary>
    private static float EaseOutSine(float start, float end, float val)
    {
        end -= start;
        return end * Mathf.Sin(val / 1f * 1.5707964f) + start;
    }

    private static float EaseInOutSine(float start, float end, float val)
    {
        end -= start;
        return -end / 2f * (Mathf.Cos(Mathf.PI * val / 1f) - 1f) + start;
    }
}
