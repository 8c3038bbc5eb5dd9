/// <summary>
/// Callback receiving an overworld entity and a position vector.
/// </summary>
public interface IOverworldPositionListener {
    void OnPosition(OverworldEntity entity, UnityEngine.Vector3 v);
}
