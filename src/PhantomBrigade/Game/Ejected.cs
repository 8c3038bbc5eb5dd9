/*
 * Field-less flag component in the Persistent context with no data of its own.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class Ejected : IComponent
    {

    }
}
