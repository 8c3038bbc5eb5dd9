/*
 * Draws evenly spaced divider sprites across a sprite collection's width, one for each
 * threshold-sized step of value, in two alternating colours. It also runs in the editor and
 * redraws whenever it is enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CIHelperGradationTest : MonoBehaviour
{
    public UISpriteCollection sc;
    public int value = 400;
    public int threshold = 10;
    public int spriteWidthStandard = 2;
    public int spriteWidthNarrow = 1;
    public int sectionWidthNarrowThreshold = 3;
    public string spriteName = "rect_fill";
    public Color colorEven;
    public Color colorOdd;

    public void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        if (sc == null) return;

        sc.Clear();
        int heightSprite = sc.height;
        int heightSpriteHalf = Mathf.RoundToInt(sc.height * 0.5f);

        // For example, value 400, threshold 10 and width 200 give 40 sections of width 5. That is
        // above the narrow threshold of 3, so the dividers are 2 wide.
        int sectionCount = Mathf.RoundToInt((float)value / (float)threshold);
        sectionCount = Mathf.Max(1, sectionCount);

        int sectionWidth = Mathf.RoundToInt((float)sc.width / (float)sectionCount);
        sectionWidth = Mathf.Max(2, sectionWidth);
        int spriteDivider = sectionWidth <= sectionWidthNarrowThreshold ? spriteWidthNarrow : spriteWidthStandard;

        // Continuing the example, round(202 / 5) gives 40 sections to draw with no remainder. The
        // loop then places 39 dividers at x = 5, 10 ... 195; starting at 1 leaves the left edge
        // without one.
        int sectionsToDraw = Mathf.RoundToInt((sc.width + spriteDivider) / (float)sectionWidth);
        int pixelsToDistribute = sc.width - (sectionsToDraw * sectionWidth);
        int pixelsToDistributeShift = Mathf.RoundToInt(pixelsToDistribute * 0.5f);

        Debug.Log($"Refresh | Value: {value} | Sections: {sectionCount} | Section width: {sectionWidth} | Sections to draw: {sectionsToDraw} | Remainder: {pixelsToDistribute} | Remainder shift: {pixelsToDistributeShift}");

        for (int i = 1; i < sectionsToDraw; i++)
        {
            bool iEven = (i % 2) == 0;
            sc.AddSprite(i, spriteName, new Vector2(i * sectionWidth + pixelsToDistributeShift, heightSpriteHalf), spriteDivider, heightSprite, iEven ? colorEven : colorOdd);
        }
    }
}
