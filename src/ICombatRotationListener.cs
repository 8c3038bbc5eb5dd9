/// <summary>
/// Callback receiving a combat entity and a rotation quaternion.
/// </summary>
public interface ICombatRotationListener {
    void OnRotation(CombatEntity entity, UnityEngine.Quaternion q);
}
