using Entitas;

namespace PhantomBrigade.Components
{
    /// <summary>
    /// Unique numeric ID of an entity within its context; every context keeps a primary index on it.
    /// </summary>
    [AIAttribute, ActionAttribute, CombatAttribute, EquipmentAttribute, GameAttribute, InputAttribute, OverworldActionAttribute, OverworldAttribute, PersistentAttribute]
    public sealed class Id : IComponent
    {
        public int id;
    }
}
