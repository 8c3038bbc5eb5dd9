/*
 * Keeps an editable copy of a Shapes polyline's points, which grounding and the alpha, color and
 * thickness resets change and Sync writes back. With updateOverTime set, Sync writes nothing;
 * instead, whenever fillFrom or fillTo changes, Update redraws a partial line between them from
 * the positions captured by Fetch. Fetch runs on enable, and OnDisable puts the full point list
 * back on the polyline.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Shapes.Polyline))]
public class PolylineHelper : MonoBehaviour
{
    public bool grounding;

    [System.NonSerialized]
    public Shapes.Polyline polyline;

    public LayerMask groundingMask;
    public float groundingOffset = 1f;

    public bool updateOverTime;
    public float fillFrom;
    public float fillTo;
    public bool fillNormalized = true;

    [System.NonSerialized]
    public List<Shapes.PolylinePoint> points = new List<Shapes.PolylinePoint>();
    [System.NonSerialized]
    private List<Vector3> pointPositionsBackup = new List<Vector3>();

    /// <summary>
    /// The -1 start forces the first Update to apply the fill, as long as the fill values differ
    /// from it.
    /// </summary>
    [System.NonSerialized]
    private float fillFromAppliedLast = -1f;
    [System.NonSerialized]
    private float fillToAppliedLast = -1f;

    #region Lifecycle
    private void OnEnable()
    {
        Fetch();
    }

    private void OnDisable()
    {
        // Put the full line back so the next Fetch reads the original points, not the animated fill.
        if (updateOverTime && polyline != null && points != null && points.Count >= 2)
        {
            polyline.SetPoints(points);
            fillFromAppliedLast = -1f;
            fillToAppliedLast = -1f;
        }
    }

    private void Update()
    {
        if (!updateOverTime || polyline == null || pointPositionsBackup == null || pointPositionsBackup.Count < 2)
            return;

        // Skips redraws while both fill values are roughly unchanged from the last ones applied.
        if (UtilityMath.RoughlyEqual(fillFromAppliedLast, fillFrom) &&
            UtilityMath.RoughlyEqual(fillToAppliedLast, fillTo))
            return;

        SyncFromUpdate();
    }
    #endregion

    public void GroundEverything()
    {
        // Casts a ray 400 units down from height 200 at each point's world X and Z, so ground
        // between 200 and -200 is found. A hit moves the point groundingOffset above it, and a
        // miss leaves the point unchanged. The backup positions are not updated, so a fill
        // animation keeps the ungrounded shape.
        for (int i = points.Count - 1; i >= 0; i--)
        {
            var point = points[i];
            var pointPosition = point.point;
            var pointPositionTransformed = transform.TransformPoint(pointPosition);
            var rayStart = new Vector3(pointPositionTransformed.x, 200f, pointPositionTransformed.z);
            if (Physics.Raycast(new Ray(rayStart, Vector3.down), out var raycastHit, 400f, groundingMask))
            {
                pointPositionTransformed = raycastHit.point + Vector3.up * groundingOffset;
                pointPosition = transform.InverseTransformPoint(pointPositionTransformed);
                point.point = pointPosition;
                points[i] = point;
            }
        }

        Sync();
    }

    public void Sync()
    {
        // With updateOverTime set this writes nothing, so point edits stay only in the list.
        if (polyline == null || points == null || updateOverTime)
            return;

        polyline.SetPoints(points);
    }

    private void SyncFromUpdate()
    {
        fillFromAppliedLast = fillFrom;
        fillToAppliedLast = fillTo;
        PolylineUtility.SetFromPoints(polyline, pointPositionsBackup, fillFrom, fillTo, fillNormalized, setPoints: true);
    }

    public void Fetch()
    {
        // The component is looked up once and cached. Both lists are rebuilt from scratch, with
        // the backup keeping positions only.
        if (polyline == null)
        {
            polyline = gameObject.GetComponent<Shapes.Polyline>();
        }
        if (polyline == null)
        {
            return;
        }

        points.Clear();
        pointPositionsBackup.Clear();
        for (var i = 0; i < polyline.Count; i++)
        {
            points.Add(polyline[i]);
            pointPositionsBackup.Add(polyline[i].point);
        }
    }

    public void ToggleEndpointAlpha()
    {
        if (points == null || points.Count < 2 || updateOverTime) return;

        // The first point decides: if its alpha is above 0.5, both endpoints become transparent,
        // otherwise both become opaque, so the last endpoint always follows the first.
        var alpha = points[0].color.a > 0.5f ? 0f : 1f;
        SetPointAlpha(0, alpha);
        SetPointAlpha(points.Count - 1, alpha);

        Sync();
    }

    public void ResetAlpha()
    {
        if (points == null || updateOverTime) return;

        for (var i = points.Count - 1; i >= 0; i--)
        {
            var point = points[i];
            point.color = UtilityColor.WithAlpha(point.color, 1f);
            points[i] = point;
        }

        Sync();
    }

    public void ResetColor()
    {
        if (points == null || updateOverTime) return;

        for (var i = points.Count - 1; i >= 0; i--)
        {
            var point = points[i];
            point.color = UtilityColor.WithAlpha(Color.white, point.color.a);
            points[i] = point;
        }

        Sync();
    }

    public void ResetThickness()
    {
        if (points == null || updateOverTime) return;

        for (var i = points.Count - 1; i >= 0; i--)
        {
            var point = points[i];
            point.thickness = 1f;
            points[i] = point;
        }

        Sync();
    }

    private void SetPointAlpha(int i, float a)
    {
        // Out-of-range indices are ignored.
        if (points == null || !UtilityMath.IsValidIndex(i, points)) return;

        var point = points[i];
        point.color = UtilityColor.WithAlpha(point.color, a);
        points[i] = point;
    }
}
