/*
 * Field-less flag component declared for both the Equipment and Persistent contexts.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    [Persistent]
    public sealed class Wrecked : IComponent
    {

    }
}
