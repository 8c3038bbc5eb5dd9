/*
 * Defines replay autoplay modes and the records a replay stores: timed level damage and interior
 * reveals by index, time-ranged trail points, unit joint poses and part barrier and integrity.
 */
using UnityEngine;

public enum ReplayAutoplayMode
{
    Repeat,
    PingPong,
    Once
}

public struct ReplayKeyframeLevelDamage
{
    public float time;
    public int index;
    public float value;
}

public struct ReplayKeyframeLevelInteriorReveal
{
    public float time;
    public int index;
}

/// <summary>
/// Has the same fields as TrailPoint plus a start and end time, so any field added to TrailPoint
/// needs a matching field here.
/// </summary>
public struct ReplayKeyframeTrailPoint
{
    public float timeStart;
    public float timeEnd;
    public Vector3 position;
    public Vector3 velocity;
    public Vector3 perlinDirection;
    public Vector3 tangent;
    public Vector3 normal;
    public Color color;
    public float thickness;
    public float texcoord;
}

public struct ReplayKeyframeUnitJoint
{
    public Vector3 position;
    public Quaternion rotation;
}

public struct ReplayKeyframeUnitStatePart
{
    public float barrier;
    public float integrity;
}

public struct ReplaySnapshotLevelDamage
{
    public int index;
    public float value;
}
