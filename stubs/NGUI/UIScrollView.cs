// Stand-in for NGUI's UIScrollView: keeps its scroll bars and movement, keeps the content inside the clipped panel and sets the bars from it; reads no dragging.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    public Movement movement = Movement.Horizontal;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;

    private UIPanel mPanel;

    public UIPanel panel => mPanel != null ? mPanel : (mPanel = GetComponent<UIPanel>());

    public bool canMoveHorizontally => movement == Movement.Horizontal || movement == Movement.Unrestricted;
    public bool canMoveVertically => movement == Movement.Vertical || movement == Movement.Unrestricted;

    /// <summary>The rectangle (min, max) the content widgets cover, in the panel's space.</summary>
    public Bounds bounds
    {
        get
        {
            UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
            bool any = false;
            var b = new Bounds(Vector3.zero, Vector3.zero);
            for (int i = 0; i < widgets.Length; i++)
            {
                if (!widgets[i].enabled)
                    continue;
                Vector3[] corners = widgets[i].worldCorners;
                for (int c = 0; c < 4; c++)
                {
                    Vector3 p = transform.InverseTransformPoint(corners[c]);
                    if (!any)
                    {
                        b = new Bounds(p, Vector3.zero);
                        any = true;
                    }
                    else
                    {
                        b.Encapsulate(p);
                    }
                }
            }
            return b;
        }
    }

    /// <summary>
    /// Moves the content back inside the clipped area if it has left it, along the axes allowed.
    /// Returns whether it moved. There is no spring here, so the move is always instant.
    /// </summary>
    public bool RestrictWithinBounds(bool instant, bool horizontal = true, bool vertical = true)
    {
        UIPanel p = panel;
        if (p == null)
            return false;
        Bounds b = bounds;
        Vector4 clip = p.finalClipRegion;
        Vector2 half = new Vector2(clip.z * 0.5f, clip.w * 0.5f);
        if (p.clipping == UIDrawCall.Clipping.SoftClip)
            half -= p.clipSoftness;
        Vector3 offset = new Vector3(
            Constrain(b.min.x, b.max.x, clip.x - half.x, clip.x + half.x),
            Constrain(b.min.y, b.max.y, clip.y - half.y, clip.y + half.y));
        if (!horizontal || !canMoveHorizontally) offset.x = 0f;
        if (!vertical || !canMoveVertically) offset.y = 0f;
        if (offset.sqrMagnitude <= 0.1f)
            return false;
        MoveRelative(offset);
        return true;
    }

    /// <summary>Moves the content: the panel's object moves and its clip window moves back, so the window stays put.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null)
            p.clipOffset -= new Vector2(relative.x, relative.y);
    }

    public void UpdateScrollbars()
    {
        UpdateScrollbars(true);
    }

    /// <summary>Sets each bar's value to where the window sits over the content, and its size to the share shown.</summary>
    public void UpdateScrollbars(bool recalculateBounds)
    {
        UIPanel p = panel;
        if (p == null)
            return;
        Bounds b = bounds;
        Vector4 clip = p.finalClipRegion;
        if (horizontalScrollBar != null)
            SetBar(horizontalScrollBar, b.min.x, b.max.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f, false);
        if (verticalScrollBar != null)
            SetBar(verticalScrollBar, b.min.y, b.max.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f, true);
    }

    /// <summary>Moves the content to where the scroll bars say, the inverse of UpdateScrollbars.</summary>
    public void UpdatePosition()
    {
        UIPanel p = panel;
        if (p == null)
            return;
        Bounds b = bounds;
        Vector4 clip = p.finalClipRegion;
        Vector3 move = Vector3.zero;
        if (horizontalScrollBar != null && canMoveHorizontally)
        {
            float span = b.size.x - clip.z;
            if (span > 0f)
                move.x = (clip.x - clip.z * 0.5f) - (b.min.x + span * horizontalScrollBar.value);
        }
        if (verticalScrollBar != null && canMoveVertically)
        {
            float span = b.size.y - clip.w;
            if (span > 0f)
                move.y = (clip.y + clip.w * 0.5f) - (b.max.y - span * verticalScrollBar.value);
        }
        if (move != Vector3.zero)
            MoveRelative(move);
    }

    private static void SetBar(UIProgressBar bar, float contentMin, float contentMax, float viewMin, float viewMax, bool fromTop)
    {
        float contentSize = contentMax - contentMin;
        float viewSize = viewMax - viewMin;
        float hidden = contentSize - viewSize;
        float value = hidden > 0f ? (fromTop ? (contentMax - viewMax) : (viewMin - contentMin)) / hidden : 0f;
        if (bar is UIScrollBar scrollBar)
            scrollBar.barSize = contentSize > 0f ? Mathf.Clamp01(viewSize / contentSize) : 1f;
        bar.value = Mathf.Clamp01(value);
    }

    /// <summary>How far content spanning min..max must move to sit inside viewMin..viewMax (content larger than the view keeps its start edge in).</summary>
    private static float Constrain(float min, float max, float viewMin, float viewMax)
    {
        float size = max - min;
        float view = viewMax - viewMin;
        if (size > view)
        {
            if (min > viewMin) return viewMin - min;
            if (max < viewMax) return viewMax - max;
            return 0f;
        }
        if (min < viewMin) return viewMin - min;
        if (max > viewMax) return viewMax - max;
        return 0f;
    }
}
