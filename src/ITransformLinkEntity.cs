/// <summary>
/// Entity contract for a transform link holding a Unity Transform reference, with add, replace and
/// remove.
/// </summary>
public interface ITransformLinkEntity
{
    PhantomBrigade.Components.TransformLink transformLink { get; }
    bool hasTransformLink { get; }

    void AddTransformLink(UnityEngine.Transform newT);
    void ReplaceTransformLink(UnityEngine.Transform newT);
    void RemoveTransformLink();
}
