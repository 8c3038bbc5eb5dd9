namespace PhantomBrigade.Data
{
    public class DataBlockGuidanceData
    {
    }
}
