/// <summary>
/// Entity contract for an integer id component, with add, replace and remove.
/// </summary>
public interface IIdEntity
{
    PhantomBrigade.Components.Id id { get; }
    bool hasId { get; }

    void AddId(int newId);
    void ReplaceId(int newId);
    void RemoveId();
}
