using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the part of a path that lies between two places along it, for polylines that fill in
/// over time.
/// </summary>
public static class PolylineUtility
{
    private static readonly List<Vector3> pointsTemp = new List<Vector3>();

    /// <summary>
    /// Keeps the stretch of the path from fillFrom to fillTo along its length: fractions of the
    /// length when normalized, distances otherwise. The cut ends are interpolated between the
    /// points around them. With setPoints the result replaces the polyline's points; it is
    /// returned either way (the list is reused by the next call).
    /// </summary>
    public static List<Vector3> SetFromPoints(Shapes.Polyline polyline, List<Vector3> points, float fillFrom, float fillTo, bool fillNormalized, bool setPoints)
    {
        pointsTemp.Clear();
        if (points == null || points.Count < 2)
            return pointsTemp;

        float length = 0f;
        for (int i = 1; i < points.Count; i++)
            length += Vector3.Distance(points[i - 1], points[i]);

        float from = fillNormalized ? fillFrom * length : fillFrom;
        float to = fillNormalized ? fillTo * length : fillTo;
        from = Mathf.Clamp(from, 0f, length);
        to = Mathf.Clamp(to, from, length);

        float distance = 0f;
        for (int i = 1; i < points.Count; i++)
        {
            Vector3 a = points[i - 1];
            Vector3 b = points[i];
            float segment = Vector3.Distance(a, b);
            float segmentStart = distance;
            float segmentEnd = distance + segment;
            distance = segmentEnd;

            if (segmentEnd < from || segmentStart > to)
                continue;

            if (pointsTemp.Count == 0)
                pointsTemp.Add(segment > 0f ? Vector3.Lerp(a, b, (from - segmentStart) / segment) : a);

            if (segmentEnd <= to)
                pointsTemp.Add(b);
            else
            {
                pointsTemp.Add(segment > 0f ? Vector3.Lerp(a, b, (to - segmentStart) / segment) : b);
                break;
            }
        }

        if (setPoints && polyline != null)
            polyline.SetPoints(pointsTemp);
        return pointsTemp;
    }
}
