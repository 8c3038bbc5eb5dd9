using UnityEngine;

/// <summary>
/// Builds primitive shapes for debug markers, with or without a collider, and the plain material
/// they are drawn with.
/// </summary>
public static class PrimitiveHelper
{
    private static Material defaultMaterial;

    public static GameObject CreatePrimitive(PrimitiveType type, bool withCollider)
    {
        var gameObject = new GameObject(type.ToString());
        gameObject.AddComponent<MeshFilter>();
        gameObject.AddComponent<MeshRenderer>().sharedMaterial = GetDefaultMaterial();

        if (withCollider)
        {
            switch (type)
            {
                case PrimitiveType.Sphere:
                    gameObject.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    gameObject.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cube:
                    gameObject.AddComponent<BoxCollider>();
                    break;
                default:
                    gameObject.AddComponent<MeshCollider>();
                    break;
            }
        }
        return gameObject;
    }

    /// <summary>
    /// One shared material on the standard shader, made on first use.
    /// </summary>
    public static Material GetDefaultMaterial()
    {
        if (defaultMaterial == null)
            defaultMaterial = new Material(Shader.Find("Standard"));
        return defaultMaterial;
    }
}
