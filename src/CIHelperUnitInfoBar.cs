/*
 * Draws a two-segment unit bar, integrity followed by barrier on one shared scale, with a number
 * label for each, and lays evenly spaced tick sprites over it. Refresh runs on enable, in the
 * editor too, and clamps the value fields in place before passing them to the bars and labels. The
 * tick layout goes both into the sprite collection and into the control's sprite list.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CIHelperUnitInfoBar : MonoBehaviour
{
    /// <summary>
    /// One tick section per this many units of combined limit; for example, a limit of 100 with
    /// threshold 10 gives 10 sections.
    /// </summary>
    public int threshold = 10;
    public int spriteWidthStandard = 2;
    public int spriteWidthNarrow = 1;
    public int sectionWidthNarrowThreshold = 3;

    public string spriteName = "rect_fill";
    public UISpriteCollection sc;
    public UISpriteCollectionControl scc;
    public CIButton button;

    public CIBar barIntegrity;
    public CIBar barBarrier;

    public float valueIntegrity;
    public float valueBarrier;
    public float limitIntegrity;
    public float limitBarrier;

    public UILabel labelIntegrity;
    public UILabel labelBarrier;

    public bool vertical;
    public Color colorEven;
    public Color colorOdd;

    public void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        // Both bars share this combined scale. The barrier bar's value is integrity plus barrier,
        // so it shows as the part beyond integrity.
        float limit = limitIntegrity + limitBarrier;
        valueIntegrity = Mathf.Clamp(valueIntegrity, 0f, limitIntegrity);
        valueBarrier = Mathf.Clamp(valueBarrier, 0f, limitBarrier);

        // Rounding up keeps any positive fraction visible: an integrity of 0.2 shows as 1 and
        // counts as available.
        int integrity = Mathf.CeilToInt(valueIntegrity);
        int barrier = Mathf.CeilToInt(valueBarrier);
        bool integrityAvailable = integrity > 0;

        if (barIntegrity != null)
        {
            barIntegrity.valueLimit = limit;
            barIntegrity.valueRaw = valueIntegrity;
            
            if (barIntegrity.available != integrityAvailable)
                barIntegrity.available = integrityAvailable;
        }

        if (barBarrier != null)
        {
            barBarrier.valueLimit = limit;
            barBarrier.valueRaw = valueIntegrity + valueBarrier;
        }

        if (labelIntegrity != null)
        {
            labelIntegrity.text = integrity.ToString();
            if (labelIntegrity.enabled != integrityAvailable)
                labelIntegrity.enabled = integrityAvailable;
        }

        if (labelBarrier != null)
        {
            labelBarrier.text = barrier.ToString();
            // The barrier label shows only when both integrity and barrier round up above zero.
            if (labelBarrier.enabled != (integrityAvailable && barrier > 0))
                labelBarrier.enabled = integrityAvailable && barrier > 0;
        }
        
        // Ticks need both the collection and its control; without either, only the bars and labels
        // are updated.
        if (sc == null || scc == null)
            return;

        sc.Clear();
        scc.sprites.Clear();

        int sectionLength = vertical ? sc.height : sc.width;
        int sectionWidth = vertical ? sc.width : sc.height;

        int axisCenter = Mathf.RoundToInt(sectionWidth * 0.5f);
        
        int entryCount = Mathf.RoundToInt((float)limit / threshold);
        entryCount = Mathf.Max(1, entryCount);

        // Example: length 200 with 10 entries gives spacing 20, standard width 2, spriteCount
        // round(202/20) = 10 and offsetStart 0. The loop starts at 1, so nine ticks sit at 20
        // through 180 and none at the ends. Spacing is at least 2, and at 3 or less the narrow
        // width is used.
        int spacingFinal = Mathf.RoundToInt((float)sectionLength / entryCount);
        spacingFinal = Mathf.Max(2, spacingFinal);
        int spriteWidth = spacingFinal <= sectionWidthNarrowThreshold ? spriteWidthNarrow : spriteWidthStandard;
        int spriteCount = Mathf.RoundToInt((float)(sectionLength + spriteWidth) / spacingFinal);
        int offsetStart = Mathf.RoundToInt((sectionLength - spriteCount * spacingFinal) * 0.5f);

        Vector2 pivot = new Vector2(0.5f, 0.5f);

        for (int i = 1, _size = spriteCount; i < _size; ++i)
        {
            // Tick colors alternate by the parity of the index.
            Color32 color = (i % 2) == 0 ? colorEven : colorOdd;
            int offset = i * spacingFinal + offsetStart;
            Vector2 pos = vertical ? new Vector2(axisCenter, offset) : new Vector2(offset, axisCenter);
            int width = vertical ? sectionWidth : spriteWidth;
            int height = vertical ? spriteWidth : sectionWidth;
            sc.AddSprite(i, spriteName, pos, width, height, color, pivot);

            scc.sprites.Add(new UISpriteCollectionControl.SpriteData()
            {
                spriteName = spriteName,
                pos = pos,
                width = width,
                height = height,
                color = color,
                pivot = pivot,
            });
        }
    }
}
