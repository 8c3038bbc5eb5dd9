namespace PhantomBrigade.Data
{
    public class DataBlockActionCore
    {
    }
}
