/// <summary>
/// Callback receiving an AI entity together with an asset string.
/// </summary>
public interface IAIAnyAssetListener {
    void OnAnyAsset(AIEntity entity, string s);
}
