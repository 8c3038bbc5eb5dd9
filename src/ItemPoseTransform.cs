/*
 * Serializable pose that pairs a position with a rotation, without scale.
 */
using System;
using UnityEngine;

[Serializable]
public struct ItemPoseTransform
{
    public Vector3 position;
    public Quaternion rotation;
}
