using UnityEngine;

/// <summary>
/// Debug drawing of shapes made of lines.
/// </summary>
public static class DebugExtensions
{
    /// <summary>
    /// Draws the twelve edges of an oriented box. The axes give its orientation and halfExtents
    /// its half size along right (x), up (y) and forward (z).
    /// </summary>
    public static void DrawCube(Vector3 center, Vector3 forward, Vector3 up, Vector3 right, Vector3 halfExtents, Color color, float duration = 0f)
    {
        Vector3 x = right.normalized * halfExtents.x;
        Vector3 y = up.normalized * halfExtents.y;
        Vector3 z = forward.normalized * halfExtents.z;

        var corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
            corners[i] = center + ((i & 1) != 0 ? x : -x) + ((i & 2) != 0 ? y : -y) + ((i & 4) != 0 ? z : -z);

        // Corners whose indexes differ in exactly one bit share an edge.
        for (int i = 0; i < 8; i++)
        {
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                int j = i | bit;
                if (j != i)
                    Debug.DrawLine(corners[i], corners[j], color, duration);
            }
        }
    }
}
