namespace PhantomBrigade.Data
{
    /// <summary>
    /// Flags put on an entity an event spawns.
    /// </summary>
    public class DataBlockOverworldEventSpawnFlags
    {
        public bool isWarObjective;
    }
}
