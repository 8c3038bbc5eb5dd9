/// <summary>
/// Entity contract for a position component built from a Vector3, with a presence check, replace
/// and remove.
/// </summary>
public interface IPositionEntity
{
    PhantomBrigade.Components.PositionComponent position { get; }
    bool hasPosition { get; }

    void AddPosition(UnityEngine.Vector3 newV);
    void ReplacePosition(UnityEngine.Vector3 newV);
    void RemovePosition();
}
