using UnityEngine;

/// <summary>
/// Keeps the visual state of a beam effect: where along its length it starts and ends, how far
/// it extends and its scale. The last parameters are read back for the replay.
/// </summary>
public class FXHelperBeam : MonoBehaviour
{
    public Transform scaleTransform;

    [System.NonSerialized] public float start;
    [System.NonSerialized] public float end = 1f;
    [System.NonSerialized] public float extension;
    [System.NonSerialized] public Vector3 scale = Vector3.one;

    /// <summary>
    /// A new beam starts with nothing shown and no extension.
    /// </summary>
    public void OnBeamStart()
    {
        start = 0f;
        end = 0f;
        extension = 0f;
    }

    public void SetAll(float start, float end)
    {
        this.start = start;
        this.end = end;
    }

    public void SetExtension(float extension)
    {
        this.extension = extension;
    }

    public void SetScale(Vector3 scale)
    {
        this.scale = scale;
        if (scaleTransform != null)
            scaleTransform.localScale = scale;
    }

    /// <summary>
    /// The values a replay keyframe stores: start, end and the width along Z.
    /// </summary>
    public void GetLastParameters(out float start, out float end, out float width)
    {
        start = this.start;
        end = this.end;
        width = scale.z;
    }
}
