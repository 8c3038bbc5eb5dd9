namespace PhantomBrigade.Data
{
    /// <summary>
    /// The checks an overworld site must pass to be picked as an event actor.
    /// </summary>
    public class DataBlockOverworldEventActorWorldCheck
    {
    }
}
