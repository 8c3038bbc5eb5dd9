/*
 * Serializable record pairing a layer name with a float value and an integer index that starts at
 * -1.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationLayerLink
{
    public string name;
    public float value = 0;
    public int index = -1;
}
