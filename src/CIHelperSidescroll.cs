/*
 * Turns hovering over four edge areas into static scroll inputs from 0 to 1. Awake registers the
 * one instance and hides it. SetActive and Toggle set the shared active flag, show or hide that
 * instance, and zero the inputs when turned off. While active, Update sets each input from how far
 * the pointer reaches into its edge area, and sets it to zero when that area is not hovered.
 */
using UnityEngine;

public class CIHelperSidescroll : MonoBehaviour
{
    public static CIHelperSidescroll ins;

    public CIHoverable hoverableLeft;
    public CIHoverable hoverableRight;
    public CIHoverable hoverableTop;
    public CIHoverable hoverableBottom;

    public static bool active;
    public static float inputLeft;
    public static float inputRight;
    public static float inputTop;
    public static float inputBottom;

    private void Awake()
    {
        ins = this;

        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!active)
        {
            inputLeft = 0f;
            inputRight = 0f;
            inputTop = 0f;
            inputBottom = 0f;

            return;
        }

        if (hoverableLeft.isHoveredOver)
        {
            // The input grows toward the outer edge: in a left area 100 units wide, a pointer 25
            // units from its left corner gives 1 - 0.25 = 0.75.
            inputLeft = 1f - Mathf.Clamp01((hoverableLeft.positionInUI.x - hoverableLeft.cornerBottomLeft.x) / hoverableLeft.widget.width);
        }
        else
        {
            inputLeft = 0f;   
        }

        if (hoverableRight.isHoveredOver)
        {
            inputRight = 1f - Mathf.Clamp01((hoverableRight.cornerTopRight.x - hoverableRight.positionInUI.x) / hoverableRight.widget.width);
        }
        else
        {
            inputRight = 0f;
        }

        if (hoverableTop.isHoveredOver)
        {
            // Top and bottom inputs use the height in the same way, measured from the top or the
            // bottom corner.
            inputTop = 1f - Mathf.Clamp01((hoverableTop.cornerTopRight.y - hoverableTop.positionInUI.y) / hoverableTop.widget.height);
        }
        else
        {
            inputTop = 0f;
        }

        if (hoverableBottom.isHoveredOver)
        {
            inputBottom = 1f - Mathf.Clamp01((hoverableBottom.positionInUI.y - hoverableBottom.cornerBottomLeft.y) / hoverableBottom.widget.height);
        }
        else
        {
            inputBottom = 0f;   
        }
    }

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    public static void SetActive(bool value)
    {
        active = value;
        if (ins != null)
        {
            ins.gameObject.SetActive(active);
        }

        if (!active)
        {
            inputLeft = 0f;
            inputRight = 0f;
            inputTop = 0f;
            inputBottom = 0f;
        }
    }

    public static void Toggle()
    {
        active = !active;
        SetActive(active);
    }
}
