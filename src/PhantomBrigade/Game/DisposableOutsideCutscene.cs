/*
 * Field-less Persistent-context flag, kept apart from DisposableOutsideCombat.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class DisposableOutsideCutscene : IComponent
    {

    }
}
