/// <summary>
/// Callback receiving a game entity and a facing vector.
/// </summary>
public interface IGameFacingListener {
    void OnFacing(GameEntity entity, UnityEngine.Vector3 v);
}
