namespace PhantomBrigade.Data
{
    /// <summary>
    /// A change of one memory value: added, removed or set, with a value given or read from
    /// another memory value.
    /// </summary>
    public class DataBlockMemoryChangeFloat
    {
        public string key;
        public DictionaryEntryChangeFloat change;
        public float value;
        public bool valueFromMemory;
        public string valueFromMemoryKey;
    }
}
