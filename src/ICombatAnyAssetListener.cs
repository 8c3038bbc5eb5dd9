/// <summary>
/// Callback receiving a combat entity together with an asset string.
/// </summary>
public interface ICombatAnyAssetListener {
    void OnAnyAsset(CombatEntity entity, string s);
}
