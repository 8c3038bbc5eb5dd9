/// <summary>
/// Flag contract: a settable boolean that marks the entity as hidden.
/// </summary>
public interface IHiddenEntity
{
    bool isHidden { set; get; }
}
