namespace PhantomBrigade.Data
{
    /// <summary>
    /// How defeating an overworld entity escalates the war.
    /// </summary>
    public class DataBlockOverworldEntityEscalation
    {
        public float escalationGain;
        public float escalationGainWarMultiplier = 1f;
        public bool warObjectiveCandidate;
        public float warScoreDealt;
        public float warScoreRestored;
    }
}
