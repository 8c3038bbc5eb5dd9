namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A distance range that a retargeted unit must fall within, bounds inclusive.
    /// </summary>
    public class SubsystemRetargetFilterRange
    {
        public float min;
        public float max;
    }
}
