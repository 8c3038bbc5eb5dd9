using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade
{
    /// <summary>
    /// A smooth curve through a list of points: one cubic Bezier segment between each pair of
    /// neighbouring points, with tangents taken from the points around them (Catmull-Rom style), so
    /// the curve passes through every point. Time runs from 0 at the first point to 1 at the last,
    /// each segment taking an equal share.
    /// </summary>
    public class BezierSplineData
    {
        private readonly List<Vector3> points;

        public BezierSplineData(List<Vector3> points)
        {
            this.points = new List<Vector3>(points);
        }

        public int SegmentCount => Mathf.Max(points.Count - 1, 0);

        public Vector3 GetPositionAtTime(float time)
        {
            if (points.Count == 0)
                return Vector3.zero;
            if (points.Count == 1)
                return points[0];

            GetSegment(time, out int segment, out float t);
            GetControlPoints(segment, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        /// <summary>
        /// The normalized tangent of the curve at the given time.
        /// </summary>
        public Vector3 GetDirectionAtTime(float time)
        {
            if (points.Count < 2)
                return Vector3.forward;

            GetSegment(time, out int segment, out float t);
            GetControlPoints(segment, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            float u = 1f - t;
            Vector3 tangent = 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
            if (tangent.sqrMagnitude < 0.000001f)
                tangent = p3 - p0;
            return tangent.normalized;
        }

        /// <summary>
        /// Fills the lists with subdivisionLevel evenly timed samples per segment, then the last point,
        /// so sample i lies on segment i / subdivisionLevel.
        /// </summary>
        public void FillUniformSubdividedPointsDirections(int subdivisionLevel, List<Vector3> pointsOutput, List<Vector3> directionsOutput)
        {
            pointsOutput.Clear();
            directionsOutput.Clear();

            int segments = SegmentCount;
            if (segments == 0)
            {
                if (points.Count == 1)
                {
                    pointsOutput.Add(points[0]);
                    directionsOutput.Add(Vector3.forward);
                }
                return;
            }

            int samples = segments * subdivisionLevel;
            for (int i = 0; i <= samples; i++)
            {
                float time = (float)i / samples;
                pointsOutput.Add(GetPositionAtTime(time));
                directionsOutput.Add(GetDirectionAtTime(time));
            }
        }

        private void GetSegment(float time, out int segment, out float t)
        {
            float scaled = Mathf.Clamp01(time) * SegmentCount;
            segment = Mathf.Min(Mathf.FloorToInt(scaled), SegmentCount - 1);
            t = scaled - segment;
        }

        private void GetControlPoints(int segment, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            p0 = points[segment];
            p3 = points[segment + 1];
            Vector3 before = segment > 0 ? points[segment - 1] : p0;
            Vector3 after = segment + 2 < points.Count ? points[segment + 2] : p3;
            p1 = p0 + (p3 - before) / 6f;
            p2 = p3 - (after - p0) / 6f;
        }
    }
}
