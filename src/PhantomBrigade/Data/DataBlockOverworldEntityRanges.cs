namespace PhantomBrigade.Data
{
    /// <summary>
    /// The ranges of an overworld entity: its vision and what it does as an observer.
    /// </summary>
    public class DataBlockOverworldEntityRanges
    {
        public float vision;
        public DataBlockOverworldEntityObserver observerData;
    }
}
