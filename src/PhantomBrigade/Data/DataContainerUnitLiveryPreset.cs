namespace PhantomBrigade.Data
{
    /// <summary>
    /// A livery preset for whole units, by name, with its livery tree (the root node and the
    /// nodes per socket and hardpoint under it).
    /// </summary>
    public class DataContainerUnitLiveryPreset : DataContainer
    {
        public string name;
        public DataBlockUnitLiveryPresetNode node;

        /// <summary>
        /// The livery tree as applied; the same as node.
        /// </summary>
        public DataBlockUnitLiveryPresetNode nodeProcessed => node;
    }
}
