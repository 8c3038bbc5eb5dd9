/*
 * Lays the same evenly spaced tick overlay over a single bar, sized from that bar's limit and
 * drawn only into the sprite collection. It runs on enable, in the editor too. Both bar and sc
 * must be assigned, since Refresh reads them without null checks.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CIHelperUnitInfoBarSingle : MonoBehaviour
{
    public int threshold = 10;
    public int spriteWidthStandard = 2;
    public int spriteWidthNarrow = 1;
    public int sectionWidthNarrowThreshold = 3;

    public string spriteName = "rect_fill";
    public UISpriteCollection sc;
    public CIBar bar;

    public bool vertical;
    public Color colorEven;
    public Color colorOdd;

    public void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        float limit = bar.valueLimit;
        float value = bar.valueRaw;

        sc.Clear();

        int sectionLength = vertical ? sc.height : sc.width;
        int sectionWidth = vertical ? sc.width : sc.height;

        int axisCenter = Mathf.RoundToInt(sectionWidth * 0.5f);
        
        // Example: limit 50 with threshold 10 gives 5 entries. A length of 100 then gives spacing
        // 20, spriteCount round(102/20) = 5 and offsetStart 0, so ticks sit at 20, 40, 60 and 80.
        int entryCount = Mathf.RoundToInt((float)limit / threshold);
        entryCount = Mathf.Max(1, entryCount);

        int spacingFinal = Mathf.RoundToInt((float)sectionLength / entryCount);
        spacingFinal = Mathf.Max(2, spacingFinal);
        int spriteWidth = spacingFinal <= sectionWidthNarrowThreshold ? spriteWidthNarrow : spriteWidthStandard;
        int spriteCount = Mathf.RoundToInt((float)(sectionLength + spriteWidth) / spacingFinal);
        int offsetStart = Mathf.RoundToInt((sectionLength - spriteCount * spacingFinal) * 0.5f);

        Vector2 pivot = new Vector2(0.5f, 0.5f);

        for (int i = 1, _size = spriteCount; i < _size; ++i)
        {
            Color32 color = (i % 2) == 0 ? colorEven : colorOdd;
            int offset = i * spacingFinal + offsetStart;
            Vector2 pos = vertical ? new Vector2(axisCenter, offset) : new Vector2(offset, axisCenter);
            int width = vertical ? sectionWidth : spriteWidth;
            int height = vertical ? spriteWidth : sectionWidth;
            sc.AddSprite(i, spriteName, pos, width, height, color, pivot);
        }
    }
}
