/*
 * Field-less flag component declared for both the Combat and Persistent contexts.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Combat]
    [Persistent]
    public sealed class UnitTag : IComponent
    {

    }
}
