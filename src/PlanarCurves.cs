/*
 * Turns a horizontal position into a height using four edge curves. North and south curves are
 * read along x, east and west curves along z, and each pair is blended across the other axis.
 * SamplePoint computes the value, and the two point helpers either add it to y or replace y with
 * it.
 */
using UnityEngine;

[System.Serializable]
public class PlanarCurves{
    public AnimationCurve northernCurve;
    public AnimationCurve southernCurve;
    public AnimationCurve easternCurve;
    public AnimationCurve westernCurve;
    public float groundHeight;
    public Bounds boundsCurve;
    public Bounds boundsLevel;

    public Vector3 OffsetPointDepthByCurves(Vector3 sourcePoint) {
        float offset = SamplePoint(sourcePoint);
        
        return new Vector3(sourcePoint.x, sourcePoint.y + offset, sourcePoint.z);
    }
    
    public Vector3 SetPointDepth(Vector3 sourcePoint) {
        float depth = SamplePoint(sourcePoint);
        
        return new Vector3(sourcePoint.x, depth, sourcePoint.z);
    }

    /// <summary>
    /// InverseLerp clamps to 0..1, so points outside either bounds take edge values, and it returns
    /// 0 when a bounds axis has zero size.
    /// </summary>
    public float SamplePoint(Vector3 sourcePoint, bool log = false) {    
        float interpolantEW = GetEastWestInterpolant(sourcePoint.x);
        float interpolantNS = GetNorthSouthInterpolant(sourcePoint.z);

        float interpolantEW2 = Mathf.InverseLerp(boundsLevel.min.x, boundsLevel.max.x, sourcePoint.x);
        float interpolantNS2 = Mathf.InverseLerp(boundsLevel.min.z, boundsLevel.max.z, sourcePoint.z);
        
        float curveNorthValue = northernCurve.Evaluate(interpolantEW);
        float curveSouthValue = southernCurve.Evaluate(interpolantEW);
        float interpolantEWCurveCombined = Mathf.Lerp(curveSouthValue, curveNorthValue, interpolantNS2);
        
        
        float curveEastValue = easternCurve.Evaluate(interpolantNS);
        float curveWestValue = westernCurve.Evaluate(interpolantNS);
        float interpolantNSCurveCombined = Mathf.Lerp(curveWestValue, curveEastValue, interpolantEW2);

        
        // Averages the two blended values and scales by the curve bounds top, e.g. values 1 and
        // 0.5 with max.y 4 give 3 - 1.5 = 1.5, plus groundHeight.
        float offset = ((interpolantEWCurveCombined + interpolantNSCurveCombined) * boundsCurve.max.y) * 0.5f - 1.5f + groundHeight;

        if(log)
            Debug.Log($"EW-OI / NS-OI: {interpolantEW:F2} / {interpolantNS:F2} | EW-II / NS-II: {interpolantEW2:F2} / {interpolantNS2:F2}");

        return offset;
    }

    /// <summary>
    /// Eases from start at val 0 to end at val 1 along a half cosine.
    /// </summary>
    static float EaseInOutSine(float start, float end, float val){
        end -= start;
        return -end * 0.5f * (Mathf.Cos(Mathf.PI * val / 1) - 1) + start;
    }
    
    float GetEastWestInterpolant(float x) {
        return Mathf.InverseLerp(boundsCurve.min.x, boundsCurve.max.x, x);
    }
    
    float GetNorthSouthInterpolant(float z) {
        return Mathf.InverseLerp(boundsCurve.min.z, boundsCurve.max.z, z);
    }
}
