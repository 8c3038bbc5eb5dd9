/*
 * Lets an overworld event function report, as a boolean, whether it is early.
 */
namespace PhantomBrigade.Functions
{
    public interface IOverworldEventFunctionEarly
    {
        bool Early();
    }
}
