/// <summary>
/// Callback receiving an overworld entity and a facing vector.
/// </summary>
public interface IOverworldFacingListener {
    void OnFacing(OverworldEntity entity, UnityEngine.Vector3 v);
}
