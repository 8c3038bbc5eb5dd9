/// <summary>
/// Entity contract for a facing component built from a Vector3.
/// </summary>
public interface IFacingEntity
{
    PhantomBrigade.Components.FacingComponent facing { get; }
    bool hasFacing { get; }

    void AddFacing(UnityEngine.Vector3 newV);
    void ReplaceFacing(UnityEngine.Vector3 newV);
    void RemoveFacing();
}
