namespace PhantomBrigade.Data
{
    /// <summary>
    /// The checks a unit must pass to be picked as an event actor.
    /// </summary>
    public class DataBlockOverworldEventActorUnitCheck
    {
    }
}
