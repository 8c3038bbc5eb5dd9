namespace PhantomBrigade.Data
{
    /// <summary>
    /// The AI that drives an overworld entity.
    /// </summary>
    public class DataBlockOverworldEntityAI
    {
        public bool isAggressive;
    }
}
