namespace PhantomBrigade.Data
{
    /// <summary>
    /// One hardpoint of a part layout being generated from a preset, keyed by hardpoint in the
    /// layout the generation steps fill and the checks read.
    /// </summary>
    public class GeneratedHardpoint
    {
    }
}
