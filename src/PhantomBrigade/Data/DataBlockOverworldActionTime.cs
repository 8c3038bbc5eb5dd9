namespace PhantomBrigade.Data
{
    /// <summary>
    /// How long an overworld action takes, in overworld seconds.
    /// </summary>
    public class DataBlockOverworldActionTime
    {
        public float duration = 10f;
    }
}
