namespace PhantomBrigade.Data
{
    public class DataBlockWorkshopTextSource
    {
    }
}
