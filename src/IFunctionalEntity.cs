/// <summary>
/// Flag contract: a settable boolean that marks the entity as functional.
/// </summary>
public interface IFunctionalEntity
{
    bool isFunctional { set; get; }
}
