namespace PhantomBrigade.Data
{
    /// <summary>
    /// One hardpoint of a part layout produced by the generation steps of a part preset: the
    /// subsystem placed in it and whether it is fused to the part.
    /// </summary>
    public class GeneratedHardpoint
    {
        public string subsystemKey;
        public bool fused;
    }
}
