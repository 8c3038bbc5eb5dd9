/*
 * Entity contract for an asset component, with a presence check and string-based add, replace and
 * remove.
 */
using System;
using PhantomBrigade.Data;

public interface IAssetEntity
{
    PhantomBrigade.Components.AssetComponent asset { get; }
    bool hasAsset { get; }

    void AddAsset(String newS);
    void ReplaceAsset(String newS);
    void RemoveAsset();
}
