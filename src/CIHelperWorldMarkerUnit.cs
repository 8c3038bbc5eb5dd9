/*
 * Holds references to the renderers, lights and shapes that make up one unit's world marker, and
 * maps a direction name to its renderer.
 */
using Shapes;
using System.Collections.Generic;
using UnityEngine;
using Knife.DeferredDecals;
using PhantomBrigade;

public class CIHelperWorldMarkerUnit : MonoBehaviour
{
    public Transform anchor;

    public List<MeshRenderer> directionRenderers;
    public MeshRenderer centerRenderer; 
    public MeshRenderer targetPaintedRenderer;
    public Light targetPaintedLight;

    public UL_FastLight accentLight;
    public MeshRenderer accentGlowRenderer;
    public CIHelperWorldMarkerRange rangeHelper;

    /// <summary>
    /// Three lock slots that start as invalidID.
    /// </summary>
    public List<int> targetLockSources = new List<int> { IDUtility.invalidID, IDUtility.invalidID, IDUtility.invalidID };
    public List<MeshRenderer> targetLockRenderers;

    public bool friendly;

    public MeshRenderer front;
    public MeshRenderer back;
    public MeshRenderer left;
    public MeshRenderer right;

    public GameObject landingHolder;
    public Line landingLinePrimary;
    public Decal landingDecal;
    public Disc landingDisc;
    public List<Line> landingLinesSecondary;

    public float alphaLast = -1f;

    /// <summary>
    /// Maps "back", "front", "left" and "right" to indexes 0 to 3 of directionRenderers; any other
    /// key, or an index outside the list, returns null. For example, "left" gives index 2, so with
    /// only two renderers assigned the method returns null.
    /// </summary>
    public MeshRenderer GetDirectionRenderer(string key)
    {
        if (directionRenderers == null) return null;

        int index = -1;
        switch (key)
        {
            case "back": index = 0; break;
            case "front": index = 1; break;
            case "left": index = 2; break;
            case "right": index = 3; break;
        }

        if (!UtilityMath.IsValidIndex(index, directionRenderers)) return null;
        return directionRenderers[index];
    }
}
