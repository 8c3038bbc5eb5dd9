using Entitas;

namespace PhantomBrigade.Components
{
    /// <summary>
    /// ID of the persistent entity this entity belongs to.
    /// </summary>
    [AIAttribute, CombatAttribute, OverworldAttribute]
    public sealed class ContextLinkPersistent : IComponent
    {
        public int id;
    }
}
