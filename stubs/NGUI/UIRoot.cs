// Stand-in for NGUI's UIRoot: the UI's virtual height and pixel scale, worked out from its settings and the screen.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

    public Scaling scalingStyle = Scaling.Constrained;
    public int manualWidth = 1280;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
    public bool fitWidth;

    /// <summary>
    /// The height the UI is laid out for: the manual height when constrained (or the height that
    /// fits the manual width, if fitting width on a narrower screen), else the screen height kept
    /// between the minimum and maximum.
    /// </summary>
    public int activeHeight
    {
        get
        {
            if (scalingStyle == Scaling.Flexible)
            {
                int h = Screen.height;
                return Mathf.Clamp(h, minimumHeight, Mathf.Max(minimumHeight, maximumHeight));
            }
            if (fitWidth && Screen.height > 0)
            {
                float screenAspect = (float)Screen.width / Screen.height;
                float manualAspect = (float)manualWidth / manualHeight;
                if (screenAspect < manualAspect)
                    return Mathf.RoundToInt(manualWidth / screenAspect);
            }
            return manualHeight;
        }
    }

    /// <summary>UI units per screen pixel for a screen of the given height.</summary>
    public float GetPixelSizeAdjustment(int height)
    {
        height = Mathf.Max(2, height);
        return (float)activeHeight / height;
    }

    public float pixelSizeAdjustment => GetPixelSizeAdjustment(Screen.height);
}
