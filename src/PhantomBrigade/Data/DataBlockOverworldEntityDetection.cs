namespace PhantomBrigade.Data
{
    /// <summary>
    /// How an overworld entity detects the player over time.
    /// </summary>
    public class DataBlockOverworldEntityDetection
    {
        public float pingInterval = 1f;
        public float detectionIncrementMin;
        public float detectionIncrementMax;
        public float detectionDecayTime = 1f;
    }
}
