namespace PhantomBrigade.Data
{
    /// <summary>
    /// The faction branch an overworld entity belongs to.
    /// </summary>
    public class DataBlockOverworldEntityFactionBranch
    {
        public string factionBranch;
    }
}
