/*
 * Makes a mesh act as a clickable, hoverable interface element. Callers report press and hover
 * through OnPressEvent and OnHoverEvent, which recolour an outline, may show or hide the renderer,
 * and invoke callbacks assigned at runtime. With manageVisibility off, Start disables both
 * renderer and outline, and later only their colours change. With it on, the renderer shows only
 * while hovered, and the outline either stays visible in its idle colour or appears only on hover.
 */
using Knife.PostProcessing;
using UnityEngine;

public class CIHelperInteractionVolume : MonoBehaviour
{
    /// <summary>
    /// These callbacks are not serialized, so code must assign them after load; a null callback is
    /// skipped.
    /// </summary>
    [System.NonSerialized]
    public UICallback callbackOnClick;

    [System.NonSerialized]
    public UICallback callbackOnHoverStart;

    [System.NonSerialized]
    public UICallback callbackOnHoverEnd;

    public Knife.PostProcessing.OutlineRegister outline;
    public MeshRenderer renderer;
    public bool log;
    public bool manageVisibility;
    public bool outlineVisibleIdle;
    public bool rendererVisible = true;
    public bool positionChecked;

    public Color outlineColorIdle;
    public Color outlineColorHover;
    public Color outlineColorPress;

    bool pressed;
    float pressedTime;
    Vector3 pressedPosition = Vector3.zero;

    void Start()
    {
        // Without an outline the component does nothing: Start leaves the renderer as it is, and
        // both events return early.
        if (outline == null) return;

        if (manageVisibility)
        {
            renderer.enabled = false;
            if (!outlineVisibleIdle)
            {
                outline.enabled = false;
            }
            else
            {
                outline.SetColor(outlineColorIdle);
            }
        }
        else
        {
            renderer.enabled = false;
            outline.enabled = false;
        }
    }

    public void OnPressEvent(bool isDown, Vector3 pressedPosition)
    {
        if (outline == null) return;

        if (isDown)
        {
            pressed = true;
            pressedTime = 0f;
            this.pressedPosition = pressedPosition;
            outline.SetColor(outlineColorPress);
        }
        else
        {
            pressed = false;
            outline.SetColor(outlineColorHover);

            // A click needs a short press and, when positionChecked is set, a release close to the
            // press point: a move of 0.3 gives 0.09 and clicks, while 0.4 gives 0.16 and does not.
            bool pressPositionMatches = (!positionChecked || (this.pressedPosition - pressedPosition).sqrMagnitude < 0.1f);
            if (pressedTime < 0.5f & pressPositionMatches)
            {
                if (callbackOnClick != null) callbackOnClick.Invoke();
            }
            else
            {
                Debug.LogWarning($"Failed to click interaction volume {gameObject.name} | PT: {pressedTime} | PC: {positionChecked}");
            }
        }
    }

    public void OnHoverEvent(bool isOver)
    {
        // Logging runs before the outline check, so hovers are still logged when no outline is
        // set.
        if(log) Debug.Log($"Volume {gameObject.name} is {(isOver ? "now hovered over" : "no longer hovered over")} | Callback: {(isOver ? UtilityString.ToStringNullCheck(callbackOnHoverStart) : UtilityString.ToStringNullCheck(callbackOnHoverEnd))}", gameObject);
        if (outline == null) return;

        // In idle-visible mode the outline is re-enabled here in case it has been turned off.
        if (manageVisibility && outlineVisibleIdle && !outline.enabled)
        {
            outline.enabled = true;
        }

        if (isOver)
        {
            if (manageVisibility)
            {
                if (rendererVisible) renderer.enabled = true;
                if (!outlineVisibleIdle) outline.enabled = true;
            }
            outline.SetColor(outlineColorHover);
            if (callbackOnHoverStart != null) callbackOnHoverStart.Invoke();
        }
        else
        {
            outline.SetColor(outlineColorIdle);
            if (manageVisibility)
            {
                // Ending a hover always hides the renderer, whatever rendererVisible says.
                renderer.enabled = false;
                if (!outlineVisibleIdle) outline.enabled = false;
            }
            if (callbackOnHoverEnd != null) callbackOnHoverEnd.Invoke();
        }
    }
}
