/// <summary>
/// Callback receiving a combat entity and a scale vector.
/// </summary>
public interface ICombatScaleListener {
    void OnScale(CombatEntity entity, UnityEngine.Vector3 v);
}
