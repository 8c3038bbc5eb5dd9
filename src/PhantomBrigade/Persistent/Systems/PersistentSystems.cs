using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Overworld.Systems;

namespace PhantomBrigade.Persistent.Systems
{
    /// <summary>
    /// The systems of the persistent context, in the "game" state that stays active under every
    /// other state: the combat request and event memory reactions, then the generated event and
    /// cleanup systems of the context, which run last so they see the frame's changes.
    /// </summary>
    public sealed class PersistentSystems : Feature
    {
        public PersistentSystems(Contexts contexts)
        {
            Add(new CombatRequestSystem(contexts));
            Add(new PersistentEventMemoryFeatureSyncSystem(contexts));
            Add(new PersistentEventSystems(contexts));
            Add(new PersistentCleanupSystems(contexts));
        }
    }
}
