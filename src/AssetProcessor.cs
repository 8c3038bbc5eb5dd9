/*
 * Declares an empty component plus two serializable data classes: a file entry with path, file
 * info and import flag, and a texture-name-to-material replacement pair.
 */
using UnityEngine;
using System;
using System.IO;

public class AssetProcessor : MonoBehaviour
{
}

[Serializable]
public class AssetProcessorFile
{
    public string path;
    public FileInfo fileInfo;
    public bool import;
}

[Serializable]
public class AssetProcessorMaterialReplacement
{
    public string textureName = "name";
    public Material replacementMaterial;
}
