/*
 * Holds a named group of placements with a count of them, and a mesh and materials that are not
 * serialized; the tileset component itself is empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


[Serializable]
public class CompressedObjectGroup
{
    public string name;
    [HideInInspector]
    public List<CompressedObjectTransform> placements = new List<CompressedObjectTransform> ();
    public int count
    {
        get
        {
            // A null list yields zero instead of throwing.
            if (placements == null)
                return 0;
            
            return placements.Count;
        }
    }
    
    /// <summary>
    /// NonSerialized keeps mesh and materials out of Unity serialization, so after a load they stay
    /// empty until code assigns them.
    /// </summary>
    [NonSerialized]
    public Mesh mesh;
    [NonSerialized]
    public Material[] materials;
}

public class AssetProcessorTileset : MonoBehaviour
{
}
