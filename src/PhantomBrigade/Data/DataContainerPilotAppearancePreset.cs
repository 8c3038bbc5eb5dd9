namespace PhantomBrigade.Data
{
    /// <summary>
    /// A complete pilot appearance kept under a portrait key, used for pilots saved without one.
    /// </summary>
    public class DataContainerPilotAppearancePreset
    {
        public DataBlockPilotAppearance appearance;
    }
}
