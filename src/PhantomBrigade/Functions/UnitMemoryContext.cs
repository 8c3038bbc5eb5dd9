/*
 * Names the contexts available for unit memory.
 */
namespace PhantomBrigade.Functions
{
    public enum UnitMemoryContext
    {
        Unit,
        Pilot,
        MobileBase,
        BattleSite
    }
}
