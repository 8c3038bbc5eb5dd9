/*
 * Declares OverworldAction relationship components: owner and target by overworldID, a target by
 * persistentID, and string keys for owner and target event resets. EntityIndex on OverworldOwner
 * and PersistentTarget allows all actions with a given owner or persistent target to be fetched,
 * while OverworldTarget has no such index.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components
{
    [OverworldAction]
    public sealed class OverworldOwner : IComponent
    {
        [EntityIndex]
        public int overworldID;
    }

    [OverworldAction]
    public sealed class OverworldTarget : IComponent
    {
        public int overworldID;
    }

    [OverworldAction]
    public sealed class PersistentTarget : IComponent
    {
        [EntityIndex]
        public int persistentID;
    }

    [OverworldAction]
    public sealed class OverworldOwnerEventReset : IComponent
    {
        public string key;
    }

    [OverworldAction]
    public sealed class OverworldTargetEventReset : IComponent
    {
        public string key;
    }
}
