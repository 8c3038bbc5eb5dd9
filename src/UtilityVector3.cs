using System.Globalization;
using UnityEngine;

/// <summary>
/// Vector helpers: flattening onto the ground plane (y = 0), directions and debug text.
/// </summary>
public static class UtilityVector3
{
    /// <summary>
    /// The integer vector as a float vector, component by component.
    /// </summary>
    public static Vector3 ToVector3(this Vector3Int vector)
    {
        return new Vector3(vector.x, vector.y, vector.z);
    }

    /// <summary>
    /// The vector with y set to 0.
    /// </summary>
    public static Vector3 Flatten(this Vector3 vector)
    {
        return new Vector3(vector.x, 0f, vector.z);
    }

    /// <summary>
    /// The flattened vector scaled to length 1; a vertical or zero vector gives zero.
    /// </summary>
    public static Vector3 FlattenAndNormalize(this Vector3 vector)
    {
        return Flatten(vector).normalized;
    }

    /// <summary>
    /// The unit direction from one point to another; zero when they coincide.
    /// </summary>
    public static Vector3 GetDirection(Vector3 from, Vector3 to)
    {
        return (to - from).normalized;
    }

    /// <summary>
    /// The unit direction from one point to another on the ground plane, ignoring height.
    /// </summary>
    public static Vector3 GetDirectionFlat(this Vector3 from, Vector3 to)
    {
        return FlattenAndNormalize(to - from);
    }

    /// <summary>
    /// Places a point given in a local frame (origin and rotation) into world space.
    /// </summary>
    public static Vector3 TransformLocalToWorld(Vector3 localPosition, Vector3 origin, Quaternion rotation)
    {
        return origin + rotation * localPosition;
    }

    /// <summary>
    /// Rounds every component down to a whole number, e.g. (1.7, -0.2, 3) becomes (1, -1, 3).
    /// </summary>
    public static Vector3 VectorFloor(this Vector3 vector)
    {
        return new Vector3(Mathf.Floor(vector.x), Mathf.Floor(vector.y), Mathf.Floor(vector.z));
    }

    /// <summary>
    /// All components with up to five decimals, e.g. "(1.25, 0, -3.00001)", where the default
    /// text rounds them.
    /// </summary>
    public static string ToStringDetailed(this Vector3 vector)
    {
        return "(" + Format(vector.x) + ", " + Format(vector.y) + ", " + Format(vector.z) + ")";
    }

    /// <summary>
    /// The vector as the body of a YAML mapping, one component a line, each line starting with
    /// the prefix.
    /// </summary>
    public static string ToStringMultilineYAML(this Vector3 vector, string prefix)
    {
        return prefix + "x: " + Format(vector.x) + "\n" + prefix + "y: " + Format(vector.y) + "\n" + prefix + "z: " + Format(vector.z);
    }

    private static string Format(float value)
    {
        return value.ToString("0.#####", CultureInfo.InvariantCulture);
    }
}
