/*
 * Lets a combat function report, as a boolean, whether it is delayed.
 */
namespace PhantomBrigade.Functions
{
    public interface ICombatFunctionDelayed
    {
        bool IsDelayed();
    }
}
