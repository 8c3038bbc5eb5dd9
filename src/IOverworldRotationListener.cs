/// <summary>
/// Callback receiving an overworld entity and a rotation quaternion.
/// </summary>
public interface IOverworldRotationListener {
    void OnRotation(OverworldEntity entity, UnityEngine.Quaternion q);
}
