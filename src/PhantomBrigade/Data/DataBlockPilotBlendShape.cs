namespace PhantomBrigade.Data
{
    /// <summary>
    /// The weight of one blend shape of a pilot's face or body.
    /// </summary>
    public class DataBlockPilotBlendShape
    {
        public string key;
        public int value;

        public DataBlockPilotBlendShape () { }

        public DataBlockPilotBlendShape (DataBlockPilotBlendShape source)
        {
            if (source == null)
                return;
            key = source.key;
            value = source.value;
        }
    }
}
