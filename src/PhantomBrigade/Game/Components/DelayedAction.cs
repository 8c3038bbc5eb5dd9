/*
 * Declares a parameterless, void-returning delegate type for delayed actions.
 */
namespace PhantomBrigade.Game.Components
{
    public delegate void DelayedAction();
}
