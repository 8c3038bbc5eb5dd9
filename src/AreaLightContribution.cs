/*
 * Serializable light contribution record holding position, color, intensity, distance and
 * multiplier. Each record is tagged with whether it came from a prop or a point, and with an
 * index.
 */
using System;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

[Serializable]
public struct AreaLightContribution
{
    public Vector3 pos;
    public Color color;
    public float intensity;
    public float distance;
    public float multiplier;
    public AreaLightContributionType sourceType;
    public int sourceIndex;
}

public enum AreaLightContributionType
{
    Prop,
    Point
}
