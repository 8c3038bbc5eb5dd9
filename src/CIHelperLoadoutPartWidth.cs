/*
 * Clamps lines to 1–16 and sizes the lines sprite at 4 per line with the arrow 10 taller: 6 lines
 * give 24 and 34.
 */
using UnityEngine;

public class CIHelperLoadoutPartWidth : MonoBehaviour
{
    private const string onValueChanged = "Redraw";

    public int lines = 6;
    public UIBasicSprite spriteLines;
    public UIBasicSprite spriteArrow;

    public void Redraw()
    {
        lines = Mathf.Clamp(lines, 1, 16);

        spriteLines.height = lines * 4;
        spriteArrow.height = (lines * 4) + 10;
    }
}
