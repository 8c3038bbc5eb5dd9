namespace PhantomBrigade.Data
{
    /// <summary>
    /// A memory value entities can carry: whether it is whole or fractional, whether it survives
    /// the generation of a new world, and how the interface shows it.
    /// </summary>
    public class DataContainerOverworldMemory : DataContainerWithText
    {
        public enum ValueType
        {
            Float,
            Int,
        }

        public ValueType type = ValueType.Float;
        public bool persistedOnGeneration;
        public DataBlockOverworldMemoryUI ui;

        public override void ResolveText ()
        {
            if (ui != null)
                ui.textName = DataManagerText.GetText ("overworld_memory", key + "__header", false);
        }
    }
}
