// Stand-in for the path search library's vector helpers: the point math its callers use, done for real.
using UnityEngine;

namespace Pathfinding
{
    public static class VectorMath
    {
        /// <summary>The point of the segment from lineStart to lineEnd closest to point.</summary>
        public static Vector3 ClosestPointOnSegment(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            Vector3 direction = lineEnd - lineStart;
            float lengthSq = direction.sqrMagnitude;
            if (lengthSq <= 1e-12f)
                return lineStart;
            float t = Mathf.Clamp01(Vector3.Dot(point - lineStart, direction) / lengthSq);
            return lineStart + direction * t;
        }
    }
}
