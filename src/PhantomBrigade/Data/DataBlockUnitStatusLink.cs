namespace PhantomBrigade.Data
{
    /// <summary>
    /// The unit status a stat builds up, whose description is added to the stat's.
    /// </summary>
    public class DataBlockUnitStatusLink
    {
        public string key;
    }
}
