namespace PhantomBrigade.Data
{
    /// <summary>
    /// One hardpoint of a part layout being generated from a preset, keyed by hardpoint in the
    /// layout the generation steps fill and the checks read: the subsystem placed in it and
    /// whether it is fused to the part.
    /// </summary>
    public class GeneratedHardpoint
    {
        public string subsystemKey;
        public bool fused;
    }
}
