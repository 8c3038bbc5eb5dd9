/// <summary>
/// Flag contract: a settable boolean that marks the entity as wrecked.
/// </summary>
public interface IWreckedEntity
{
    bool isWrecked { set; get; }
}
