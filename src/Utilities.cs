using UnityEngine;

/// <summary>
/// General helpers shared by systems and views.
/// </summary>
public static class Utilities
{
    /// <summary>
    /// True once the application has started shutting down, while objects are being disabled and
    /// destroyed; behaviours use it to skip registration work that would outlive the session.
    /// </summary>
    public static bool isPlaymodeChanging { get; private set; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ListenForShutdown()
    {
        isPlaymodeChanging = false;
        Application.quitting -= OnQuitting;
        Application.quitting += OnQuitting;
    }

    private static void OnQuitting()
    {
        isPlaymodeChanging = true;
    }

    public static Vector3 GetDirection(Vector3 from, Vector3 to)
    {
        return UtilityVector3.GetDirection(from, to);
    }

    public static Vector3 Flatten(Vector3 vector)
    {
        return UtilityVector3.Flatten(vector);
    }

    public static Vector3 VectorFloor(Vector3 vector)
    {
        return UtilityVector3.VectorFloor(vector);
    }

    /// <summary>
    /// One of the two values, each with even chance.
    /// </summary>
    public static T RandomChoice<T>(T first, T second)
    {
        return Random.value < 0.5f ? first : second;
    }

    /// <summary>
    /// Rotates the bits of value left by the given count, carrying the high bits round to the
    /// low end, so combined hashes keep the bits of both parts.
    /// </summary>
    public static int ShiftAndWrap(int value, int positions)
    {
        positions &= 31;
        uint number = unchecked((uint)value);
        uint wrapped = number >> (32 - positions);
        return unchecked((int)((number << positions) | wrapped));
    }

    /// <summary>
    /// The first T on the object or below it, else the nearest T above it.
    /// </summary>
    public static T GetComponentInChildOrParent<T>(this Transform transform) where T : class
    {
        if (transform == null)
            return null;
        T component = transform.GetComponentInChildren<T>();
        if (component != null && !(component is Object o && o == null))
            return component;
        return transform.GetComponentInParent<T>();
    }
}
