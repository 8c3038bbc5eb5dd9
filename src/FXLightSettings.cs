using System;
using UnityEngine;

/// <summary>
/// A light an effect dims and brightens with its intensity, between the dipped and the full
/// values.
/// </summary>
[Serializable]
public class FXLightSettings
{
    public Light light;
    public float intensityDip;
    public float intensityMax;
    public Color colorDip;
    public Color colorMax;
}
