/*
 * Three serializable records, each pairing a parameter name with a bool, int or float value and an
 * integer id that starts at -1. The int and float records also carry min and max bounds, both 0 by
 * default.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationParameterBoolLink
{
    public string name;
    public bool value = false;
    public int id = -1;
}

[Serializable]
public class AnimationParameterIntLink
{
    public string name;
    public int min = 0;
    public int value = 0;
    public int max = 0;
    public int id = -1;
}

[Serializable]
public class AnimationParameterFloatLink
{
    public string name;
    public float min = 0;
    public float value = 0;
    public float max = 0;
    public int id = -1;
}
