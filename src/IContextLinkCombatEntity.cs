/// <summary>
/// Entity contract for a combat context link stored as an integer id, with add, replace and remove.
/// </summary>
public interface IContextLinkCombatEntity
{
    PhantomBrigade.Components.ContextLinkCombat contextLinkCombat { get; }
    bool hasContextLinkCombat { get; }

    void AddContextLinkCombat(int newId);
    void ReplaceContextLinkCombat(int newId);
    void RemoveContextLinkCombat();
}
