namespace PhantomBrigade.Data
{
    public class DataBlockMemoryChangeFloat
    {
    }
}
