/*
 * Component holding an asset bundle folder path, editable per instance.
 */
using PhantomBrigade.Data;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Assertions;

public class DataHelperAssetBundle : MonoBehaviour
{
    public string assetBundlePath = "Assets/AssetBundles";
}
