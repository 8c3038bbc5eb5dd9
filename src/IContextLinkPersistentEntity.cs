/// <summary>
/// Entity contract for a persistent context link stored as an integer id, with add, replace and
/// remove.
/// </summary>
public interface IContextLinkPersistentEntity
{
    PhantomBrigade.Components.ContextLinkPersistent contextLinkPersistent { get; }
    bool hasContextLinkPersistent { get; }

    void AddContextLinkPersistent(int newId);
    void ReplaceContextLinkPersistent(int newId);
    void RemoveContextLinkPersistent();
}
