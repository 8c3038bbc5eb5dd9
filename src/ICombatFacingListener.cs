/// <summary>
/// Callback receiving a combat entity and a facing vector.
/// </summary>
public interface ICombatFacingListener {
    void OnFacing(CombatEntity entity, UnityEngine.Vector3 v);
}
