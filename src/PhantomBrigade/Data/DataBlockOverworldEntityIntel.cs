namespace PhantomBrigade.Data
{
    /// <summary>
    /// What the player knows of an overworld entity from the start.
    /// </summary>
    public class DataBlockOverworldEntityIntel
    {
        public bool detected;
        public bool recognized;
        public bool inVisibleRange;
    }
}
