/// <summary>
/// Callback receiving a persistent entity together with an asset string.
/// </summary>
public interface IPersistentAnyAssetListener {
    void OnAnyAsset(PersistentEntity entity, string s);
}
