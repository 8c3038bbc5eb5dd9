/*
 * Declares two parameterless, void-returning delegate types for state and transition callbacks.
 */
namespace PhantomBrigade.FSM
{
    public delegate void StateCallback();
    public delegate void TransitionCallback();
}
