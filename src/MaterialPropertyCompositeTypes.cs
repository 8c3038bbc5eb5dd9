/*
 * Serializable data holders that describe shader material properties by id.
 * MaterialPropertyDescription is the general form: its ShaderPropertyType says whether the float,
 * vector or texture slot applies, and range data can go with it. The other three classes each
 * carry a single typed value, and only the float variant carries a range. None of these classes
 * call anything or share state.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

#pragma warning disable CS0649

[System.Serializable]
public class MaterialPropertyDescription
{
    public string id;
    public ShaderPropertyType type;
    public bool rangeUsed;
    public Vector2 range;

    public float valueFloat;
    public Vector4 valueVector;
    public Texture valueTexture;

    /// <summary>
    /// Range counts as float and Color counts as vector, so one value slot serves each pair of
    /// types.
    /// </summary>
    bool IsFloat
    {
        get  { return type == ShaderPropertyType.Float || type == ShaderPropertyType.Range; }
    }

    bool IsVector
    {
        get  { return type == ShaderPropertyType.Color || type == ShaderPropertyType.Vector; }
    }

    bool IsTexture
    {
        get  { return type == ShaderPropertyType.Texture; }
    }
}

[System.Serializable]
public class MaterialPropertyFloat
{
    public string id;
    public float value;
    public bool rangeUsed;
    public Vector2 range;
}

[System.Serializable]
public class MaterialPropertyTexture
{
    public string id;
    public Texture value;
}

[System.Serializable]
public class MaterialPropertyVector
{
    public string id;
    public Vector4 value;
}

#pragma warning restore CS0649
