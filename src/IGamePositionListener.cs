/// <summary>
/// Callback receiving a game entity and a position vector.
/// </summary>
public interface IGamePositionListener {
    void OnPosition(GameEntity entity, UnityEngine.Vector3 v);
}
