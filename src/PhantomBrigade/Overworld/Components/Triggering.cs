/*
 * Declares trigger enter and exit flags plus the IDs of the parent and other entity in a trigger
 * event. Both flags carry Cleanup(DestroyEntity), so Entitas destroys their entities in its
 * cleanup step, and FlagPrefix("") drops the "is" prefix from the generated names.
 */
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components 
{
    [Overworld, Cleanup(CleanupMode.DestroyEntity), FlagPrefix("")]
    public sealed class TriggerEnter : IComponent { }

    [Overworld, Cleanup(CleanupMode.DestroyEntity), FlagPrefix("")]
    public sealed class TriggerExit : IComponent { }

    [Overworld]
    public sealed class TriggerEventParentEntity : IComponent { public int id; }

    [Overworld]
    public sealed class TriggerEventOtherEntity : IComponent { public int id; }
}
