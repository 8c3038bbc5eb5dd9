namespace PhantomBrigade.Data
{
    /// <summary>
    /// The subsystem a part preset puts in one hardpoint, by key, tags or hardpoint rules.
    /// </summary>
    public class DataBlockPresetSubsystem
    {
        public DataBlockSubsystemSlotResolver resolver;
    }
}
