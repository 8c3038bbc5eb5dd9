/// <summary>
/// Flag contract: a settable boolean that marks the entity with a unit tag.
/// </summary>
public interface IUnitTagEntity
{
    bool isUnitTag { set; get; }
}
