using Entitas;

namespace PhantomBrigade.Components
{
    /// <summary>
    /// Internal (non-localized) name of an entity; the persistent context keeps a primary index on it.
    /// </summary>
    [EquipmentAttribute, OverworldAttribute, PersistentAttribute]
    public sealed class NameInternal : IComponent
    {
        public string s;
    }
}
