/*
 * Lists the sources from which workshop text can be taken.
 */
namespace PhantomBrigade.Data
{
    public enum WorkshopTextSource
    {
        Shared,
        Group,
        Part,
        Subsystem,
        Hardpoint
    }
}
