namespace PhantomBrigade.Data
{
    public class DataBlockUnitDirectorChecked
    {
    }
}
