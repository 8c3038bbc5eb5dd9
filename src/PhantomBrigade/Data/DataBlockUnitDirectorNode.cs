namespace PhantomBrigade.Data
{
    public class DataBlockUnitDirectorNode
    {
    }
}
