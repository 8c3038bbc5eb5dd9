/// <summary>
/// Callback receiving a game entity together with an asset string.
/// </summary>
public interface IGameAnyAssetListener {
    void OnAnyAsset(GameEntity entity, string s);
}
