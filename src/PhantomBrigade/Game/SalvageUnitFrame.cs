/*
 * Field-less flag component in the Persistent context with no data.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class SalvageUnitFrame : IComponent
    {

    }
}
