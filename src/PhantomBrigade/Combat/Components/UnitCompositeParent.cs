/*
 * A field-less component that Entitas generates as an is-prefixed boolean flag.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class UnitCompositeParent : IComponent { }
}
