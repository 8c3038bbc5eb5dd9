// Stand-in for NGUI's bitmap font asset (INGUIFont, NGUIFont): keeps its size and settings; renders no glyphs.
using UnityEngine;

public interface INGUIFont
{
    int defaultSize { get; set; }
    void MarkAsChanged();
}

public class NGUIFont : ScriptableObject, INGUIFont
{
    [SerializeField] private int mDefaultSize = 16;
    [SerializeField] private Font mDynamicFont;

    public int defaultSize
    {
        get => mDefaultSize;
        set => mDefaultSize = value;
    }

    public Font dynamicFont
    {
        get => mDynamicFont;
        set => mDynamicFont = value;
    }

    /// <summary>Tells every label that uses this font that it changed.</summary>
    public void MarkAsChanged()
    {
        UILabel[] labels = FindObjectsOfType<UILabel>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            if ((object)labels[i].font == this)
                labels[i].MarkAsChanged();
        }
    }
}
