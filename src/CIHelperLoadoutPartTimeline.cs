using System;
using UnityEngine;

/// <summary>
/// Draws action bars across a fixed 5-second window, one bar per cycle.
/// </summary>
public class CIHelperLoadoutPartTimeline : MonoBehaviour
{
    public UIWidget widget;
    public UILabel labelLeftHint;
    public UILabel labelLeftValue;
    public UILabel labelRightHint;
    public UILabel labelRightValue;
    public int frameWidth = 172;
    public int actionHeight = 16;
    public int actionSizeStep = 4; // rounding to multiples of this number
    public string spriteName = "rect_fill";
    public float actionDuration = 2f;
    public float actionOptimalInterval = 3f;
    public Color actionColor = UtilityColor.WithAlpha(Color.white, 1f);
    public UISpriteCollection spriteCollection;
    public UIBasicSprite.Flip spriteFlip;
    private const string onValueChanged = "Redraw";

    public void Redraw()
    {
        actionDuration = Mathf.Clamp(actionDuration, 0.25f, 5f);
        // The interval used has the duration added, so it always runs from the end of one action
        // to the start of the next. The duration is clamped and written back; the interval is
        // computed locally, so repeated calls give the same result.
        float interval = Mathf.Clamp(actionOptimalInterval + actionDuration, actionDuration, 10f);

        spriteCollection.Clear();
        // With the defaults, the interval becomes 5 and there is 1 cycle; a 0.25 duration with a 0
        // interval gives 20 cycles.
        int cycles = Mathf.CeilToInt(5f / interval);
        for (int i = 0; i < cycles; i++)
        {
            // Placed based on time
            float fractionStarting = Mathf.Clamp01((i * interval) / 5f);
            int xPos = Mathf.RoundToInt(fractionStarting * frameWidth);

            // Sized based on time
            float fractionSize = Mathf.Clamp01(actionDuration / 5f);
            float sizeFloat = frameWidth * fractionSize;
            // Width is rounded to the step, e.g. 172 * 2 / 5 = 68.8, which rounds to 68.
            int sizeRounded = Mathf.RoundToInt(sizeFloat / actionSizeStep) * actionSizeStep;

            spriteCollection.AddSprite(i, spriteName, new Vector2(xPos, 0f), sizeRounded, actionHeight, actionColor, new Vector2(0f, 0.5f), 0f, UIBasicSprite.Type.Tiled, spriteFlip, 1f, UIBasicSprite.FillDirection.Horizontal, false, true);
        }
    }
}
