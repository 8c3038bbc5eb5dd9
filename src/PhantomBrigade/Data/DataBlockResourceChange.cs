namespace PhantomBrigade.Data
{
    /// <summary>
    /// A change of a resource in the player's inventory: an offset (or a new amount without offset).
    /// With check, the option needs the resource to afford the change; with checkStrict, it needs
    /// the full amount.
    /// </summary>
    public class DataBlockResourceChange
    {
        public string key;
        public bool offset = true;
        public int value;
        public bool check;
        public bool checkStrict;
    }
}
