/// <summary>
/// Entity contract for a rotation component built from a quaternion, with a presence check, replace
/// and remove.
/// </summary>
public interface IRotationEntity
{
    PhantomBrigade.Components.RotationComponent rotation { get; }
    bool hasRotation { get; }

    void AddRotation(UnityEngine.Quaternion newQ);
    void ReplaceRotation(UnityEngine.Quaternion newQ);
    void RemoveRotation();
}
