namespace PhantomBrigade.Data
{
    public class DataBlockResourceChange
    {
    }
}
