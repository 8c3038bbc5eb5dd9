/*
 * Entity contract for an asset key component set from a string key.
 */
using System;

public interface IAssetKeyEntity
{
    AssetKey assetKey { get; }
    bool hasAssetKey { get; }

    void AddAssetKey(String newKey);
    void ReplaceAssetKey(String newKey);
    void RemoveAssetKey();
}
