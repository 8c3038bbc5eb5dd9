/// <summary>
/// Entity contract for a scale component built from a Vector3, with a presence check.
/// </summary>
public interface IScaleEntity
{
    PhantomBrigade.Components.ScaleComponent scale { get; }
    bool hasScale { get; }

    void AddScale(UnityEngine.Vector3 newV);
    void ReplaceScale(UnityEngine.Vector3 newV);
    void RemoveScale();
}
