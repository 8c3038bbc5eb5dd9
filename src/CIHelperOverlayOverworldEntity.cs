/*
 * Drives one overworld entity's overlay by easing four blend factors (opacity, hover, label, zoom)
 * from their public target fields toward the displayed "Last" values, then pushing those values
 * onto NGUI widgets. Other code sets the targets and the hovered, full and short text fields;
 * AnimateValuesFromTargets advances one step per call and calls AnimateWidgetsFromValues only when
 * a value or the label text changed. Each animated element's alpha and position are blended over
 * zoom, then over hover. When opacity is roughly zero the whole GameObject is deactivated, and it
 * is reactivated as soon as opacity rises again.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
public class CIHelperOverlayOverworldEntity : MonoBehaviour
{
    public UIPanel panel;

    public CIWorldAnchor anchor;
    public CIButton button;
    /// <summary>
    /// Each element's widget gets an alpha and a local position blended from four corner values by
    /// zoomFactorLast and hoverFactorLast.
    /// </summary>
    public List<OverlayElement> elementsAnimated;
    public UILabel labelMain;
    /// <summary>
    /// Endpoints lerped by labelFactorLast: 0 places the label at labelPosHidden, 1 at
    /// labelPosActive.
    /// </summary>
    public Vector2 labelPosHidden;
    public Vector2 labelPosActive;

    public UISprite spriteIcon;
    public UISprite spriteAIState;
    public UISprite spriteTopStatus;

    public UISprite spriteFillForeground;
    public UISprite spriteFillBackground;
    /// <summary>
    /// The fill foreground moves between these two points on the same label factor, so it shifts
    /// together with the label.
    /// </summary>
    public Vector2 spriteFillPosTextHidden;
    public Vector2 spriteFillPosTextActive;

    public List<UISprite> spritesFactionColored;

    /// <summary>
    /// Cached runtime state that is not saved with the prefab; within this class only hoveredLast,
    /// textFullLast, textShortLast and textTypeAppliedLast are read.
    /// </summary>
    [NonSerialized] public bool forcedDisplayLast;
    [NonSerialized] public bool zoomedFarLast;
    [NonSerialized] public float distanceBasedMultiplierLast;
    [NonSerialized] public bool selectedLast;
    [NonSerialized] public bool hoveredLast;
    [NonSerialized] public bool recognizedLast;
    [NonSerialized] public string entityNameLast;
    [NonSerialized] public string factionLast;
    [NonSerialized] public string difficultySuffixLast;
    [NonSerialized] public string textFullLast;
    [NonSerialized] public string textShortLast;
    /// <summary>
    /// -1 matches neither text type (0 or 1), so the first AnimateValuesFromTargets call always
    /// writes the label text.
    /// </summary>
    [NonSerialized] public int  textTypeAppliedLast =  -1;

    [NonSerialized] public float opacityFactorTarget;
    [NonSerialized] public float hoverFactorTarget;
    [NonSerialized] public float labelFactorTarget;
    [NonSerialized] public float zoomFactorTarget;

    /// <summary>
    /// Starting at 1 means every zoom lerp begins at its "Far" end, because Lerp(close, far, 1)
    /// returns far.
    /// </summary>
    public float zoomFactorLast = 1;

    private bool testAnimation = false;

    private void ForceRefresh()
    {
    }
    private void TestWidgetAnimation()
    {
        if (testAnimation)
        {
            AnimateWidgetsFromValues();
        }
    }

    /// <summary>
    /// Displayed values; opacity defaults to 0, so the panel stays invisible until
    /// opacityFactorTarget is raised and eased in.
    /// </summary>
    public float opacityFactorLast;
    public float hoverFactorLast;
    public float labelFactorLast;

    public void AnimateValuesFromTargets()
    {
        // Tracks whether anything moved, so widgets are not rewritten on calls where every value
        // already equals its target.
        bool valuesChanged = false;
        if (opacityFactorLast != opacityFactorTarget)
        {
            opacityFactorLast = UtilityEasing.SmoothOverTime(opacityFactorLast, opacityFactorTarget, 0.1f, 0.01f);
            valuesChanged = true;
        }
        if (hoverFactorLast != hoverFactorTarget)
        {
            hoverFactorLast = UtilityEasing.SmoothOverTime(hoverFactorLast, hoverFactorTarget, 0.1f, 0.01f);
            valuesChanged = true;
        }
        if (labelFactorLast != labelFactorTarget)
        {
            labelFactorLast = UtilityEasing.SmoothOverTime(labelFactorLast, labelFactorTarget, 0.1f, 0.01f);
            valuesChanged = true;
        }
        if (zoomFactorLast != zoomFactorTarget)
        {
            zoomFactorLast = UtilityEasing.SmoothOverTime(zoomFactorLast, zoomFactorTarget, 0.1f, 0.01f);
            valuesChanged = true;
        }

        // Type 1 shows the full text while hovered and type 0 shows the short text; the label is
        // only reassigned when the type flips.
        int textTypeCurrent = hoveredLast ? 1 : 0;
        if (textTypeAppliedLast != textTypeCurrent)
        {
            textTypeAppliedLast = textTypeCurrent;
            labelMain.text = hoveredLast ? textFullLast : textShortLast;
            valuesChanged = true;
        }

        if (valuesChanged)
        {
            AnimateWidgetsFromValues();
        }
    }

    public void AnimateWidgetsFromValues()
    {
        // Panel alpha is written before the visibility check, so it also reaches the near-zero
        // value just before deactivation.
        panel.alpha = opacityFactorLast;

        // A roughly-zero opacity counts as invisible even if easing has not landed exactly on 0.
        if (!UtilityMath.RoughlyEqual(opacityFactorLast, 0))
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            labelMain.alpha = labelFactorLast;
            labelMain.transform.localPosition = Vector2.Lerp(labelPosHidden, labelPosActive, labelFactorLast);

            spriteFillForeground.transform.localPosition = Vector2.Lerp(spriteFillPosTextHidden, spriteFillPosTextActive, labelFactorLast);
            foreach (OverlayElement overlayElement in elementsAnimated)
            {
                if (overlayElement.alphaAnimated)
                {
                    // Example: idle close 1 and idle far 0.5 at zoom 0.5 give 0.75; hover alphas
                    // of 1 and 1 give 1; hoverFactorLast 0.2 then yields 0.75 + 0.2 × 0.25 = 0.8.
                    float alphaForHovered = Mathf.Lerp(overlayElement.alphaHoverClose, overlayElement.alphaHoverFar, zoomFactorLast);
                    float alphaForIdle = Mathf.Lerp(overlayElement.alphaIdleClose, overlayElement.alphaIdleFar, zoomFactorLast);
                    overlayElement.widget.alpha = Mathf.Lerp(alphaForIdle, alphaForHovered, hoverFactorLast);
                }
                if (overlayElement.posAnimated)
                {
                    // Same two-stage blend as alpha: first the zoom factor chooses between close
                    // and far, then the hover factor blends idle toward hovered.
                    Vector2 posForHovered = Vector2.Lerp(overlayElement.posHoverClose, overlayElement.posHoverFar, zoomFactorLast);
                    Vector2 posForIdle = Vector2.Lerp(overlayElement.posIdleClose, overlayElement.posIdleFar, zoomFactorLast);
                    overlayElement.widget.transform.localPosition = Vector2.Lerp(posForIdle, posForHovered, hoverFactorLast);
                }
            }
        }
        else
        { //Set to inactive if not at all visible
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Serializable so each element's widget and four corner values can be set in the inspector;
    /// position and alpha can each be switched off separately.
    /// </summary>
    [Serializable]
    public class OverlayElement
    {
        public UIWidget widget;
        public Vector2 posIdleFar;
        public Vector2 posIdleClose;
        public Vector2 posHoverFar;
        public Vector2 posHoverClose;
        public bool posAnimated = true;
        public bool alphaAnimated = true;
        public float alphaIdleFar = 1;
        public float alphaIdleClose = 1;
        public float alphaHoverFar = 1;
        public float alphaHoverClose = 1;

        /// <summary>
        /// Captures the widget's current local position as the idle-far corner and does nothing
        /// when no widget is assigned; the three helpers below do the same for their own corners.
        /// </summary>
        private void SetPosIdleFar()
        {
            if (widget != null)
            {
                posIdleFar = widget.transform.localPosition;
            }
        }
        private void SetPosIdleClose()
        {
            if (widget != null)
            {
                posIdleClose = widget.transform.localPosition;
            }
        }
        private void SetPosHoverFar()
        {
            if (widget != null)
            {
                posHoverFar = widget.transform.localPosition;
            }
        }
        private void SetPosHoverClose()
        {
            if (widget != null)
            {
                posHoverClose = widget.transform.localPosition;
            }
        }
    }
}
