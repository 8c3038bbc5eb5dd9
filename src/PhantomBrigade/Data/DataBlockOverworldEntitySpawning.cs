namespace PhantomBrigade.Data
{
    /// <summary>
    /// How an overworld entity spawns other entities.
    /// </summary>
    public class DataBlockOverworldEntitySpawning
    {
        /// <summary>
        /// Seconds before the entity sends reinforcements again.
        /// </summary>
        public float reenforcementDelay;
    }
}
