/*
 * Entity contract for an asset link that pairs a string key with an AssetLinker instance.
 */
using System;

public interface IAssetLinkEntity
{
    AssetLink assetLink { get; }
    bool hasAssetLink { get; }

    void AddAssetLink(String newKey, AssetLinker newInstance);
    void ReplaceAssetLink(String newKey, AssetLinker newInstance);
    void RemoveAssetLink();
}
