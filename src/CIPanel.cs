/*
 * Animates a UIPanel's position and alpha between main, hover, press and disabled states. It
 * follows the same two-step blend as the widget element. Update computes and caches blended values
 * from hover and press weights. UpdateAvailability blends from the disabled values toward that
 * cache. Setup captures the starting alpha and position.
 */
using UnityEngine;
using System;

[Serializable]
public class CIPanel
{
    public UIPanel panel;
    
    public bool positionDynamic = false;
    public bool alphaDynamic = false;
    
    public Vector2 positionMain = Vector2.zero;
    public Vector2 positionHover = Vector2.zero;
    public Vector2 positionPress = Vector2.zero;
    public Vector2 positionDisabled = Vector2.zero;
     
    public float alphaHover = 1f;
    public float alphaPress = 1f;
    public float alphaDisabled = 1f;

    [NonSerialized] public float alphaMainCached;
        
    /// <summary>
    /// In edit mode the getter reads and the setter writes the panel directly. At runtime only the
    /// cache changes, and it reaches the panel through Update when alphaDynamic is set.
    /// </summary>
    public float alphaMain
    {
        get 
        {
            if (!Application.isPlaying && panel != null)
                return panel.alpha;
            else
                return alphaMainCached; 
        }
        set 
        { 
            alphaMainCached = value;
            if (!Application.isPlaying && panel != null)
                panel.alpha = value;
        }
    }
    
    private Vector3 positionLast = Vector3.zero;
    private float alphaLast = 0f;

    public void Setup()
    {
        if (panel == null)
            return;
            
        alphaMainCached = panel.alpha;

        positionLast = panel.transform.localPosition;
        alphaLast = panel.alpha;
    }
    
    public void Update(float hover, float press = 0f, bool apply = true)
    {
        if (!Application.isPlaying || panel == null)
            return;
        
        if (positionDynamic)
        {
            positionLast = Vector2.Lerp(Vector2.Lerp(positionMain, positionHover, hover), positionPress, press);
            if (apply)
                panel.transform.localPosition = positionLast;
        }
        
        if (alphaDynamic)
        {
            // Example: main 1, hover 0.5, press 1, with hover weight 1 and press weight 0, gives
            // 0.5.
            alphaLast = Mathf.Lerp(Mathf.Lerp(alphaMainCached, alphaHover, hover), alphaPress, press);
            if (apply)
                panel.alpha = alphaLast;
        }
    }

    public void UpdateAvailability(float available)
    {
        if (!Application.isPlaying || panel == null)
            return;

        if (positionDynamic)
            panel.transform.localPosition = Vector2.Lerp(positionDisabled, positionLast, available);
        
        // Example: alphaDisabled 0, alphaLast 0.5 and available 0.5 give panel alpha 0.25.
        if (alphaDynamic)
            panel.alpha = Mathf.Lerp(alphaDisabled, alphaLast, available);
    }
    
    private void RefreshScene()
    {
    }
}
