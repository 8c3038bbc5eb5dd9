/// <summary>
/// Callback receiving a combat entity and a position vector.
/// </summary>
public interface ICombatPositionListener {
    void OnPosition(CombatEntity entity, UnityEngine.Vector3 v);
}
