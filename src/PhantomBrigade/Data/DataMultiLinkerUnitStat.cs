namespace PhantomBrigade.Data
{
    /// <summary>
    /// The unit stat library under its singular name; everything comes from DataMultiLinkerUnitStats.
    /// </summary>
    public class DataMultiLinkerUnitStat : DataMultiLinkerUnitStats
    {
    }
}
