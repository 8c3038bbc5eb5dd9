namespace PhantomBrigade.Data
{
    public class DataBlockWorkshopProjectProcessed
    {
    }
}
