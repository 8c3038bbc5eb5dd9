/// <summary>
/// Callback receiving an overworld entity together with an asset string.
/// </summary>
public interface IOverworldAnyAssetListener {
    void OnAnyAsset(OverworldEntity entity, string s);
}
