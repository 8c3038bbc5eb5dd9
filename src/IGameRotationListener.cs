/// <summary>
/// Callback receiving a game entity and a rotation quaternion.
/// </summary>
public interface IGameRotationListener {
    void OnRotation(GameEntity entity, UnityEngine.Quaternion q);
}
