using Entitas;

namespace PhantomBrigade.Components
{
    /// <summary>
    /// ID of the overworld entity this entity belongs to.
    /// </summary>
    [PersistentAttribute]
    public sealed class ContextLinkOverworld : IComponent
    {
        public int id;
    }
}
