/*
 * Lets an overworld function produce a string for logging.
 */
namespace PhantomBrigade.Functions
{
    public interface IOverworldFunctionLog
    {
        string ToLog();
    }
}
