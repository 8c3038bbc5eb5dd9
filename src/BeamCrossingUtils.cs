using UnityEngine;

/// <summary>
/// Geometry for the beam crossing check: finds where two beam segments come closest to each other.
/// </summary>
public static class BeamCrossingUtils
{
    /// <summary>
    /// Returns the positions (0 = from, 1 = to) along each beam of the pair of points where the two
    /// segments are closest. A beam of zero length is treated as a point.
    /// </summary>
    public static (float, float) TestCollision(BeamCrossingSystem.BeamInfo beam1, BeamCrossingSystem.BeamInfo beam2)
    {
        Vector3 d1 = beam1.to - beam1.from;
        Vector3 d2 = beam2.to - beam2.from;
        Vector3 r = beam1.from - beam2.from;
        float a = Vector3.Dot(d1, d1);
        float e = Vector3.Dot(d2, d2);
        float f = Vector3.Dot(d2, r);
        float s, t;

        bool point1 = a <= Mathf.Epsilon;
        bool point2 = e <= Mathf.Epsilon;
        if (point1 && point2)
            return (0f, 0f);

        if (point1)
        {
            s = 0f;
            t = Mathf.Clamp01(f / e);
        }
        else
        {
            float c = Vector3.Dot(d1, r);
            if (point2)
            {
                t = 0f;
                s = Mathf.Clamp01(-c / a);
            }
            else
            {
                float b = Vector3.Dot(d1, d2);
                float denom = a * e - b * b;
                // Parallel beams: any point works, start from the first beam's origin
                s = denom > Mathf.Epsilon ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                t = (b * s + f) / e;
                if (t < 0f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else if (t > 1f)
                {
                    t = 1f;
                    s = Mathf.Clamp01((b - c) / a);
                }
            }
        }
        return (s, t);
    }
}
