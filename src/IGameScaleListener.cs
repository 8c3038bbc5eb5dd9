/// <summary>
/// Callback receiving a game entity and a scale vector.
/// </summary>
public interface IGameScaleListener {
    void OnScale(GameEntity entity, UnityEngine.Vector3 v);
}
