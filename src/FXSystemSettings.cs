using System;
using UnityEngine;

/// <summary>
/// A particle system an effect scales with its intensity, between the minimum and maximum
/// start colour and size.
/// </summary>
[Serializable]
public class FXSystemSettings
{
    public ParticleSystem system;
    public Color colorMin;
    public Color colorMax;
    public float sizeMin;
    public float sizeMax;
}
