/*
 * Field-less flag component in the Persistent context with no fields.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class KnockedOut : IComponent
    {

    }
}
