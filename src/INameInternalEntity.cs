/// <summary>
/// Entity contract for an internal name component set from a string.
/// </summary>
public interface INameInternalEntity
{
    PhantomBrigade.Components.NameInternal nameInternal { get; }
    bool hasNameInternal { get; }

    void AddNameInternal(string newS);
    void ReplaceNameInternal(string newS);
    void RemoveNameInternal();
}
