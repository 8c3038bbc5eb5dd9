/*
 * Serializable transform snapshot holding position, rotation and scale as plain Unity value types.
 */
using System;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

[Serializable]
public struct CompressedObjectTransform
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
}
