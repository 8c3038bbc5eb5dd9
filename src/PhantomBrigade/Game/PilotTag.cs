/*
 * Field-less flag component in the Persistent context with no stored values.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class PilotTag : IComponent
    {

    }
}
