/*
 * Gathers every AssetLinker found on this object and its children into the serialized array when
 * asked.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SegmentAssetLinkerVFXCollector : MonoBehaviour
{
    public AssetLinker[] AssetLinkerComponents;

    public void CollectAssetLinkers()
    {
        AssetLinkerComponents = gameObject.GetComponentsInChildren<AssetLinker>();
    }
}
