namespace PhantomBrigade.Data
{
    /// <summary>
    /// How threatening an overworld entity is.
    /// </summary>
    public class DataBlockOverworldEntityThreatLevel
    {
        public float baseThreatLevel;
    }
}
