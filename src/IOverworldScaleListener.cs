/// <summary>
/// Callback receiving an overworld entity and a scale vector.
/// </summary>
public interface IOverworldScaleListener {
    void OnScale(OverworldEntity entity, UnityEngine.Vector3 v);
}
