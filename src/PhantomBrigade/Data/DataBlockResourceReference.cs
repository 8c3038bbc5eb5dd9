namespace PhantomBrigade.Data
{
    public class DataBlockResourceReference<T>
    {
    }
}
