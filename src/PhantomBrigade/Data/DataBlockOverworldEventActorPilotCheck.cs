namespace PhantomBrigade.Data
{
    /// <summary>
    /// The checks a pilot must pass to be picked as an event actor.
    /// </summary>
    public class DataBlockOverworldEventActorPilotCheck
    {
    }
}
