namespace PhantomBrigade.Data
{
    /// <summary>
    /// What a weight class does to a unit in combat: how much stability it gains and how strongly
    /// concussion affects it.
    /// </summary>
    public class DataBlockUnitPerformanceWeight
    {
        public int stabilityBonus;
        public float concussionMultiplier = 1f;
    }
}
