using UnityEngine;

/// <summary>
/// Cloud shadows cast over the scene; the weather scrolls them with the wind by moving their
/// offset, which the shaders read as a global.
/// </summary>
public static class CloudShadowsRenderer
{
    static readonly int idCloudOffset = Shader.PropertyToID("_CloudShadowsOffset");

    public static Vector2 offset { get; private set; }

    public static void SetCloudOffset(Vector2 value)
    {
        offset = value;
        Shader.SetGlobalVector(idCloudOffset, new Vector4(value.x, value.y, 0f, 0f));
    }
}
