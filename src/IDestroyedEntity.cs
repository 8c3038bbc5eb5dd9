/// <summary>
/// Flag contract: a settable boolean that marks the entity as destroyed.
/// </summary>
public interface IDestroyedEntity
{
    bool isDestroyed { set; get; }
}
