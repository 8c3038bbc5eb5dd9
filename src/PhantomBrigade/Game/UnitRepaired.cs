/*
 * Persistent-context component storing one int, actionID, on an entity.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class UnitRepaired : IComponent
    {
        public int actionID;
    }
}
