/*
 * Field-less flag in the Equipment context that an entity either has or lacks.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class InventoryAddition : IComponent
    {

    }
}
