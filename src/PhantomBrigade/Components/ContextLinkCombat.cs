using Entitas;

namespace PhantomBrigade.Components
{
    /// <summary>
    /// ID of the combat entity this entity belongs to.
    /// </summary>
    [AIAttribute, PersistentAttribute]
    public sealed class ContextLinkCombat : IComponent
    {
        public int id;
    }
}
