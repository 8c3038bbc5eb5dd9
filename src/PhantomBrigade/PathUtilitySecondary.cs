/*
 * Turns a navigation path of points and links into a denser point list with unit directions, and
 * samples centripetal Catmull-Rom curves through a knot array. ProcessPath inserts extra points
 * for jump links, then either resamples them through a Bezier spline or derives a direction for
 * each point from its neighbours. MakeCatmullRomSpline walks every span between knots and passes
 * each span with its neighbouring knots to GetSplinePoint3D. GetSplinePoint3D spaces the knots by
 * distance and builds one cubic per axis with InitNonuniformCatmullRom, then evaluates it with
 * EvalCubicPoly.
 */
using System.Collections.Generic;
using PBBezier = PhantomBrigade.BezierSplineData;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade
{
    public static class PathUtilitySecondary
    {
        private static Action.Components.MovementPathProcessed ProcessPath(this Action.Components.MovementPath source, int subdivisionMultiplier = 1)
        {
            if (source == null || source.points == null || source.links == null)
            {
                Debug.LogError("Path processing failed! The received path, its points or links are null");
                return null;
            }

            // Link i joins point i and point i + 1, so n points need exactly n - 1 links and at
            // least one link.
            if (source.points.Count - 1 != source.links.Count || source.points.Count < 2)
            {
                Debug.LogError(string.Format
                (
                    "Path processing failed! Received {0} points but {1} links",
                    source.points.Count,
                    source.links.Count
                ));
                return null;
            }

            // Values outside 1 to 5 are pulled into range, so 0 acts like 1 and 9 acts like 5.
            subdivisionMultiplier = Mathf.Clamp(subdivisionMultiplier, 1, 5);

            var pointsLength = source.points.Count;

            var points = new List<Vector3>(pointsLength);
            var directions = new List<Vector3>(pointsLength);

            var p1 = Vector3.zero;
            var p2 = Vector3.zero;

            points.Add(source.points[0]);

            for (int pIndex = 0, pCount = source.points.Count - 1; pIndex < pCount; pIndex++)
            {
                var link = source.links[pIndex];

                p1 = source.points[pIndex];
                p2 = source.points[pIndex + 1];

                // Each link may add points between p1 and p2 to shape the jump. For example,
                // JumpUp from (0,0,0) to (4,2,0) adds (2,2,0), the horizontal midpoint at the
                // higher end's height.
                if (link.type == Area.AreaNavLinkType.JumpUp)
                {
                    var midpoint = (p1 + p2) * 0.5f;
                    points.Add(new Vector3(midpoint.x, p2.y, midpoint.z));
                }
                else if (link.type == Area.AreaNavLinkType.JumpDown)
                {
                    var midpoint = (p1 + p2) * 0.5f;
                    points.Add(new Vector3(midpoint.x, p1.y, midpoint.z));
                }
                else if (link.type == Area.AreaNavLinkType.JumpOverClimb)
                {
                    // JumpOverClimb adds one point 3 units above the midpoint, and JumpOverDrop
                    // adds two points at about one third and two thirds, each raised 1.5.
                    points.Add((p1 + p2) * 0.5f + new Vector3(0f, 3f, 0f));
                }
                else if (link.type == Area.AreaNavLinkType.JumpOverDrop)
                {
                    points.Add(Vector3.Lerp(p1, p2, 0.333f) + new Vector3(0f, 1.5f, 0f));
                    points.Add(Vector3.Lerp(p1, p2, 0.666f) + new Vector3(0f, 1.5f, 0f));
                }

                points.Add(p2);
            }

            if (subdivisionMultiplier > 1)
            {
                var spline = new PBBezier(points);

                // Samples run evenly in spline time from 0 to 1 inclusive. For example, 4 points
                // with multiplier 2 give 8 samples at t = 0, 1/7, …, 1.
                int pointsTargetLength = points.Count * subdivisionMultiplier;
                points = new List<Vector3>(pointsTargetLength);
                directions = new List<Vector3>(pointsTargetLength);

                for (int pointIndex = 0; pointIndex < pointsTargetLength; pointIndex++)
                {
                    var progress = (float) pointIndex / (pointsTargetLength - 1);
                    points.Add(spline.GetPositionAtTime(progress));
                    directions.Add(spline.GetDirectionAtTime(progress));
                }
            }
            else
            {
                // The first point uses the forward difference and the last uses the backward one.
                // Each interior point uses the gap between its two neighbouring midpoints, which
                // equals half of (next minus previous), before normalising.
                for (int pointIndex = 0; pointIndex < points.Count; pointIndex++)
                {
                    Vector3 p1i = Vector3.zero;
                    Vector3 p2i = Vector3.one;

                    if (pointIndex == 0)
                    {
                        p1i = points[pointIndex];
                        p2i = points[pointIndex + 1];
                    }
                    else if (pointIndex == points.Count - 1)
                    {
                        p1i = points[pointIndex - 1];
                        p2i = points[pointIndex];
                    }
                    else
                    {
                        p1i = (points[pointIndex - 1] + points[pointIndex]) * 0.5f;
                        p2i = (points[pointIndex] + points[pointIndex + 1]) * 0.5f;
                    }

                    var direction = Vector3.Normalize(p2i - p1i);
                    directions.Add(direction);
                }
            }

            return new Action.Components.MovementPathProcessed()
            {
                points = points,
                directions = directions
            };
        }

        /// <summary>
        /// Returns null with fewer than 2 knots. In loop mode the last knot joins back to the
        /// first, giving n spans instead of n - 1.
        /// </summary>
        public static List<Vector3> MakeCatmullRomSpline(Vector3[] knots, int segments, int index, bool loop)
        {
            List<Vector3> points = new List<Vector3>();

            int lastKnot = knots.Length;

            if (lastKnot < 2)
            {
                Debug.LogError("Needs at least 2 spline points");
                return null;
            }

            int currSegment = index;
            int currMaxSegment = loop ? lastKnot : (lastKnot - 1);
            // The step is spans divided by segments, so segments sets the total sample count
            // across the whole curve. For example, 3 open knots and 10 segments give 2 spans with
            // a step of 0.2.
            float t1 = 1.0f / segments * (currMaxSegment);
            float t2 = 0;
            float ts;
            int iStart;
            int k1 = 0;
            int k2 = 0;
            int k3 = 0;

            for (iStart = 0; iStart < currMaxSegment; iStart++)
            {
                k1 = iStart - 1;
                k2 = iStart + 1;
                k3 = iStart + 2;

                if (k1 < 0)
                {
                    // In open mode the missing outer neighbour is replaced by the nearest end
                    // knot: index 0 here, and currMaxSegment, the last knot, for k3 below.
                    k1 = loop ? (currMaxSegment - 1) : 0;
                }

                if (loop && k2 > (currMaxSegment - 1))
                {
                    k2 -= currMaxSegment;
                }

                if (k3 > (currMaxSegment - 1))
                {
                    k3 = loop ? k3 - currMaxSegment : currMaxSegment;
                }

                for (ts = t2; ts <= 1.0f; ts += t1)
                {
                    points.Add(GetSplinePoint3D(ref knots[k1], ref knots[iStart], ref knots[k2], ref knots[k3], ts));
                    currSegment++;
                }

                // The overshoot past 1 carries into the next span, so spacing stays even across
                // span boundaries.
                t2 = ts - 1.0f;
            }

            // currSegment started at index and counted every sample, so this adds the curve's end,
            // t = 1 of the last span, when the loops produced fewer than segments + 1 points. The
            // k values still hold the last span's neighbours, and iStart - 1 is that span's start.
            if (currSegment < index + (segments + 1))
            {
                points.Add(GetSplinePoint3D(ref knots[k1], ref knots[iStart - 1], ref knots[k2], ref knots[k3], 1.0f));
            }

            return points;
        }

        /// <summary>
        /// Interpolates between p1 and p2 for t from 0 to 1, with p0 and p3 only shaping the
        /// tangents.
        /// </summary>
        private static Vector3 GetSplinePoint3D(ref Vector3 p0, ref Vector3 p1, ref Vector3 p2, ref Vector3 p3, float t)
        {
            Vector4 ax = Vector4.zero, ay = Vector4.zero, az = Vector4.zero;

            // Get Non-uniform from normal.
            float dt0 = Mathf.Pow(VectorDistanceSquared(ref p0, ref p1), 0.25f);
            // Squared distance raised to 0.25 is the square root of the distance, the centripetal
            // spacing; for example p1 = (0,0,0) and p2 = (4,0,0) give 16 and dt = 2.
            float dt1 = Mathf.Pow(VectorDistanceSquared(ref p1, ref p2), 0.25f);
            float dt2 = Mathf.Pow(VectorDistanceSquared(ref p2, ref p3), 0.25f);
            // safety check for repeating points
            if (dt1 < 1e-4f) dt1 = 1.0f;
            // If p1 and p2 coincide the middle span gets spacing 1, and a coincident outer pair
            // copies the middle spacing, so no division below is by zero.
            if (dt0 < 1e-4f) dt0 = dt1;
            if (dt2 < 1e-4f) dt2 = dt1;

            // compute tangents when parameterized in [t1,t2]
            InitNonuniformCatmullRom(p0.x, p1.x, p2.x, p3.x, dt0, dt1, dt2, ref ax);
            InitNonuniformCatmullRom(p0.y, p1.y, p2.y, p3.y, dt0, dt1, dt2, ref ay);
            InitNonuniformCatmullRom(p0.z, p1.z, p2.z, p3.z, dt0, dt1, dt2, ref az);

            // Now interpolate the data
            return new Vector3(EvalCubicPoly(ref ax, t), EvalCubicPoly(ref ay, t), EvalCubicPoly(ref az, t));
        }

        private static float VectorDistanceSquared(ref Vector3 p, ref Vector3 q)
        {
            float dx = q.x - p.x;// The horizontal difference
            float dy = q.y - p.y;// Vertical difference
            float dz = q.z - p.z;// Depth difference
            return dx * dx + dy * dy + dz * dz;
        }

        private static void InitNonuniformCatmullRom(float x0, float x1, float x2, float x3, float dt0, float dt1, float dt2, ref Vector4 p)
        {
            // m1 and m2 are the tangents at x1 and x2 for unevenly spaced knots, and multiplying
            // by dt1 rescales them to a span parameter running from 0 to 1.
            float m1 = (x1 - x0) / dt0 - (x2 - x0) / (dt0 + dt1) + (x2 - x1) / dt1;
            float m2 = (x2 - x1) / dt1 - (x3 - x1) / (dt1 + dt2) + (x3 - x2) / dt2;
            m1 *= dt1;
            m2 *= dt1;
            p.x = x1;
            p.y = m1;
            // Hermite coefficients stored as x + y t + z t² + w t³; at t = 1 they sum to x2, and
            // the slope at t = 0 is m1.
            p.z = -3.0f * x1 + 3.0f * x2 - 2.0f * m1 - m2;
            p.w = 2.0f * x1 - 2.0f * x2 + m1 + m2;
        }

        /// <summary>
        /// Evaluates the cubic whose constant, linear, square and cube coefficients sit in x, y, z
        /// and w, matching the layout from InitNonuniformCatmullRom.
        /// </summary>
        private static float EvalCubicPoly(ref Vector4 p, float t)
        {
            return p.x + (p.y * t) + (p.z * t * t) + (p.w * t * t * t);
        }
    }
}
